using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Reorders the rows of a ListView by dragging them within it. Set IsEnabled on the list. It
    /// raises AllowDrag when a row starts to move (the effect starts as None, which refuses the
    /// drag), AllowDrop while the row is over an insertion point (an index into the list's
    /// ItemsSource, before the row under the mouse or after it), and DidDrop just before the row is
    /// moved to that point in the ItemsSource.
    /// </summary>
    public static class DragAndDrop
    {
        private static readonly string DataFormat = typeof(DragAndDrop).FullName;

        public static readonly RoutedEvent AllowDragEvent = EventManager.RegisterRoutedEvent(
            "AllowDrag", RoutingStrategy.Bubble, typeof(EventHandler<AllowDragEventArgs>), typeof(DragAndDrop));
        public static readonly RoutedEvent AllowDropEvent = EventManager.RegisterRoutedEvent(
            "AllowDrop", RoutingStrategy.Bubble, typeof(EventHandler<AllowDropEventArgs>), typeof(DragAndDrop));
        public static readonly RoutedEvent DidDropEvent = EventManager.RegisterRoutedEvent(
            "DidDrop", RoutingStrategy.Bubble, typeof(EventHandler<DidDropEventArgs>), typeof(DragAndDrop));

        public static void AddAllowDragHandler(DependencyObject d, EventHandler<AllowDragEventArgs> handler) { ((UIElement)d).AddHandler(AllowDragEvent, handler); }
        public static void AddAllowDropHandler(DependencyObject d, EventHandler<AllowDropEventArgs> handler) { ((UIElement)d).AddHandler(AllowDropEvent, handler); }
        public static void AddDidDropHandler(DependencyObject d, EventHandler<DidDropEventArgs> handler) { ((UIElement)d).AddHandler(DidDropEvent, handler); }

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(DragAndDrop), new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject d) { return (bool)d.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject d, bool value) { d.SetValue(IsEnabledProperty, value); }

        private static Point mStartPoint;
        private static object mPressedItem;
        private static ListView mDragSource;

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListView list = (ListView)d;
            list.PreviewMouseLeftButtonDown -= List_PreviewMouseLeftButtonDown;
            list.PreviewMouseMove -= List_PreviewMouseMove;
            list.DragOver -= List_DragOver;
            list.Drop -= List_Drop;
            list.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                list.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
                list.PreviewMouseMove += List_PreviewMouseMove;
                list.DragOver += List_DragOver;
                list.Drop += List_Drop;
            }
        }

        private static void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListView list = (ListView)sender;
            mStartPoint = e.GetPosition(list);
            ListViewItem container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListViewItem;
            mPressedItem = container != null ? container.DataContext : null;
        }

        private static void List_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListView list = (ListView)sender;
            if (mPressedItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(list) - mStartPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            object item = mPressedItem;
            mPressedItem = null;
            AllowDragEventArgs allowDrag = new AllowDragEventArgs(AllowDragEvent, item, DragDropEffects.None);
            list.RaiseEvent(allowDrag);
            if (allowDrag.dragDropEffect == DragDropEffects.None)
                return;

            mDragSource = list;
            DragDrop.DoDragDrop(list, new DataObject(DataFormat, item), allowDrag.dragDropEffect);
            mDragSource = null;
        }

        /// <summary>
        /// Asks the list's handlers whether the dragged row may go where the mouse is; null when
        /// the drag did not start from this list.
        /// </summary>
        private static AllowDropEventArgs AskDrop(ListView list, DragEventArgs e)
        {
            IList items = list.ItemsSource as IList;
            if (mDragSource != list || items == null || !e.Data.GetDataPresent(DataFormat))
                return null;

            ListViewItem container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListViewItem;
            int dropIndex = items.Count;
            bool inFirstHalf = false;
            if (container != null)
            {
                // The half follows the orientation of the panel the row sits in: rows stacked
                // downwards split top and bottom, tiles flowing across split left and right.
                // StackPanel, VirtualizingStackPanel and WrapPanel share StackPanel's property.
                Point position = e.GetPosition(container);
                bool stacksDownwards = System.Windows.Media.VisualTreeHelper.GetParent(container).GetValue(StackPanel.OrientationProperty).Equals(System.Windows.Controls.Orientation.Vertical);
                inFirstHalf = stacksDownwards ? position.Y < container.ActualHeight / 2 : position.X < container.ActualWidth / 2;
                dropIndex = items.IndexOf(container.DataContext) + (inFirstHalf ? 0 : 1);
            }

            AllowDropEventArgs allowDrop = new AllowDropEventArgs(AllowDropEvent, dropIndex, container, inFirstHalf);
            list.RaiseEvent(allowDrop);
            return allowDrop;
        }

        private static void List_DragOver(object sender, DragEventArgs e)
        {
            AllowDropEventArgs allowDrop = AskDrop((ListView)sender, e);
            e.Effects = (allowDrop != null && allowDrop.allowDrop) ? e.AllowedEffects : DragDropEffects.None;
            e.Handled = true;
        }

        private static void List_Drop(object sender, DragEventArgs e)
        {
            ListView list = (ListView)sender;
            AllowDropEventArgs allowDrop = AskDrop(list, e);
            e.Handled = true;
            if (allowDrop == null || !allowDrop.allowDrop)
                return;

            object item = e.Data.GetData(DataFormat);
            list.RaiseEvent(new DidDropEventArgs(DidDropEvent, item));

            // The row is taken out and put back in, so rows after it move up by one.
            IList items = (IList)list.ItemsSource;
            int from = items.IndexOf(item);
            if (from < 0)
                return;
            int to = allowDrop.dropIndex > from ? allowDrop.dropIndex - 1 : allowDrop.dropIndex;
            items.RemoveAt(from);
            items.Insert(to, item);
        }
    }
}
