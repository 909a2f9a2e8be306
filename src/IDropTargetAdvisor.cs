using System.Linq;
using System.Windows;

namespace WindowsUI
{
    /// <summary>
    /// Called during drag and drop operations to control what's dragged
    /// and advise of visual feedback.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>
        /// The UIElement that is the drop target in the user interface.
        /// </summary>
        UIElement TargetUI { get; set; }

        /// <summary>
        /// Return true if this advisor can handle obj.
        /// </summary>
        /// <param name="obj">IDataObject instance containing the dragged data</param>
        /// <returns>True if this advisor can handle obj</returns>
        bool IsValidDataObject(IDataObject obj);

        /// <summary>
        /// Called when drag and drop is complete and the data can be extracted
        /// from obj.
        /// </summary>
        /// <param name="obj">IDataObject instance containing the dragged data</param>
        /// <param name="dropPoint">Point in TargetUI coordinates of the mouse</param>
        void OnDropCompleted(IDataObject obj, Point dropPoint);

        /// <summary>
        /// A UIElemen to be displayed while the drag and drop operation
        /// is underway. Drawn using the drag adorner layer.
        /// </summary>
        /// <param name="obj">IDataObject instance containing the dragged data</param>
        /// <param name="wellType">Color type being validated</param>
        UIElement GetVisualFeedback(IDataObject obj, ColorElementTag.ColorType wellType);

        /// <summary>
        /// Returns the offset used to place the visual feedback relative to the mouse.
        /// </summary>
        Point GetOffsetPoint(IDataObject obj);

        /// <summary>
        /// Called when the drag leaves TargetUI or one of its elements, or is cancelled over it, to
        /// undo what GetVisualFeedback changed outside the adorner layer.
        /// </summary>
        void OnDragLeave();
    }

}
