/*
 * Lets the user edit a new window's options: a style bit mask and five calculation strings (name,
 * height, width, top, left) held behind a model wrapper. On Loaded it copies the model's mask into
 * mWndStyle, splits it into bindable bool properties, fills the text boxes and raises change
 * notifications so bindings refresh. Several getters combine a stored flag with the card or dialog
 * bits of mWndStyle, so the shown state follows the window type picked in the combo box. OK stores
 * the calc strings in order, stopping at the first the model rejects, then rebuilds the mask,
 * writes it back and closes with DialogResult true; Cancel closes without writing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for NewWindowOptionsEx.xaml
	/// </summary>
	public partial class NewWindowOptionsExDlg : FMWindow, INotifyPropertyChanged
    {
        // properties
        private int mWndStyle;
        /// <summary>
        /// Backing fields keep the user's last choice even while a getter masks it out, so
        /// switching the window type back restores the earlier state.
        /// </summary>
        private bool _closeButtonState;
        private bool _minimizButtonState;
        private bool _maximizeButtonState;
        private bool _resizeButtonState;
        private bool _dimParentWindow;
        private bool _menuBarButtonState;
        private bool _toolBarState;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Called both by setters and by EnableControls; a null handler (no bindings yet) is
            // skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool ToolBarButtonState
        {
            // Reads false for card windows whatever is stored, e.g. mWndStyle 0x10 with
            // _toolBarState true gives false.
            get { return IsCardWindowOff && _toolBarState; }
            set
            {
                // Compares against the raw field, not the gated getter, so a value hidden by card
                // mode still counts as unchanged when set again.
                if (_toolBarState != value)
                {
                    _toolBarState = value;
                    OnPropertyChanged("ToolBarButtonState");
                }
            }
        }

        public bool CloseButtonState
        {
            get { return _closeButtonState; }
            set
            {
                if (_closeButtonState != value)
                {
                    _closeButtonState = value;
                    OnPropertyChanged("CloseButtonState");
                }
            }
        }

        public bool MinimizeButtonState
        {
            // Hidden both in card mode and in dialog mode through IsMinimizedEnabled.
            get { return IsMinimizedEnabled && _minimizButtonState; }
            set
            {
                if (_minimizButtonState != value)
                {
                    _minimizButtonState = value;
                    OnPropertyChanged("MinimizeButtonState");
                }
            }
        }

        public bool ResizeButtonState
        {
            // Like the other card-gated properties, the getter can change without this setter
            // running, which is why EnableControls re-raises the name.
            get { return IsCardWindowOff && _resizeButtonState; }
            set
            {
                if (_resizeButtonState != value)
                {
                    _resizeButtonState = value;
                    OnPropertyChanged("ResizeButtonState");
                }
            }
        }
        
        public bool MaximizeButtonState
        {
            get { return IsCardWindowOff && _maximizeButtonState; }
                set
            {
                if (_maximizeButtonState != value)
                {
                    _maximizeButtonState = value;
                    OnPropertyChanged("MaximizeButtonState");
                }
            }
        }

        public bool MenuBarButtonState
        {
            get {  return IsCardWindowOff && _menuBarButtonState; }
                set
            {
                if (_menuBarButtonState != value)
                {
                    _menuBarButtonState = value;
                    OnPropertyChanged("MenuBarButtonState");
                }
            }
        }

        public bool DimParentWindowButtonState
        {
            // The reverse gate: this option only reads true when the card bit is set.
            get { return IsCardWindowOn && _dimParentWindow; }
            set
            {
                if (_dimParentWindow != value)
                {
                    _dimParentWindow = value;
                    OnPropertyChanged("DimParentWindowButtonState");
                }
            }
        }

        public bool IsMinimizedEnabled
        {
            get
            {
                // Example: mWndStyle 0x04 (dialog) gives false; 0x02 (document) gives true.
                return IsCardWindowOff && !IsDialogSelected;
            }
        }

        private bool IsDialogSelected
        {
            get
            {
                // Only bit 0x4 is tested, so other bits in the mask do not affect the result.
                return ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleDialogMode) > 0) ? true : false;
            }
        }

        public bool IsCardWindowOff
        {
            get
            {
                // Tests bit 0x10; always the negation of IsCardWindowOn.
                return ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleCardMode) == 0);
            }
        }

        public bool IsCardWindowOn
        {
            get
            {
                return ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleCardMode) > 0);
            }
        }

        /// <summary>
        /// All reads and writes of styles, calc strings, layouts and descriptions go through this
        /// wrapper, set once in the constructor.
        /// </summary>
        private readonly INewWindowDlgWPFModelWrapper modelWrapper;

        private const int IDD_NEW_WINDOW_OPTIONS = 1525;

		public NewWindowOptionsExDlg(INewWindowDlgWPFModelWrapper model)
			: base(IDD_NEW_WINDOW_OPTIONS, true, true, false, null)
        {
            InitializeComponent();

            this.modelWrapper = model;
            // The dialog binds to its own properties, which is why it implements
            // INotifyPropertyChanged.
            this.DataContext = this;

            // Model reads wait for Loaded so the named XAML controls are in place.
            this.Loaded += Dialog_Loaded;

        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            WindowOptions.IsExpanded = modelWrapper.ShouldExpandWindowOptions();
            string calcStr = "";

            // Must come before the combo box selection and UpdateLayoutInfo, since both depend on
            // the card and type bits in mWndStyle.
            mWndStyle = modelWrapper.GetWndStyle();
            // Example: a mask of 0x00010010 (card plus close button) maps to tag 4, the card
            // entry.
            comboBox.SelectedValue = WindowStyleToMenuTag(mWndStyle);

            // Each text box is tied to its calc index, its specify button and the model, in the
            // same order as CalcStorageIndex.
            tboxWndName.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndName, btnSpecifyName, modelWrapper);
            tboxWndHeight.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndHeight, btnSpecifyHeight, modelWrapper);
            tboxWndWidth.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndWidth, btnSpecifyWidth, modelWrapper);
            tboxWndTop.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndTop, btnSpecifyTop, modelWrapper);
            tboxWndLeft.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndLeft, btnSpecifyLeft, modelWrapper);

            // Each assignment goes through the setter and raises a notification only when the
            // value differs from the field.
            CloseButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonClose) != 0);
            MaximizeButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonMax) != 0);
            MinimizeButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonMin) != 0);
            ResizeButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleResizable) != 0);
            DimParentWindowButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleDimParentWindow) != 0);
            MenuBarButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleMenuBar) != 0);
            ToolBarButtonState = ((mWndStyle & (int)DocWndAdvancedStyle.kWndStyleShowToolbars) != 0);

            // Placeholders for height and width depend on the card bit, so this runs after
            // mWndStyle is known.
            UpdateLayoutInfo();

            // calcStr is reused by ref for each of the five calc strings, so each call overwrites
            // the previous value.
            modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndName, ref calcStr);
            tboxWndName.Text = calcStr;

            modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndHeight, ref calcStr);
            tboxWndHeight.Text = calcStr;

            modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndWidth, ref calcStr);
            tboxWndWidth.Text = calcStr;

            modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndTop, ref calcStr);
            tboxWndTop.Text = calcStr;

            modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndLeft, ref calcStr);
            tboxWndLeft.Text = calcStr;

            // Top and left always show the localized placeholder; only height and width can show
            // layout sizes.
            tboxWndTop.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            tboxWndLeft.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);

            // Refreshes the gated getters once more after all fields and the mask are set.
            EnableControls();

            // The name box gets initial keyboard focus.
            Keyboard.Focus(tboxWndName);

        }

        /// <summary>
        /// Changing mWndStyle directly raises no notification, so every property whose getter reads
        /// it is re-announced here by name.
        /// </summary>
        private void EnableControls()
        {
            OnPropertyChanged("IsCardWindowOff");
            OnPropertyChanged("IsCardWindowOn");
            OnPropertyChanged("IsMinimizedEnabled");
            OnPropertyChanged("MinimizeButtonState");
            OnPropertyChanged("MaximizeButtonState");
            OnPropertyChanged("ResizeButtonState");
            OnPropertyChanged("DimParentWindowButtonState");
            OnPropertyChanged("MenuBarButtonState");
            OnPropertyChanged("ToolBarButtonState");
        }

        /// <summary>
        /// Checks type bits in a fixed precedence: document, always-on-top, dialog, card. Example:
        /// 0x06 (document plus dialog) gives tag 1; a mask with none of the four gives 0.
        /// </summary>
        private int WindowStyleToMenuTag(int WndStyle)
        {
            int result = 0;

            if ((WndStyle & (int)DocWndAdvancedStyle.kWndStyleDocumentMode) != 0)
            {
                result = (int)MenuItemTags.kDocumentType;
            }
            else if ((WndStyle & (int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop) != 0)
            {
                result = (int)MenuItemTags.kFloatingDocumentType;
            }
            else if ((WndStyle & (int)DocWndAdvancedStyle.kWndStyleDialogMode) != 0)
            {
                result = (int)MenuItemTags.kDialogType;
            }
            else if ((WndStyle & (int)DocWndAdvancedStyle.kWndStyleCardMode) != 0)
            {
                result = (int)MenuItemTags.kCardType;
            }
            return result;
        }

        /// <summary>
        /// Works on the model's stored mask, not on mWndStyle.
        /// </summary>
        void UpdateWndStyle(CheckBox cbox, int styleMask)
        {
            int WndStyle = modelWrapper.GetWndStyle();
            // A disabled checkbox clears the bit even if it is checked; a null IsChecked counts as
            // unchecked.
            if (cbox.IsEnabled && cbox.IsChecked.GetValueOrDefault())
                WndStyle |= styleMask;
            else
                WndStyle &= ~styleMask;
            modelWrapper.SetWndStyle(WndStyle);
        }

        /// <summary>
        /// Shows the selected layout's name and, for card windows, uses its size as the height and
        /// width hint.
        /// </summary>
        void UpdateLayoutInfo()
        {
            string layoutName = "";

            int width = 0;
            int height = 0;

            // The locals start at zero, so a layout that reports no size leaves the localized
            // placeholder in place.
            modelWrapper.GetSelectedLayoutInfo(ref layoutName, ref width, ref height);
            tbLayoutInfo.Text = layoutName;

            // Example: card mode with height 300 shows "300"; height 0 or a non-card type shows
            // the localized string.
            if (height > 0 && IsCardWindowOn)
            {
                tboxWndHeight.PlaceholderText = height.ToString();
            }
            else
            {
                tboxWndHeight.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            }

            if (width > 0 && IsCardWindowOn)
            {
                tboxWndWidth.PlaceholderText = width.ToString();
            }
            else
            {
                tboxWndWidth.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            }
        }


        void NewWindow_Closed(Object sender, EventArgs e)
        {
            // Stores whether the options expander was open, so the model can report it through
            // ShouldExpandWindowOptions.
            modelWrapper.SaveWindowOptionsExpandedState(WindowOptions.IsExpanded);
        }

        /// <summary>
        /// The calc strings are stored in a chain; once SetCalcString returns false the later ones
        /// are skipped and the dialog stays open without touching the style mask.
        /// </summary>
        void Ok_Click(Object sender, RoutedEventArgs e)
        {
            string calcBoxContents = tboxWndName.Text;
            bool enableApplyBtn = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndName, ref calcBoxContents);
            if (enableApplyBtn)
            {
                // A visible placeholder means the user typed nothing, so an empty string is stored
                // instead of the hint text, e.g. a layout height of "300" shown only as a hint is
                // not saved.
                if (tboxWndHeight.IsPlaceholderActive == true)
                    calcBoxContents = "";
                else
                    calcBoxContents = tboxWndHeight.Text;
                enableApplyBtn = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndHeight, ref calcBoxContents);
            }
            if (enableApplyBtn)
            {
                if (tboxWndWidth.IsPlaceholderActive == true)
                    calcBoxContents = "";
                else
                    calcBoxContents = tboxWndWidth.Text;
                enableApplyBtn = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndWidth, ref calcBoxContents);
            }
            if (enableApplyBtn)
            {
                if (tboxWndTop.IsPlaceholderActive == true)
                    calcBoxContents = "";
                else
                    calcBoxContents = tboxWndTop.Text;
                enableApplyBtn = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndTop, ref calcBoxContents);
            }
            if (enableApplyBtn)
            {
                if (tboxWndLeft.IsPlaceholderActive == true)
                    calcBoxContents = "";
                else
                    calcBoxContents = tboxWndLeft.Text;
                enableApplyBtn = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndLeft, ref calcBoxContents);
            }
            // Reached only after all five calc strings were accepted.
            if (enableApplyBtn)
            {
                // Close, min, max, resize and menu bar use the raw backing fields, so values
                // hidden by card or dialog mode are still written.
                mWndStyle = (_closeButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleButtonClose : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleButtonClose);
                mWndStyle = (_minimizButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleButtonMin : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleButtonMin);
                mWndStyle = (_maximizeButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleButtonMax : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleButtonMax);
                mWndStyle = (_resizeButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleResizable : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleResizable);
                mWndStyle = (_menuBarButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleMenuBar : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleMenuBar);
                // Dim-parent and toolbar go through their gated getters, so dim is written only
                // for card windows and toolbars only for non-card windows.
                mWndStyle = (DimParentWindowButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleDimParentWindow : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleDimParentWindow);
                mWndStyle = (ToolBarButtonState ? mWndStyle | (int)DocWndAdvancedStyle.kWndStyleShowToolbars : mWndStyle & ~(int)DocWndAdvancedStyle.kWndStyleShowToolbars);

                // The window-type bits in mWndStyle come from OnWindowTypeChanged and are written
                // together with the option bits here.
                modelWrapper.SetWndStyle(mWndStyle);

                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Positions 0 to 5 are passed to the model as ints to pick which calc string is read, set,
        /// validated or specified.
        /// </summary>
        public enum CalcStorageIndex
        {
            kCalcPosWndName,
            kCalcPosWndHeight,
            kCalcPosWndWidth,
            kCalcPosWndTop,
            kCalcPosWndLeft,
            kCalcPosLayoutByCalc
        };

        /// <summary>
        /// Lets the model edit the box's current text; the box changes only when the model returns
        /// true.
        /// </summary>
        private void GenericSpecifyCalcText(TextBox tb, int calcPos)
        {
            string calcText = tb.Text;

            if (modelWrapper.SpecifyCalcString(calcPos, ref calcText))
            {
                // The model's result is trimmed before it goes back into the box.
                string trimmedText = calcText.Trim();
                tb.Text = trimmedText;
                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }

        void Cancel_Click(Object sender, RoutedEventArgs e)
        {
            // do NOT set style flags in the cancel case
            Close();
        }

        /// <summary>
        /// Asks the model to check the text; on failure the selection range it returns is applied
        /// to the box and focus moves there so the user sees the problem.
        /// </summary>
        private bool ValidateTextBox(int calcPos, TextBox tb)
        {
            bool result = false;
            int selectionStart = 0;
            int selectionLength = 0;
            string calcText = tb.Text;

            result = modelWrapper.ValidateCalcString(calcPos, ref calcText, ref selectionStart, ref selectionLength);
            if (!result)
            {
                tb.SelectionStart = selectionStart;
                tb.SelectionLength = selectionLength - selectionStart;
                Keyboard.Focus(tb);
            }

            return result;
        }

        /// <summary>
        /// Clears all four window-type bits before setting the chosen one, so exactly one type bit
        /// is set if styleMask is a single type bit.
        /// </summary>
        private void radioButtonClicked(int styleMask)
        {
            // Reads and writes the model's mask rather than mWndStyle.
            int WndStyle = modelWrapper.GetWndStyle();

            // mask all of the style options that we've got and set the
            // one that was selected
            WndStyle &= ~((int)DocWndAdvancedStyle.kWndStyleDocumentMode |
                          (int)DocWndAdvancedStyle.kWndStyleDialogMode |
                          (int)DocWndAdvancedStyle.kWndStyleCardMode |
                          (int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop);

            WndStyle |= styleMask;

            modelWrapper.SetWndStyle(WndStyle);

            // Type change alters the gated getters and the card-only size hints, so both are
            // refreshed.
            EnableControls();

            UpdateLayoutInfo();

        }

        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // check if previous one had focus so that we can update and keep both placeholder
            // and non-placeholder calcs valid
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != IDCANCEL)
            {
                // Checks and validates the calc text boxes on every mouse-up in the dialog unless
                // focus is on the cancel control or nowhere.
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Tab key-up is the keyboard path that triggers the same validation.
            if (e.Key == Key.Tab && Keyboard.FocusedElement != null)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        /// <summary>
        /// Starts from the box's calc string rather than its raw Text, then lets the model edit it.
        /// </summary>
        private void SpecifyButtonClicked(FMCalcValidationTextBox tbox, int calcIndex)
        {
            string calcText = tbox.GetCalcString();

            // When the model returns false, the text box is left as it was.
            if (modelWrapper.SpecifyCalcString(calcIndex, ref calcText))
            {
                string trimmedText = calcText.Trim();
                // Trimmed text replaces the box content, is selected and focused so the user can
                // keep editing it.
                tbox.Text = trimmedText;
                tbox.SelectAll();
                Keyboard.Focus(tbox);
            }
        }

        private void MenuButtonClick(object sender, RoutedEventArgs e)
        {
            // The clicked button becomes the anchor for the layout menu.
            LayoutMenu.PlacementTarget = sender as Button;
            LayoutMenu.Placement = PlacementMode.Custom;
            LayoutMenu.CustomPopupPlacementCallback +=
                (popupsize, targetSize, offset) => new CustomPopupPlacement[]
                    {
                        new CustomPopupPlacement()
                        {
                            // Places the menu one unit right of the button's left edge and
                            // directly below its bottom edge.
                            Point = new Point(1, targetSize.Height)
                        }
                    };

            LayoutMenu.IsOpen = true;
        }

        private void MenuItemClick(object sender, RoutedEventArgs e)
        {
            // Each menu item carries its numeric selection in Tag; int.Parse throws
            // FormatException if the tag is not a number.
            int selectedValue = int.Parse(((FrameworkElement)sender).Tag.ToString());

            modelWrapper.SetLayoutSelection(selectedValue);
            // The model's selection may change the layout name and size, so the label and hints
            // are refreshed.
            UpdateLayoutInfo();
        }

        public enum LayoutsMenuSelection
        {
            kCurrentLayout = 1,
            kOriginalLayout = 1,
            kLayoutNameFromCalc = 3,
            kLayoutNumberFromCalc = 4,
            kSelectedLayout = 5,
            kLayoutByCalcIndex = 5
        };

        enum CardWindowTranslucentOverlayOptions
        {
            kCardWndTranslucentOverlayAlways,
            kCardWndTranslucentOverlayNo
        };

        /// <summary>
        /// Single-bit flags combined into mWndStyle; document, dialog, card and always-on-top are
        /// the window-type bits, cleared together before one is set.
        /// </summary>
        public enum DocWndAdvancedStyle : uint
        {
            kWndStyleKioskMode = 0x00000001,
            kWndStyleDocumentMode = 0x00000002,
            kWndStyleDialogMode = 0x00000004,
            kWndStyleCardMode = 0x00000010,
            kWndStyleAlwaysOnTop = 0x00000100,
            kWndStyleResizable = 0x00000200,
            kWndStyleMenuBar = 0x00000400,
            kWndStyleButtonClose = 0x00010000,
            kWndStyleButtonMin = 0x00020000,
            kWndStyleButtonMax = 0x00040000,
            kWndStyleDimParentWindow = 0x00100000,
            kWndStyleShowToolbars = 0x00200000,
            kStyleHasBeenSpecified = 0x80000000
        };

        public enum NumericDataIndex
        {
            kAdvStyleOption,
            kCardWindowPosition,
            kCardWindowTranslucentOverlay,
            kCardWindowCloseButton
        };

        /// <summary>
        /// Values 1 to 4 match the combo box values handled in OnWindowTypeChanged and returned by
        /// WindowStyleToMenuTag.
        /// </summary>
        public enum MenuItemTags
        {
            kDocumentType = 1,
            kFloatingDocumentType = 2,
            kDialogType = 3,
            kCardType = 4
        };

        /// <summary>
        /// Each specify button forwards its own text box and calc index to SpecifyButtonClicked.
        /// </summary>
        private void btnSpecifyName_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndName, (int)CalcStorageIndex.kCalcPosWndName);
        }

        private void btnSpecifyHeight_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndHeight, (int)CalcStorageIndex.kCalcPosWndHeight);
        }

        private void btnSpecifyWidth_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndWidth, (int)CalcStorageIndex.kCalcPosWndWidth);
        }

        private void btnSpecifyTop_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndTop, (int)CalcStorageIndex.kCalcPosWndTop);
        }

        private void btnSpecifyLeft_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndLeft, (int)CalcStorageIndex.kCalcPosWndLeft);
        }

        /// <summary>
        /// Updates the description and mWndStyle when the combo box selection changes; the model is
        /// not written until OK.
        /// </summary>
        private void OnWindowTypeChanged(object sender, RoutedEventArgs e)
        {
            string description = string.Empty;
            // The description index is the zero-based SelectedIndex plus one, the same 1 to 4
            // range as MenuItemTags if items follow that order.
            modelWrapper.GetDescriptionString((sender as ComboBox).SelectedIndex + 1, ref description);
            lblDescription.Text = description;

            // Example: 0x00010012 (document, card, close) becomes 0x00010000, and choosing "3"
            // then gives 0x00010004.
            mWndStyle &= ~((int)DocWndAdvancedStyle.kWndStyleDocumentMode |
                          (int)DocWndAdvancedStyle.kWndStyleDialogMode |
                          (int)DocWndAdvancedStyle.kWndStyleCardMode |
                          (int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop);
            switch ((sender as ComboBox).SelectedValue.ToString())
            {
                case "1":
                    mWndStyle |= (int)NewWindowOptionsExDlg.DocWndAdvancedStyle.kWndStyleDocumentMode;
                    break;
                case "2":
                    mWndStyle |= (int)NewWindowOptionsExDlg.DocWndAdvancedStyle.kWndStyleAlwaysOnTop;
                    break;
                case "3":
                    mWndStyle |= (int)NewWindowOptionsExDlg.DocWndAdvancedStyle.kWndStyleDialogMode;
                    break;
                case "4":
                    mWndStyle |= (int)NewWindowOptionsExDlg.DocWndAdvancedStyle.kWndStyleCardMode;
                    break;
                // Any other value leaves all four type bits cleared, which WindowStyleToMenuTag
                // maps to 0.
                default:
                    break;
            }

            // The layout hints run before EnableControls; both read the new card bit.
            UpdateLayoutInfo();
            EnableControls();
        }


    }
}
