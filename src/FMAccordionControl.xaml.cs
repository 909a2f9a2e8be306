/*
 * Vertical accordion built as a StackPanel whose children alternate between a header Button and a
 * body ScrollViewer. headerList and bodyList stay index-aligned, so index i in either list refers
 * to the same view. In Radio mode one body is open at a time, sized to the container height minus
 * all header heights, and RefreshView lays this out without animation after views are added or
 * removed or the container is resized. In OnOff mode each header toggles its own body between zero
 * and its content extent, and opening or closing animates body Height and rotates the header's
 * triangle icon.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for FMAccordionControl.xaml
    /// </summary>
    public partial class FMAccordionControl : StackPanel
    {
        public enum AccordionMode
        {
            Radio = 0,
            OnOff = 1,
        }

        private const string kIconName = "kIconName";
        private const double kAnimationDuration = 0.05;

        private AccordionMode accordionMode;
        private double headerHeight;
        private double headerIconSize;
        private Brush headerIconColor;
        private Brush headerTextColor;
        private Style headerButtonStyle;

        private List<Button> headerList = new List<Button>();
        private List<ScrollViewer> bodyList = new List<ScrollViewer>();
        /// <summary>
        /// Index of the open view in Radio mode; it is -1 when no views exist, and RefreshView does
        /// nothing while it is -1.
        /// </summary>
        private int currentIndex = -1;
        /// <summary>
        /// Container height used for body sizing until Resize is called.
        /// </summary>
        private double parentHeight = 2000d;

        public FMAccordionControl()
        {
            SetAccordionMode(AccordionMode.Radio);
            // These defaults give 20-unit headers, an 8-unit icon (20 × 0.4) and a font size of 11
            // (20 × 0.55).
            SetHeaderStyle(20d, Brushes.Black, Brushes.Black, null);
        }

        public void SetAccordionMode(AccordionMode type)
        {
            accordionMode = type;
        }

        /// <summary>
        /// Values are read when headers are built, so they affect only views added afterwards;
        /// headerIconSize also sets the icon's rotation pivot.
        /// </summary>
        public void SetHeaderStyle(double height, Brush iconColor, Brush textColor, Style buttonStyle)
        {
            headerHeight = height;
            headerIconSize = height * 0.4;
            headerIconColor = iconColor;
            headerTextColor = textColor;
            headerButtonStyle = buttonStyle;
        }

        public void AddView(string viewTitle, object viewContent)
        {
            Button header = AccordionHeaderFactory(viewTitle);
            headerList.Add(header);
            this.Children.Add(header);

            ScrollViewer body = AccordionBodyFactory(viewContent);
            bodyList.Add(body);
            this.Children.Add(body);

            // Every add reselects the first view, so in Radio mode view 0 is reopened and the rest
            // are collapsed.
            currentIndex = 0;
            RefreshView();
        }

        public void RemoveViewAt(int index)
        {
            // An out-of-range index throws here, before any child is removed.
            Button header = headerList[index];
            ScrollViewer body = bodyList[index];
            this.Children.Remove(header);
            this.Children.Remove(body);
            headerList.RemoveAt(index);
            bodyList.RemoveAt(index);

            if (headerList.Count == 0)
            {
                currentIndex = -1;
                return;
            }

            currentIndex = 0;
            RefreshView();
        }

        public void Clear()
        {
            headerList.Clear();
            bodyList.Clear();
            this.Children.Clear();
            currentIndex = -1;
        }

        public void Resize(double containerHeight)
        {
            parentHeight = containerHeight;
            RefreshView();
        }

        public void GoToHeader(int index)
        {
            SetCurrentHeader(index);
        }

        public void ScrollTillInView(double top, double height)
        {
            // Example: a parent of 500 with 3 headers of 20 leaves 440 visible. An item at top 600
            // with height 50 and offset 100 ends at 650, which is past 540, so the body scrolls to
            // 210 to bring its bottom edge into view. An open view is required because
            // currentIndex indexes bodyList.
            double visibleHeight = parentHeight - headerList.Count * headerHeight;
            // An item above the viewport is aligned to its top edge.
            if (top < bodyList[currentIndex].VerticalOffset)
            {
                bodyList[currentIndex].ScrollToVerticalOffset(top);
                return;
            }

            if (top + height > bodyList[currentIndex].VerticalOffset + visibleHeight)
            {
                bodyList[currentIndex].ScrollToVerticalOffset(top + height - visibleHeight);
            }
        }

        private void AccordionHeader_Click(object sender, RoutedEventArgs e)
        {
            // The clicked header's position in headerList identifies which body to act on.
            int index = headerList.IndexOf(sender as Button);
            SetCurrentHeader(index);
        }

        private void SetCurrentHeader(int index)
        {
            if (accordionMode == AccordionMode.Radio)
            {
                // Clicking the already open header does nothing, so in Radio mode a view cannot be
                // closed through its own header.
                if (index != currentIndex)
                {
                    double bodyHeight = parentHeight - headerList.Count * headerHeight;
                    CloseAccordion(currentIndex, bodyHeight, true);
                    OpenAccordion(index, bodyHeight, true);
                    currentIndex = index;
                }
            }
            else if (accordionMode == AccordionMode.OnOff)
            {
                // Height reads the held animated value, so a body closed by animation reads 0 and
                // the next click opens it. A body that was never sized reads NaN, not 0, so its
                // first click closes it.
                if (bodyList[index].Height == 0d)
                {
                    // OnOff bodies open to ExtentHeight, so each body grows to fit its whole
                    // content rather than taking a share of the container.
                    OpenAccordion(index, bodyList[index].ExtentHeight, true);
                    return;
                }
                CloseAccordion(index, bodyList[index].ExtentHeight, true);
            }
        }

        private void RefreshView()
        {
            if (headerList.Count <= 0 || currentIndex < 0)
            {
                return;
            }

            if (accordionMode == AccordionMode.Radio)
            {
                for (int i = 0; i < headerList.Count; i++)
                {
                    if (i == currentIndex)
                    {
                        // The open body takes what remains after every header, for example 500 − 4
                        // × 20 = 420 with four views.
                        double bodyHeight = parentHeight - headerList.Count * headerHeight;
                        OpenAccordion(i, bodyHeight, false);
                    }
                    else
                    {
                        CloseAccordion(i, 0d, false);
                    }
                }
            }
        }

        private void OpenAccordion(int index, double bodyHeight, bool animate = true)
        {
            RotateHeaderIcon(index, 90d);
            if (animate)
            {
                Duration duration = new Duration(TimeSpan.FromSeconds(kAnimationDuration));
                DoubleAnimation animation = new DoubleAnimation(0d, bodyHeight, duration);
                // The default HoldEnd fill keeps Height at bodyHeight once the animation ends, and
                // the animation always starts from 0 whatever the current height.
                bodyList[index].BeginAnimation(FrameworkElement.HeightProperty, animation);
                return;
            }

            // Removing any running or held animation first lets the local Height below take
            // effect; otherwise the held animated value would override it.
            bodyList[index].BeginAnimation(FrameworkElement.HeightProperty, null);
            bodyList[index].Height = bodyHeight;
        }

        private void CloseAccordion(int index, double bodyHeight, bool animate = true)
        {
            RotateHeaderIcon(index, 0d);
            if (animate)
            {
                Duration duration = new Duration(TimeSpan.FromSeconds(kAnimationDuration));
                DoubleAnimation animation = new DoubleAnimation(bodyHeight, 0d, duration);
                bodyList[index].BeginAnimation(FrameworkElement.HeightProperty, animation);
                return;
            }

            bodyList[index].BeginAnimation(FrameworkElement.HeightProperty, null);
            bodyList[index].Height = 0d;
        }

        private void RotateHeaderIcon(int index, double deg)
        {
            // The icon is found by its Name in the header's logical tree, and rotation is skipped
            // if it is not found.
            Polygon icon = LogicalTreeHelper.FindLogicalNode(headerList[index], kIconName) as Polygon;
            if (icon != null)
            {
                // The triangle points right at 0 degrees and down at 90, turning about the centre
                // of its square bounds.
                icon.RenderTransform = new RotateTransform(deg, headerIconSize / 2d, headerIconSize / 2d);
            }
        }

        private Button AccordionHeaderFactory(string title)
        {
            Polygon icon = new Polygon();
            icon.Name = kIconName;
            // The three points form a right-pointing triangle with side headerIconSize.
            icon.Points.Add(new Point(0d, 0d));
            icon.Points.Add(new Point(0d, headerIconSize));
            icon.Points.Add(new Point(headerIconSize, headerIconSize / 2d));
            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.Margin = new Thickness(5d, 0d, 5d, 0d);
            icon.Fill = headerIconColor;

            Label label = new Label();
            label.Margin = new Thickness(0d);
            label.Padding = new Thickness(0d);
            label.Height = headerHeight;
            label.FontSize = headerHeight * 0.55;
            label.VerticalContentAlignment = VerticalAlignment.Center;
            label.Content = title;
            label.Foreground = headerTextColor;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(0d);
            panel.Height = headerHeight;
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            panel.Children.Add(icon);
            panel.Children.Add(label);

            Button button = new Button()
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Content = panel
            };
            button.Click += AccordionHeader_Click;
            button.Height = headerHeight;
            button.Style = headerButtonStyle;
            return button;
        }

        private ScrollViewer AccordionBodyFactory(object content)
        {
            // Horizontal scrolling is disabled so the content is held to the accordion's width and
            // only scrolls vertically.
            return new ScrollViewer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = content
            };
        }
    }
}
