/*
 * Defines the routed-event argument types that carry drag-and-drop data. One lets handlers allow
 * or refuse a drop at an index. One reports the dragged object once it has been dropped. One lets
 * handlers choose the drag effect for an object. Handlers answer through the settable allowDrop
 * and dragDropEffect, while every other property is fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;

namespace WindowsUI
{
    public class AllowDropEventArgs : RoutedEventArgs
    {
        public int dropIndex { get; private set; }
        public bool allowDrop { get; set; }
        public FrameworkElement target { get; private set; }
        /// <summary>
        /// Whether the drop point lies in the first half of the target is supplied by whoever
        /// raises the event, not computed here.
        /// </summary>
        public bool inFirstHalf { get; private set; }
        public AllowDropEventArgs(RoutedEvent routedEvent, int dropIndex, FrameworkElement target, bool inFirstHalf)
            : base(routedEvent)
        {
            this.dropIndex = dropIndex;
            // A drop is allowed by default, so it goes ahead unless some handler sets allowDrop to
            // false.
            allowDrop = true;
            this.target = target;
            this.inFirstHalf = inFirstHalf;
        }
    }
    public class DidDropEventArgs : RoutedEventArgs
    {
        public Object draggedObject { get; private set; }
        public DidDropEventArgs(RoutedEvent routedEvent, Object draggedObject)
            : base(routedEvent)
        {
            this.draggedObject = draggedObject;
        }
    }
    public class AllowDragEventArgs : RoutedEventArgs
    {
        public Object draggedObject { get; private set; }
        public DragDropEffects dragDropEffect { get; set; }
        public AllowDragEventArgs(RoutedEvent routedEvent, Object draggedObject, DragDropEffects effect)
            : base(routedEvent)
        {
            this.draggedObject = draggedObject;
            this.dragDropEffect = effect;
        }
    }

}
