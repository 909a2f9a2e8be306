/*
 * Shows a button's glyphs as a wrapping grid of focusable images built from a template made in
 * code, and outlines the selected glyph by colouring its border. On load the control takes the
 * model from DataContext, and a timer then copies glyphs from the model into the bound collection
 * in batches so the grid fills gradually. A CustomGlyphs change empties the list and restarts that
 * loading. Clicks, focus and the Left/Right keys select glyphs through SetGlyphIndexPath, while
 * the model's section and index drive the highlight. Buttons and a text box add, remove and resize
 * glyphs through the controller and the model.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using Binding = System.Windows.Data.Binding;

namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// Receives the model's GlyphSection, the model's GlyphIndex and the item's own index path, in
    /// that order. When the path is an int[2] equal to (section, index) the border is blue,
    /// otherwise transparent, so only the selected glyph is outlined; for example, a model at
    /// section 0, index 5 marks the item with path {0, 5} and leaves {0, 6} clear.
    /// </summary>
    internal class IsGlyphSelectedToColourConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 3)
            {
                // A value is UnsetValue while its binding is unresolved or the item is disconnected.
                int[] targetGlyphCoordinates = values[2] as int[];

                if (targetGlyphCoordinates != null && targetGlyphCoordinates.Length == 2 && values[0] is int && values[1] is int && (int)values[0] == targetGlyphCoordinates[0] && (int)values[1] == targetGlyphCoordinates[1])
                {
                    return new SolidColorBrush(System.Windows.Media.Color.FromRgb(84, 140, 219));
                }
            }

            return new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Interaction logic for ButtonBarSetupButtonOptionSingleList.xaml
    /// </summary>
    public partial class ButtonBarSetupButtonOptionSingleList : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ButtonControllerProperty =
            DependencyProperty.Register("ButtonController", typeof(IManagedButtonController), typeof(ButtonBarSetupButtonOptionSingleList));

        public static readonly DependencyProperty HUDControllerProperty =
            DependencyProperty.Register("HUDContext", typeof(IManagedHUDContext), typeof(ButtonBarSetupButtonOptionSingleList));

        public IManagedButtonController ButtonController
        {
            get
            {
                return (IManagedButtonController)GetValue(ButtonControllerProperty);
            }
            set
            {
                SetValue(ButtonControllerProperty, value);
            }
        }

        public IManagedHUDContext HUDContext
        {
            get
            {
                return (IManagedHUDContext)GetValue(HUDControllerProperty);
            }
            set
            {
                SetValue(HUDControllerProperty, value);
            }
        }

        private const double iconSize = 24.0;
        private const double borderThickness = 1.0;

        private IManagedButtonModel buttonModel;
        /// <summary>
        /// This is the Windows Forms timer, which raises Tick on the thread that created it, so
        /// LoadGlyph can add to the bound collection directly.
        /// </summary>
        private Timer loadImageTimer = new Timer();
        /// <summary>
        /// Number of glyph indexes already requested from the model, which is also the next index
        /// to load; it is reset to 0 when the custom glyphs change.
        /// </summary>
        private int loadImageCount = 0;
        /// <summary>
        /// Bound as the ItemsSource; it is replaced rather than cleared on a CustomGlyphs change,
        /// which is why ItemsSource is reassigned there.
        /// </summary>
        private ObservableCollection<GlyphWrapper> glyphList = new ObservableCollection<GlyphWrapper>();

        public ButtonBarSetupButtonOptionSingleList()
        {
            InitializeComponent();
            // Hooked on the whole control, so arrow keys pressed while a glyph image has focus
            // reach the handler first.
            PreviewKeyDown += GlyphCollection_PreviewKeyDown;
        }

        /// <summary>
        /// Moves the selection one glyph left or right within section 0, clamped to 0 through
        /// GlyphCount - 1; with 10 glyphs, Right at index 9 stays at 9 and Left at 0 stays at 0. It
        /// acts only when the focused element is exactly an Image and not a subclass, and it relies
        /// on Loaded having set buttonModel. Marking the key handled stops further handling of it.
        /// </summary>
        private void GlyphCollection_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.Image image = System.Windows.Input.Keyboard.FocusedElement as System.Windows.Controls.Image;

            if (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
            {
                if (image != null && image.GetType() == typeof(System.Windows.Controls.Image))
                {
                    int currentIndex = buttonModel.GlyphIndex;

                    if (e.Key == System.Windows.Input.Key.Left)
                    {
                        --currentIndex;
                    }
                    else if (e.Key == System.Windows.Input.Key.Right)
                    {
                        ++currentIndex;
                    }

                    if (currentIndex < 0)
                    {
                        currentIndex = 0;
                    }
                    else if (currentIndex >= buttonModel.GlyphCount)
                    {
                        currentIndex = buttonModel.GlyphCount - 1;
                    }

                    buttonModel.SetGlyphIndexPath(0, currentIndex);

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Copies at most 40 glyphs per tick, starting at loadImageCount. With 100 glyphs the ticks
        /// add 40, 40 and 20, and the timer stops once the count reaches 100, about 150 ms after
        /// starting. Null wrappers are skipped but still counted, so the list can hold fewer items
        /// than GlyphCount.
        /// </summary>
        private void LoadGlyph(object sender, EventArgs e)
        {
            if (buttonModel != null)
            {
                int loadCountInStep = 40;
                int remainCount = buttonModel.GlyphCount - loadImageCount;
                int actualCount = remainCount < loadCountInStep ? remainCount : loadCountInStep;

                for (int i = 0; i < actualCount; ++i)
                {
                    GlyphWrapper wrapper = buttonModel.GlyphImageAtIndex(loadImageCount + i);
                    if (wrapper != null)
                    {
                        glyphList.Add(wrapper);
                    }
                }

                loadImageCount += actualCount;
            }

            if (loadImageCount == buttonModel.GlyphCount)
            {
                loadImageTimer.Stop();
            }
        }

        /// <summary>
        /// Each item is a fixed-size border around a focusable image, and the border brush comes
        /// from a three-way MultiBinding. The image's Tag carries the item's index path, which
        /// Image_Click reads and the converter compares.
        /// </summary>
        private DataTemplate GlyphDataTemplate()
        {
            FrameworkElementFactory imageFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));

            // Bind the Tag of the Image to the GlyphIndexPath property
            Binding idxBinding = new Binding("GlyphIndexPath");
            idxBinding.Mode = BindingMode.OneWay;
            imageFactory.SetBinding(TagProperty, idxBinding);

            // Bind the Source of the Image to the GlyphData property
            Binding dataBinding = new Binding("GlyphData");
            imageFactory.SetBinding(System.Windows.Controls.Image.SourceProperty, dataBinding);

            // Set to fixed size
            imageFactory.SetValue(HeightProperty, iconSize);
            imageFactory.SetValue(WidthProperty, iconSize);
            imageFactory.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            imageFactory.SetValue(VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);

            imageFactory.AddHandler(MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(Image_Click));
            // Getting focus also selects, so moving onto a glyph by keyboard picks it as a click
            // would.
            imageFactory.AddHandler(GotFocusEvent, new System.Windows.RoutedEventHandler(Image_Click));
            imageFactory.SetValue(FocusableProperty, true);
            // The default focus rectangle is removed; the border colour marks the selection
            // instead.
            imageFactory.SetValue(FocusVisualStyleProperty, null);

            // The nearest UserControl ancestor is this control, whose DataContext is the button
            // model.
            RelativeSource relativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.UserControl), 1);
            Binding groupBinding = new Binding("DataContext.GlyphSection");
            groupBinding.RelativeSource = relativeSource;
            groupBinding.Mode = BindingMode.OneWay;

            Binding indexBinding = new Binding("DataContext.GlyphIndex");
            indexBinding.RelativeSource = relativeSource;
            indexBinding.Mode = BindingMode.OneWay;

            MultiBinding multiBinding = new MultiBinding();
            multiBinding.Mode = BindingMode.OneWay;

            multiBinding.Bindings.Add(groupBinding);
            multiBinding.Bindings.Add(indexBinding);
            // The order of these three bindings must match the order in which the converter reads
            // its values.
            multiBinding.Bindings.Add(idxBinding);

            multiBinding.Converter = new IsGlyphSelectedToColourConverter();

            FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.Border));

            borderFactory.AppendChild(imageFactory);

            borderFactory.SetBinding(System.Windows.Controls.Border.BorderBrushProperty, multiBinding);

            // Set fixed size for the Border and padding between the image and the border
            borderFactory.SetValue(HeightProperty, iconSize + borderThickness * 4);
            // 24 + 1 * 4 = 28 across: the border takes 1 on each side and leaves 1 of space on
            // each side of the 24-wide image.
            borderFactory.SetValue(WidthProperty, iconSize + borderThickness * 4);
            borderFactory.SetValue(System.Windows.Controls.Border.BorderThicknessProperty, new Thickness(borderThickness));

            DataTemplate template = new DataTemplate();
            template.VisualTree = borderFactory;

            return template;
        }

        /// <summary>
        /// Calling Focus on an unfocused image raises GotFocus, which re-enters this handler once;
        /// the second Focus call finds the image already focused and stops. Tag must hold an int[]
        /// of at least two items, the section and then the index, or the indexing throws.
        /// </summary>
        private void Image_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Image image = sender as System.Windows.Controls.Image;

            if (image != null && buttonModel != null)
            {
                image.Focus();

                // Get the index tag
                int[] glyphIndexPath = image.Tag as int[];
                buttonModel.SetGlyphIndexPath(glyphIndexPath[0], glyphIndexPath[1]);
            }
        }

        private void ScrollToGlyph()
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every handler below uses the model captured here; until Loaded runs, buttonModel is
            // null.
            buttonModel = DataContext as IManagedButtonModel;
            if (buttonModel != null)
            {
                buttonModel.PropertyChanged += ButtonModel_PropertyChanged;

                ItemsPanelTemplate itemsPanelTemplate = new ItemsPanelTemplate();

                FrameworkElementFactory wrapPanel = new FrameworkElementFactory(typeof(System.Windows.Controls.WrapPanel));
                wrapPanel.SetValue(System.Windows.Controls.WrapPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
                wrapPanel.SetValue(BackgroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Transparent));

                itemsPanelTemplate.VisualTree = wrapPanel;

                GlyphImageCollection.ItemsSource = glyphList;
                GlyphImageCollection.ItemsPanel = itemsPanelTemplate;
                GlyphImageCollection.ItemTemplate = GlyphDataTemplate();
                
                loadImageTimer.Tick += new EventHandler(LoadGlyph);
                // In milliseconds; each tick loads the next batch.
                loadImageTimer.Interval = 50; // milliseconds
                loadImageTimer.Start();

                ScrollToGlyph();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clean up
            if (buttonModel != null)
            {
                // Stopping here halts a load still in progress; loadImageCount is kept, so a later
                // Loaded resumes from the same index.
                loadImageTimer.Stop();
            }
        }

        private void ButtonModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "GlyphIndex"))
            {
                ScrollToGlyph();
            }
            else if (string.Equals(e.PropertyName, "CustomGlyphs"))
            {
                // Loading restarts from index 0 into a fresh collection that is bound in place of
                // the old one.
                loadImageCount = 0;
                glyphList = new ObservableCollection<GlyphWrapper>();
                GlyphImageCollection.ItemsSource = glyphList;

                loadImageTimer.Start();
            }
        }

        private void AddButton_Click(object sender, System.EventArgs e)
        {
            if (buttonModel != null && ButtonController != null)
            {
                // HUDContext is not null-checked here, so it must be set whenever the controller
                // is.
                HUDContext.PreventCloseWindow();
                ButtonController.AddCustomGlyph();
                HUDContext.AllowCloseWindow();
            }
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            if (ButtonController != null && buttonModel != null)
            {
                ButtonController.RemoveCustomGlyph(buttonModel.GlyphIndex);
            }
        }

        private void DecreaseButton_Click(object sender, EventArgs e)
        {
            if(buttonModel == null)
            {
                return;
            }

            // Steps GlyphSize by one through the model's setter; any limit on the size is left to
            // the model.
            --buttonModel.GlyphSize;
        }

        private void IncreaseButton_Click(object sender, EventArgs e)
        {
            if (buttonModel == null)
            {
                return;
            }

            ++buttonModel.GlyphSize;
        }

        /// <summary>
        /// Commits the typed size and then always rewrites the text from the model. For example,
        /// "30" sets GlyphSize to 30 and shows the model's resulting value, while empty text leaves
        /// the size unchanged and restores its number. Expects Loaded to have set buttonModel.
        /// </summary>
        private void UpdateGlyphSizeTextBox()
        {
            int textNumber;
            if (int.TryParse(GlyphSizeTextBox.Text, out textNumber) && buttonModel != null)
            {
                buttonModel.GlyphSize = textNumber;
            }

            GlyphSizeTextBox.Text = buttonModel.GlyphSize.ToString();
        }

        private void GlyphSizeTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is blocked at key level; Enter commits the size and selects the text so a new
            // value can be typed over it.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Enter)
            {
                UpdateGlyphSizeTextBox();
                GlyphSizeTextBox.SelectAll();
            }
        }

        private void GlyphSizeTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int tmp;
            // Each typed chunk must parse as an int: "7" passes, while "a" or "-" is rejected, so
            // a minus sign cannot be typed.
            e.Handled = (!int.TryParse(e.Text, out tmp));
        }

        private void GlyphSizeTextBoxLostFocus(object sender, EventArgs e)
        {
            UpdateGlyphSizeTextBox();
        }
    }
}
