/*
 * Carries drag and drop from elements with a drag source advisor to elements with a drop target
 * advisor, keeping the state of a single drag in static fields shared by every element. Setting
 * either advisor property hooks preview mouse or drag handlers on that element. A press on a
 * draggable element arms a drag, and moving past the system drag distance asks the source advisor
 * for the data and runs the drag. Each target validates the data through its advisor, shows one
 * feedback adorner that follows the mouse, and hands the drop to the advisor. The source advisor
 * then gets the resulting effect.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// Drag and drop between elements that carry an IDragSourceAdvisor or an IDropTargetAdvisor
    /// (attached properties). The advisors decide what may be dragged, what is dragged, what a
    /// target takes and what feedback it shows; DragDropEnabled turns it all on or off.
    /// </summary>
    public static class DragDropManager
    {
        /// <summary>
        /// Checked on mouse down, on each drag over and on drop; a drag that has already started
        /// keeps running, but targets refuse it once this is false.
        /// </summary>
        public static bool DragDropEnabled { get; set; } = true;

        /// <summary>
        /// Set on mouse down and left in place after the drag ends.
        /// </summary>
        private static UIElement mDraggedElt;
        private static Point mDragStartPoint;
        /// <summary>
        /// Mouse position relative to the pressed element, so the advisor knows where in the
        /// element the drag was grabbed.
        /// </summary>
        private static Point mOffsetPoint;
        /// <summary>
        /// Armed by a press on a draggable element; cleared on button up or when the drag starts,
        /// so one press starts at most one drag.
        /// </summary>
        private static bool mIsMouseDown;
        /// <summary>
        /// The one feedback adorner on screen, or null when none is shown.
        /// </summary>
        private static FeedbackAdorner mFeedback;

        /// <summary>
        /// The element the current or last drag started from.
        /// </summary>
        public static UIElement GetOrginalDragSource()
        {
            return mDraggedElt;
        }

        public static readonly DependencyProperty DragSourceAdvisorProperty = DependencyProperty.RegisterAttached(
            "DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(DragDropManager),
            new FrameworkPropertyMetadata(OnDragSourceAdvisorChanged));

        public static readonly DependencyProperty DropTargetAdvisorProperty = DependencyProperty.RegisterAttached(
            "DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager),
            new FrameworkPropertyMetadata(OnDropTargetAdvisorChanged));

        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject d)
        {
            return (IDragSourceAdvisor)d.GetValue(DragSourceAdvisorProperty);
        }

        public static void SetDragSourceAdvisor(DependencyObject d, IDragSourceAdvisor advisor)
        {
            d.SetValue(DragSourceAdvisorProperty, advisor);
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject d)
        {
            return (IDropTargetAdvisor)d.GetValue(DropTargetAdvisorProperty);
        }

        public static void SetDropTargetAdvisor(DependencyObject d, IDropTargetAdvisor advisor)
        {
            d.SetValue(DropTargetAdvisorProperty, advisor);
        }

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement source = (UIElement)d;
            // Handlers are removed first so setting the advisor again does not subscribe twice; a
            // null advisor leaves them removed.
            source.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            source.PreviewMouseMove -= DragSource_PreviewMouseMove;
            source.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if (e.NewValue is IDragSourceAdvisor advisor)
            {
                advisor.SourceUI = source;
                source.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                source.PreviewMouseMove += DragSource_PreviewMouseMove;
                source.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement target = (UIElement)d;
            // Enter is routed to the over handler so the feedback appears as soon as the mouse
            // comes in.
            target.PreviewDragEnter -= DropTarget_PreviewDragOver;
            target.PreviewDragOver -= DropTarget_PreviewDragOver;
            target.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            target.PreviewDrop -= DropTarget_PreviewDrop;
            if (e.NewValue is IDropTargetAdvisor advisor)
            {
                advisor.TargetUI = target;
                target.AllowDrop = true;
                target.PreviewDragEnter += DropTarget_PreviewDragOver;
                target.PreviewDragOver += DropTarget_PreviewDragOver;
                target.PreviewDragLeave += DropTarget_PreviewDragLeave;
                target.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = e.Source as UIElement;
            if (!DragDropEnabled || element == null || !GetDragSourceAdvisor((DependencyObject)sender).IsDraggable(element))
                return;
            mDraggedElt = element;
            // Measured relative to the source, the same element the move handler measures against.
            mDragStartPoint = e.GetPosition((IInputElement)sender);
            mOffsetPoint = e.GetPosition(element);
            mIsMouseDown = true;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!mIsMouseDown || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition((IInputElement)sender) - mDragStartPoint;
            // Either axis reaching its minimum starts the drag: with minimums of 4 and 4, a move
            // of (3, 5) starts it, while (3, 3) does not.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            // Cleared before the drag so moves during or after it cannot start another one.
            mIsMouseDown = false;
            IDragSourceAdvisor advisor = GetDragSourceAdvisor((DependencyObject)sender);
            DataObject data = advisor.GetDataObject(mDraggedElt, mOffsetPoint);
            // DoDragDrop blocks until the drop or cancel and returns the final effect, None when
            // refused or cancelled.
            DragDropEffects effects = DragDrop.DoDragDrop((DependencyObject)sender, data, advisor.SupportedEffects);
            // Removes feedback left behind when the drag ended outside a target or was cancelled.
            RemoveFeedback();
            advisor.FinishDrag(mDraggedElt, effects);
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing before the threshold is reached cancels the pending drag.
            mIsMouseDown = false;
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor advisor = GetDropTargetAdvisor((DependencyObject)sender);
            // Refused data also takes down any feedback shown for an earlier position.
            if (!DragDropEnabled || !advisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
                RemoveFeedback();
            }
            else
            {
                e.Effects = e.AllowedEffects;
                // The feedback is built once, from the colour type under the mouse at entry, and
                // only moved afterwards.
                if (mFeedback == null)
                {
                    UIElement feedback = advisor.GetVisualFeedback(e.Data, WellTypeAt(e.OriginalSource as DependencyObject));
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(advisor.TargetUI);
                    // Without an adorner layer no feedback is shown, but the drop is still
                    // allowed.
                    if (feedback != null && layer != null)
                    {
                        mFeedback = new FeedbackAdorner(advisor.TargetUI, feedback, layer);
                        layer.Add(mFeedback);
                    }
                }
                if (mFeedback != null)
                    mFeedback.MoveTo((Point)(e.GetPosition(advisor.TargetUI) - advisor.GetOffsetPoint(e.Data)));
            }
            // Marked handled so ordinary handlers further along the route do not run for it.
            e.Handled = true;
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveFeedback();
            // The next enter or over event builds the feedback anew.
            GetDropTargetAdvisor((DependencyObject)sender).OnDragLeave();
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            IDropTargetAdvisor advisor = GetDropTargetAdvisor((DependencyObject)sender);
            RemoveFeedback();
            // The data is checked again at drop time; the advisor gets the drop point in target
            // coordinates.
            if (DragDropEnabled && advisor.IsValidDataObject(e.Data))
                advisor.OnDropCompleted(e.Data, e.GetPosition(advisor.TargetUI));
            e.Handled = true;
        }

        /// <summary>
        /// The colour type of the nearest element under the mouse that carries a ColorElementTag.
        /// </summary>
        private static ColorElementTag.ColorType WellTypeAt(DependencyObject element)
        {
            // Walks up the visual parents; the nearest Tag that is a ColorElementTag decides.
            for (FrameworkElement fe = Common.Helper.FindVisualAncestor<FrameworkElement>(element); fe != null; fe = fe.FindVisualParent<FrameworkElement>())
            {
                if (fe.Tag is ColorElementTag tag)
                    return tag.GetElmtType();
            }
            // No tagged element was found.
            return ColorElementTag.ColorType.ColorTypeSwatch;
        }

        private static void RemoveFeedback()
        {
            if (mFeedback != null)
            {
                // The adorner keeps its layer so it is removed from the same layer it was added
                // to.
                mFeedback.Layer.Remove(mFeedback);
                mFeedback = null;
            }
        }

        /// <summary>
        /// Shows the advisor's feedback element over the drop target, under the mouse.
        /// </summary>
        private class FeedbackAdorner : Adorner
        {
            private readonly UIElement mChild;
            private Point mPosition;
            public readonly AdornerLayer Layer;

            public FeedbackAdorner(UIElement adorned, UIElement child, AdornerLayer layer)
                : base(adorned)
            {
                mChild = child;
                Layer = layer;
                // Not hit-testable, so drag events under the feedback still reach the target's own
                // elements.
                IsHitTestVisible = false;
                // Together with the two overrides below, this makes the child part of the visual
                // tree so it renders.
                AddVisualChild(child);
            }

            public void MoveTo(Point position)
            {
                mPosition = position;
                // Only a new arrange is needed, because the size does not change when the child
                // moves.
                InvalidateArrange();
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                // There is only one child, so the index is not checked.
                return mChild;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                mChild.Measure(constraint);
                return mChild.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The child keeps its desired size and is placed at mPosition, relative to the
                // adorned target.
                mChild.Arrange(new Rect(mPosition, mChild.DesiredSize));
                return finalSize;
            }
        }
    }
}
