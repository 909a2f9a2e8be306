using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WindowsUI 
{
    /// <summary>
    /// Interaction logic for FMSegmentedButton.xaml
    /// </summary>
    public partial class FMSegmentedButton : ToggleButton
    {
        // Dependency properties for additional images
        public static readonly DependencyProperty ToggleOnImageProperty =
            DependencyProperty.Register("ToggleOnImage", typeof(ImageSource), typeof(FMSegmentedButton));
        /// <summary>
        /// Neither image property has a change callback, so a newly set image shows only on the
        /// next check, uncheck or Loaded.
        /// </summary>
        public static readonly DependencyProperty ToggleOffImageProperty =
            DependencyProperty.Register("ToggleOffImage", typeof(ImageSource), typeof(FMSegmentedButton));

        public FMSegmentedButton()
        {
            InitializeComponent();
        }

        public ImageSource ToggleOnImage
        {
            get { return (ImageSource)GetValue(ToggleOnImageProperty); }
            set { SetValue(ToggleOnImageProperty, value); }
        }

        public ImageSource ToggleOffImage
        {
            get { return (ImageSource)GetValue(ToggleOffImageProperty); }
            set { SetValue(ToggleOffImageProperty, value); }
        }

        /// <summary>
        /// If toggle is checked then set button image to ON image
        /// otherwise set it to OFF image
        /// </summary>
        /// <param name="sender">Source object</param> 
        /// <param name="e">Event Arguments</param>
        private void SegmentedButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateToggleImage();
        }

        private void SegmentedButton_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateToggleImage();
        }

        private void SegmentedButton_Loaded(object sender, RoutedEventArgs e)
        {
            // An initially unchecked button raises no Unchecked event, so the first image is set
            // here.
            UpdateToggleImage();
        }

        private void UpdateToggleImage()
        {
            // IsChecked is a nullable bool; the indeterminate state (null) shows the OFF image.
            if (IsChecked == true)
            {
                this.ButtonImage.Source = ToggleOnImage;
            }
            else
            {
                this.ButtonImage.Source = ToggleOffImage;
            }
        }
    }

    /// <summary>
    /// Interaction logic for FMSegmentedControl.xaml
    /// </summary>
    public partial class FMSegmentedControl : StackPanel
    {
        public FMSegmentedControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uncheck a toggle button after it has been released
        /// </summary>
        /// <param name="sender">Source object</param> 
        /// <param name="e">Event Arguments</param>
        private void SegmentedControl_PreviewMouseUp(object sender, MouseEventArgs e)
        {
            // This runs on the tunneling preview pass, before any child handles the mouse-up, for
            // any mouse button released anywhere in the panel.
            foreach (object child in LogicalTreeHelper.GetChildren(this))
            {
                // Every logical child must be a ToggleButton; any other child makes button null
                // here.
                ToggleButton button = child as ToggleButton;
                if (button.IsChecked == true)
                {
                    button.IsChecked = false;
                }
            }
        }
    }
}
