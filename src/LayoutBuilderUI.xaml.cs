/*
 * Lets the user set up a new layout: a name, a table, a target (computer, printer, one of several
 * touch devices or a custom size), a view style and an orientation. Each choice is written to
 * ILayoutBuilderModel as soon as it is made, and the dialog ends by calling OnOK or OnCancel on
 * IManagedEventHandler. LayoutBuilderViewModel is the DataContext. It holds the table names and a
 * copy of the model's layout type, which UpdateWindowStates refreshes after each target choice so
 * that bindings, including ones through LayoutTypeConverter, can react. The custom width and
 * height boxes accept only short integers, whether typed or pasted. They are stored when a box
 * loses focus after an edit, and again on OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WindowsUI
{
    /// <summary>
    /// Bindable state for the dialog; each setter raises PropertyChanged with the property's name
    /// so bound controls refresh.
    /// </summary>
    public class LayoutBuilderViewModel : INotifyPropertyChanged
    {
        private int layoutType;
        private ObservableCollection<string> tableNames;

        /// <summary>
        /// Holds the int value of LayoutBuilderUI.LayoutType, copied from the model. The setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public int LayoutType
        {
            get { return this.layoutType; }
            set
            {
                this.layoutType = value;
                NotifyPropertyChanged("LayoutType");
            }
        }
        /// <summary>
        /// Replacing the collection notifies bindings. The control instead clears and refills the
        /// one instance created in its constructor, which the collection reports by itself.
        /// </summary>
        public ObservableCollection<string> TableNames
        {
            get { return this.tableNames; }
            set
            {
                this.tableNames = value;
                NotifyPropertyChanged("TableNames");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing while no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// Interaction logic for LayoutBuilderUI.xaml
    /// </summary>
    public partial class LayoutBuilderUI : UserControl
    {
        private LayoutBuilderViewModel LayoutBuilderModel { get; set; }

        ILayoutBuilderModel modelWrapper;
        IManagedEventHandler eventHandler;

        /// <summary>
        /// These three arrays group selections that exclude each other; UpdateWindowStates and
        /// UnCheckBottomButtonsOne walk them to clear the controls that were not clicked.
        /// </summary>
        MenuItem[] touchDeviceMenuItems;
        ToggleButton[] upperButtons;
        ToggleButton[] bottomButtonsOne;

        /// <summary>
        /// Set by any user edit of the width or height box and cleared only in Cancel_Click.
        /// UpdateLayoutDimensions detaches the TextChanged handler while it fills the boxes, so
        /// values loaded from the model do not set it. While it is false, the lost-focus handlers
        /// store nothing.
        /// </summary>
        bool mCustomWidthHeightChanged;

        public LayoutBuilderUI(ILayoutBuilderModel model, IManagedEventHandler eventWrapper)
        {
            // TableNames is created here because PopulateTableNames only clears and adds, and
            // would fail on a null collection.
            this.LayoutBuilderModel = new LayoutBuilderViewModel
            {
                TableNames = new ObservableCollection<string>(),
            };

            // The named controls used below exist only after InitializeComponent has run.
            InitializeComponent();
            DataContext = this.LayoutBuilderModel;
            modelWrapper = model;
            eventHandler = eventWrapper;
            Loaded += Dialog_Loaded;
            if (modelWrapper != null)
            {
                // GetOrientation is compared with Orientation, where 0 is landscape and 1 is
                // portrait. Any other value leaves both buttons unchecked.
                PortraitButton.IsChecked = modelWrapper.GetOrientation() == (int)Orientation.Portrait;
                LandscapeButton.IsChecked = modelWrapper.GetOrientation() == (int)Orientation.Landscape;
            }
            touchDeviceMenuItems = new MenuItem[] { this.iPadProButton, this.iPadMiniButton, this.iPhone14Button, this.iPhone13Button, this.iPhoneSEButton, this.CustomDeviceButton };
            upperButtons = new ToggleButton[] { this.ComputerButton, this.PrintButton };
            bottomButtonsOne = new ToggleButton[] { this.FormButton, this.TableButton, this.ListButton, this.ReportButton, this.LabelsButton, this.VerticalLabelsButton, this.EnvelopesButton, this.PrintReportButton };

            // Pasting does not go through the typed-text check, so OnPaste applies the same
            // isTextAllowed rule to pasted text.
            DataObject.AddPastingHandler(this.customWidthTextBox, OnPaste);
            DataObject.AddPastingHandler(this.customHeightTextBox, OnPaste);
        }

        /// <summary>
        /// Selecting the whole name lets the first keystroke replace the suggested name.
        /// </summary>
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            layoutName.Text = modelWrapper.GetLayoutName();
            layoutName.Focus();
            layoutName.SelectAll();

            this.PopulateTableNames();
        }

        /// <summary>
        /// The SelectionChanged handler is detached while the list is rebuilt and the index is set.
        /// Otherwise these programmatic changes would call TableNameSelectionChanged back into the
        /// model.
        /// </summary>
        private void PopulateTableNames()
        {
            this.tableName.SelectionChanged -= this.tableName_SelectionChanged;
            LayoutBuilderModel.TableNames.Clear();
            string[] names;
            modelWrapper.GetListOfTables(out names);
            for (int i = 0; i < names.Length; ++i)
            {
                LayoutBuilderModel.TableNames.Add(names[i]);
            }
            this.tableName.SelectedIndex = modelWrapper.GetTableIndex();
            this.tableName.SelectionChanged += this.tableName_SelectionChanged;
        }

        /// <summary>
        /// These integers are exchanged with the model, so members keep their positions: Custom is
        /// 4, Printer is 5, and the five touch devices are 6 through 10. LayoutTypeConverter
        /// depends on that range.
        /// </summary>
        internal enum LayoutType
        {
            Computer = 0,
            iPad_OBSOLETE,
            iPhone4_OBSOLETE,
            iPhone35_OBSOLETE,
            Custom,
            Printer,
            iPadPro,
            iPadMini,
            iPhoneSE,
            iPhone13,
            iPhone14
        };

        /// <summary>
        /// Integer codes passed to SetLayoutViewStyle; every target choice except Printer resets
        /// the style to Default.
        /// </summary>
        private enum LayoutViewStyle
        {
            Default = 0,
            Form,
            List,
            Table,
            Report,
            HorizontalLabels,
            VerticalLabels,
            Envelopes,
            PrinterReport
        };

        private enum Orientation
        {
            Landscape = 0,
            Portrait
        };

        private void ComputerButton_Clicked(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.Computer);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            this.UpdateWindowStates(sender as ToggleButton);
        }

        /// <summary>
        /// A ContextMenu opens at the mouse point by default. The offsets shift it to the button's
        /// centre: with a width of 80 and a click at x = 10, the horizontal offset is -10 + 40 =
        /// 30, so the menu lands at x = 40.
        /// </summary>
        private void TouchDeviceButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.TouchDeviceButton.ContextMenu.IsOpen = true;
            Point position = Mouse.GetPosition(this.TouchDeviceButton);
            this.TouchDeviceButton.ContextMenu.HorizontalOffset = -position.X + this.TouchDeviceButton.Width / 2;
            this.TouchDeviceButton.ContextMenu.VerticalOffset = -position.Y + this.TouchDeviceButton.Height / 2;
        }

        /// <summary>
        /// Unlike the other targets, Printer leaves the model's view style unchanged, although
        /// UpdateWindowStates still unchecks all the style buttons.
        /// </summary>
        private void PrintButton_Clicked(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.Printer);
            this.UpdateWindowStates(sender as ToggleButton);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.mCustomWidthHeightChanged = false;
            eventHandler.OnCancel();
        }

        /// <summary>
        /// The name is stored before it is checked. An empty name keeps the dialog open and returns
        /// focus to the name box.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutName(layoutName.Text);

            if (!string.IsNullOrEmpty(layoutName.Text))
            {
                if (modelWrapper.GetLayoutType() == (int)LayoutType.Custom)
                {
                    // Width is checked first. Because of short-circuiting, only the first failing
                    // box shows an error and takes focus.
                    if (!this.ValidateWidth() || !this.ValidateHeight())
                    {
                        return;
                    }

                    // The boxes are parsed again here because the lost-focus handlers only store
                    // the sizes after an edit. Values filled in from the model and never touched
                    // are still written back on OK.
                    // Without validation a box may hold text that is no number; it is not stored.
                    Int16 width, height;
                    if (Int16.TryParse(customHeightTextBox.Text, out height))
                        modelWrapper.SetCustomHeight(height);
                    if (Int16.TryParse(customWidthTextBox.Text, out width))
                        modelWrapper.SetCustomWidth(width);
                }
                eventHandler.OnOK();
            }
            else
            {
                layoutName.Focus();
            }

        }

        /// <summary>
        /// An index of -1 (no selection) is ignored. When the model returns true, the list is
        /// rebuilt and the model's index is applied again with the handler detached. If that index
        /// matches no entry, the box text is set to a fixed string.
        /// </summary>
        private void tableName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ComboBox).SelectedIndex;
            if (index >= 0)
            {
                if (modelWrapper.TableNameSelectionChanged(index))
                {
                    this.PopulateTableNames();
                    this.tableName.SelectionChanged -= this.tableName_SelectionChanged;
                    this.tableName.SelectedIndex =  modelWrapper.GetTableIndex();
                    if (this.tableName.SelectedIndex == -1)
                        this.tableName.Text = "Blah";
                    this.tableName.SelectionChanged += this.tableName_SelectionChanged;
                }
             }
        }

        /// <summary>
        /// The touch-device handlers all follow this pattern. UpdateWindowStates skips the clicked
        /// item when it clears the others, so the item is checked explicitly afterwards.
        /// </summary>
        private void iPadProButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.iPadPro);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            item.IsChecked = true;
        }

        private void iPadMiniButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.iPadMini);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            item.IsChecked = true;
        }

        private void iPhone14Button_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.iPhone14);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            item.IsChecked = true;
        }

        private void iPhone13Button_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.iPhone13);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            item.IsChecked = true;
        }

        private void iPhoneSEButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.iPhoneSE);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            item.IsChecked = true;
        }

        /// <summary>
        /// The custom target also loads the stored size into the boxes and sets the orientation
        /// buttons from that size's shape.
        /// </summary>
        private void CustomDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetLayoutType((int)LayoutType.Custom);
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Default);
            MenuItem item = sender as MenuItem;
            UpdateWindowStates(item);
            this.UpdateLayoutDimensions();
            this.UpdatePortraitLandscapeButtons();
            item.IsChecked = true;
        }

        /// <summary>
        /// The clicked control is compared by reference with both the ToggleButtons and the
        /// MenuItems. A null argument, for example a sender that is not a ToggleButton, still
        /// clears the selections but returns before any panel is shown.
        /// </summary>
        private void UpdateWindowStates(Object clicked)
        {
            LayoutBuilderModel.LayoutType = modelWrapper.GetLayoutType();
            Storyboard storyboard;

            for (int i = 0; i < upperButtons.Count(); i++)
            {
                if (upperButtons[i] != clicked)
                    upperButtons[i].IsChecked = false;
            }
            for (int i = 0; i < touchDeviceMenuItems.Count(); i++)
            {
                if (touchDeviceMenuItems[i] != clicked)
                    touchDeviceMenuItems[i].IsChecked = false;
            }

            // The style buttons are always cleared, because a new target starts with no style
            // chosen.
            this.UnCheckBottomButtonsOne();
            if (clicked == null)
                return;

            // The print panel and the general panel replace each other. The size panel appears
            // only for the custom device item.
            storyboard = (Storyboard)this.FindResource("AnimationShow");
            if (clicked == this.PrintButton)
            {
                this.AnimationStackOne.Visibility = Visibility.Hidden;
                this.AnimationStackPrint.Visibility = Visibility.Visible;
                storyboard.Begin(this.AnimationStackPrint);
            }
            else
            {
                this.AnimationStackPrint.Visibility = Visibility.Hidden;
                this.AnimationStackOne.Visibility = Visibility.Visible;
                storyboard.Begin(this.AnimationStackOne);
            }
            if (clicked == this.CustomDeviceButton)
            {
                this.AnimationStackWidthAndHeight.Visibility = Visibility.Visible;
                storyboard.Begin(this.AnimationStackWidthAndHeight);
            }
            else
            {
                this.AnimationStackWidthAndHeight.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns early if the array is not set yet.
        /// </summary>
        private void UnCheckBottomButtonsOne()
        {
            if (bottomButtonsOne == null)
                return;

            for (int i = 0; i < bottomButtonsOne.Count(); i++)
            {
                bottomButtonsOne[i].IsChecked = false;
            }
        }

        /// <summary>
        /// A ToggleButton flips its own state before Click is raised. Clearing all the style
        /// buttons and then re-checking the sender makes them act like radio buttons, so clicking
        /// the checked one keeps it checked.
        /// </summary>
        private void FormButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Form);
            clicked.IsChecked = true;
        }

        private void ListButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.List);
            clicked.IsChecked = true;
        }

        private void TableButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Table);
            clicked.IsChecked = true;
        }

        private void ReportButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Report);
            clicked.IsChecked = true;
        }

        private void LabelsButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.HorizontalLabels);
            clicked.IsChecked = true;
        }

        private void VerticalLabelsButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.VerticalLabels);
            clicked.IsChecked = true;
        }

        private void EnvelopesButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.Envelopes);
            clicked.IsChecked = true;
        }

        private void PrintReportButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.UnCheckBottomButtonsOne();
            ToggleButton clicked = sender as ToggleButton;
            modelWrapper.SetLayoutViewStyle((int)LayoutViewStyle.PrinterReport);
            clicked.IsChecked = true;
        }

        /// <summary>
        /// After storing the orientation, the boxes are reloaded from the model. The buttons are
        /// then set from the box values, not from the button that was clicked.
        /// </summary>
        private void PortraitButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetOrientation((int)Orientation.Portrait);
            this.UpdateLayoutDimensions();
            this.UpdatePortraitLandscapeButtons();
        }

        private void LandscapeButton_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetOrientation((int)Orientation.Landscape);
            this.UpdateLayoutDimensions();
            this.UpdatePortraitLandscapeButtons();
        }

        /// <summary>
        /// Resets the offsets left by a left-click, so a menu opened by right-click appears at the
        /// mouse point.
        /// </summary>
        private void TouchDeviceButton_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TouchDeviceButton.ContextMenu.HorizontalOffset = 0;
            this.TouchDeviceButton.ContextMenu.VerticalOffset = 0;
        }

        /// <summary>
        /// Space opens the drop-down list, giving a keyboard way to open it.
        /// </summary>
        private void TableName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ComboBox box = sender as ComboBox;
                if (box != null)
                    box.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Accepts any text that parses as Int16, such as "7" or "-3", and rejects "a", "." or
        /// "40000". While either Alt key is down, all text is accepted. Typed input is checked one
        /// chunk at a time, so a longer number is limited only by ValidateHeightOrWidth.
        /// </summary>
        private static bool isTextAllowed(string text)
        {
            Int16 val;
            bool isValid = Int16.TryParse(text, out val) || Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt);
            return isValid;
        }

        /// <summary>
        /// Setting Handled stops the rejected text from reaching the box.
        /// </summary>
        private void ValidateNumber(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !isTextAllowed(e.Text);
        }

        /// <summary>
        /// Blocks Space at the key level as well.
        /// </summary>
        private void FilterSpace(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// The whole pasted string must pass: "120" is accepted, while "12 0" or "40000" cancels
        /// the paste. Data that is not text is always refused.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            bool accept = false;
            if (e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                string content = e.SourceDataObject.GetData(DataFormats.Text) as string;
                if (isTextAllowed(content))
                    accept = true;
            }
            if (!accept)
                e.CancelCommand();
        }

        /// <summary>
        /// When the model turns validation off, everything passes. Otherwise the value must be a
        /// whole number from 1 to 32000 inclusive: "0" and "32001" fail the range, and "40000"
        /// already fails to parse as Int16.
        /// </summary>
        private bool ValidateHeightOrWidth(string text)
        {
            if (modelWrapper.ShouldValidate())
            {
                Int16 val;
                bool isValid = Int16.TryParse(text, out val);
                if (isValid &&
                    (val >= 1) &&
                    (val <= 32000))
                    return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// On failure the model shows its error message and the height box takes focus, so the user
        /// stays on that field.
        /// </summary>
        private bool ValidateHeight()
        {
            bool validated = this.ValidateHeightOrWidth(customHeightTextBox.Text);
            if (!validated)
            {
                modelWrapper.ShowErrorMessage();
                this.customHeightTextBox.Focus();
            }
            return validated;
        }

        /// <summary>
        /// Same as ValidateHeight, for the width box.
        /// </summary>
        private bool ValidateWidth()
        {
            bool validated = this.ValidateHeightOrWidth(customWidthTextBox.Text);
            if (!validated)
            {
                modelWrapper.ShowErrorMessage();
                this.customWidthTextBox.Focus();
            }
            return validated;
        }

        private void UpdatePortraitLandscapeButtons()
        {
            // Both boxes must pass and parse before the sizes are compared. The orientation
            // buttons follow the shape of the custom size: width 800 and height 600 gives landscape,
            // while 600 by 800 or equal sides such as 500 by 500 give portrait.
            Int16 width, height;
            if (
                this.ValidateHeightOrWidth(customWidthTextBox.Text) &&
                this.ValidateHeightOrWidth(customHeightTextBox.Text) &&
                Int16.TryParse(customWidthTextBox.Text, out width) &&
                Int16.TryParse(customHeightTextBox.Text, out height)
                )
            {
                if (width > height)
                {
                    LandscapeButton.IsChecked = true;
                    PortraitButton.IsChecked = false;
                }
                else
                {
                    LandscapeButton.IsChecked = false;
                    PortraitButton.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Any edit marks the size as changed and updates the orientation buttons live as the user
        /// types.
        /// </summary>
        private void CustomDimensionTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.mCustomWidthHeightChanged = true;
            this.UpdatePortraitLandscapeButtons();
        }

        /// <summary>
        /// Stores the width only after a user edit, and only if it validates. Because of
        /// short-circuiting, no error is shown while the flag is still false.
        /// </summary>
        private void customWidthTextBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Int16 width;
            if (this.mCustomWidthHeightChanged && this.ValidateWidth() && Int16.TryParse(customWidthTextBox.Text, out width))
            {
                modelWrapper.SetCustomWidth(width);
            }
        }

        /// <summary>
        /// Stores the height under the same rules as the width.
        /// </summary>
        private void customHeightTextBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Int16 height;
            if (this.mCustomWidthHeightChanged && this.ValidateHeight() && Int16.TryParse(customHeightTextBox.Text, out height))
            {
                modelWrapper.SetCustomHeight(height);
            }
        }

        /// <summary>
        /// TextChanged is detached so that loading the model's values neither sets
        /// mCustomWidthHeightChanged nor triggers the live orientation update.
        /// </summary>
        private void UpdateLayoutDimensions()
        {
            this.customHeightTextBox.TextChanged -= CustomDimensionTextBox_TextChanged;
            this.customWidthTextBox.TextChanged -= CustomDimensionTextBox_TextChanged;
            customWidthTextBox.Text = modelWrapper.GetCustomWidth().ToString();
            customHeightTextBox.Text = modelWrapper.GetCustomHeight().ToString();
            this.customHeightTextBox.TextChanged += CustomDimensionTextBox_TextChanged;
            this.customWidthTextBox.TextChanged += CustomDimensionTextBox_TextChanged;
        }

        /// <summary>
        /// PreviewMouseDown is raised before focus moves to Cancel. Removing the lost-focus
        /// handlers here means leaving an invalid box to cancel shows no error and stores nothing.
        /// </summary>
        private void Cancel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.customHeightTextBox.LostKeyboardFocus -= customHeightTextBox_LostFocus;
            this.customWidthTextBox.LostKeyboardFocus -= customWidthTextBox_LostFocus;
        }
    }

    /// <summary>
    /// Returns true for Custom (4) and the touch devices (6 to 10), and false for Computer (0),
    /// Printer (5) and 1 to 3. The incoming value must be a boxed int.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class LayoutTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((((int)value >= ((int)LayoutBuilderUI.LayoutType.iPadPro)) && ((int)value <= ((int)LayoutBuilderUI.LayoutType.iPhone14))) ||
                ((int)value == ((int)LayoutBuilderUI.LayoutType.Custom)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same int test to the incoming value as Convert does.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((((int)value >= ((int)LayoutBuilderUI.LayoutType.iPadPro)) && ((int)value <= ((int)LayoutBuilderUI.LayoutType.iPhone14))) ||
                ((int)value == ((int)LayoutBuilderUI.LayoutType.Custom)))
            {
                return true;
            }
            return false;
        }
    }
}
