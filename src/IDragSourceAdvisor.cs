using System.Windows;

namespace WindowsUI
{
    public interface IDragSourceAdvisor
    {
        /// <summary>
        /// The element the drag starts from.
        /// </summary>
        UIElement SourceUI { get; set; }

        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// offsetPoint is the position within the dragged element where the drag began.
        /// </summary>
        DataObject GetDataObject(UIElement draggedElt, Point offsetPoint);

        /// <summary>
        /// Called after the DataObject has been dropped and all operations are complete.
        /// </summary>
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);

        /// <summary>
        /// Checked before starting a drag from dragElt.
        /// </summary>
        bool IsDraggable(UIElement dragElt);
    }
}
