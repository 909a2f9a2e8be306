/*
 * Hosts the WPF editor for a calculation formula: an ICalcModel does the parsing, evaluation,
 * insertion and storage, and this class arranges the controls around it. The constructor shows or
 * hides controls by CalcDialogType and loads the formula and the saved panel sizes. The first
 * ContentRendered then fills the table, field and function lists and may validate the text at
 * once. Edits in textBox drive the completion popup, which is placed, flipped and truncated to
 * fit; in the Data Viewer type they also re-evaluate the result. Text goes to the model with "\r"
 * line breaks and comes back with Environment.NewLine. OK or Cancel settles the model, and
 * Window_Closed saves panel sizes and reverts the model when neither ran.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    #region CalcDialog

    public partial class CalcDialog : FMWindow
    {
        #region Fields
        /// <summary>
        /// Entry text in the model's table list that PopulateTableNames turns into a menu Separator
        /// instead of a selectable table.
        /// </summary>
        private const string kMenuSeparator = "-";
        /// <summary>
        /// MinWidth that ToggleRightPanel gives the splitter column (column 1) when the right panel
        /// is shown; hiding it sets the minimum to zero.
        /// </summary>
        private const double kSplitterMinWidth = 2;
        /// <summary>
        /// MinWidth that ToggleRightPanel gives the function panel column (column 2) when shown, so
        /// a restored panel is at least this wide.
        /// </summary>
        private const double kRightPanelMinWidth = 220;
        /// <summary>
        /// Pixels subtracted from the caret X in UpdateCompletionUIMargins when completion items
        /// carry a kind icon, so the item text rather than the icon lines up under the word being
        /// typed.
        /// </summary>
        private const double calcCompletionKindIconOffset = 23;
        /// <summary>
        /// Smaller left shift used instead of the icon offset when completion items have no icon.
        /// </summary>
        private const double kCalcCompletionDescriptionOffset = 7;
        /// <summary>
        /// Wrap width of the tooltip that shows the full description once
        /// TruncateCompletionUIDescription has cut the visible one short.
        /// </summary>
        private const double kMaxCompletionToolTipDescriptionWidth = 200;
        /// <summary>
        /// Subtracted by GetRightPanelItemWidth on top of any scroll bar width, so function rows
        /// end short of the tree edge.
        /// </summary>
        private const double functionTreeScrollBarExtraPadding = 3;
        /// <summary>
        /// Subtracted in ResizeRightPanelItems only, after the width GetRightPanelItemWidth
        /// returns.
        /// </summary>
        private const double functionTreeIndentToIconOffset = 5;
        /// <summary>
        /// textBox_TextChanged reverts any edit that makes the text longer than this, but only
        /// after initialization has finished.
        /// </summary>
        private const int FMTextLimit = (int)MaxCalcText.kMaxCalcTextEditBoxLimit;

        /// <summary>
        /// Single source of formula text, lists, validation and persistence; every insert, evaluate
        /// and commit goes through it.
        /// </summary>
        private ICalcModel mModel;
        /// <summary>
        /// Checked item of the left context menu; its Tag parses to the FieldOrderingType that
        /// RebuildFieldList passes to the model.
        /// </summary>
        private MenuItem mCurrentLeftMenu;
        /// <summary>
        /// Checked item of the right context menu; its Tag parses to the FunctionFilter used by
        /// RebuildFunctionList and saved as the default filter in DoOK.
        /// </summary>
        private MenuItem mCurrentRightMenu;
        /// <summary>
        /// Vertical scroll bar visibility last seen on fieldsTree; HandleLeftPanelResize resizes
        /// items only when the current value differs from this.
        /// </summary>
        private Visibility mLeftPanelScrollBarVisibility;
        /// <summary>
        /// Same cache for functionTree, compared in HandleRightPanelResize.
        /// </summary>
        private Visibility mRightPanelScrollBarVisibility;
        /// <summary>
        /// Same cache for the completion list, compared in HandleCompletionPanelResize and read by
        /// GetCompletionItemWidth.
        /// </summary>
        private Visibility mCompletionScrollBarVisibility;
        /// <summary>
        /// Whether the function panel columns are open; written to widths[1] as 0 or 1 on close and
        /// restored by the constructor.
        /// </summary>
        private bool mRightPanelVisible = true;
        /// <summary>
        /// Whether each edit re-evaluates the Data Viewer result; loaded from and saved to the
        /// registry value "AutoEvaluate", defaulting to true when none exists.
        /// </summary>
        private bool mAutoEvaluate = true;
        /// <summary>
        /// Becomes true at the end of the first ContentRendered setup; until then DoOK returns
        /// early and the text length limit is not enforced.
        /// </summary>
        private bool mFinishedInitializing = false;
        /// <summary>
        /// Cached high-contrast mode; changed only by SystemParameters_StaticPropertyChanged and
        /// passed to each CalcItem when lists are built.
        /// </summary>
        private bool mIsHighContrast;
        /// <summary>
        /// Set when the text extent grows, so the vertical scroll that follows is not taken as the
        /// user scrolling away from the completion popup.
        /// </summary>
        private bool mIgnoreNextScrollChange = false;
        /// <summary>
        /// While true, KillFocus leaves the completion popup open.
        /// </summary>
        private bool mIgnoreDeactivate = false;
        /// <summary>
        /// One-shot flag: set just before the completion popup is shown so the caret move caused by
        /// the same edit does not hide the popup again.
        /// </summary>
        private bool mIgnoreNextSelectionChange = false;
        /// <summary>
        /// One-shot flag set by a press on the completion grid, so the window-level MouseDown that
        /// follows from that press does not hide the popup.
        /// </summary>
        private bool mIgnoreNextMouseDown = false;
        /// <summary>
        /// Set by typed input, or by a single inserted space, so the next TextChanged asks the
        /// model for completions; text set from code leaves it false and raises no popup.
        /// </summary>
        private bool mFilterOnNextTextChange = false;
        /// <summary>
        /// Set by typed input in fieldFind; SearchFields consumes it so a one-character typed
        /// change still filters.
        /// </summary>
        private bool mLeftFilterOnNextTextChange = false;
        /// <summary>
        /// fieldFind length at the last SearchFields run, used to spot deletions and
        /// multi-character inserts such as a paste.
        /// </summary>
        private int mLastLeftFilterlength = 0;
        /// <summary>
        /// Function-search counterpart of mLeftFilterOnNextTextChange, consumed by SearchFunctions.
        /// </summary>
        private bool mRightFilterOnNextTextChange = false;
        /// <summary>
        /// functionFind length at the last SearchFunctions run.
        /// </summary>
        private int mLastRightFilterlength = 0;
        /// <summary>
        /// Every item from the last function query, including the children of collapsed folders,
        /// which are not in functionTree; AddChildren copies from here.
        /// </summary>
        private List<CalcItem> mCalcItems = new List<CalcItem>();
        /// <summary>
        /// Set when OK succeeds or Cancel runs; ContentRendered then skips setup, and Window_Closed
        /// skips RevertChanges.
        /// </summary>
        private bool mOkCancelProcessed = false;
        /// <summary>
        /// While true, textBox_TextChanged returns after its length check, so the text reset in
        /// KillIMESession triggers no completion or evaluation.
        /// </summary>
        private bool mDisableOnChange = false;
        /// <summary>
        /// Chosen by UpdateCompletionUIOrientation: true places the popup above the caret line and
        /// flips it vertically.
        /// </summary>
        private bool mCalcCompletionAboveLine = false;
        /// <summary>
        /// Text as of the last accepted change; restored when an edit goes past FMTextLimit.
        /// </summary>
        private string mCalcText;
        #endregion

        #region Constructor
        public CalcDialog(ICalcModel model)
            : base(5003, true, true, false, null) //kDlgCalcDlg=5003
        {
            // Builds the XAML controls; every named control used below is null before this call.
            InitializeComponent();

            mModel = model;
            // Read before RecolorForHighContrast so the first brushes match the system setting.
            mIsHighContrast = SystemParameters.HighContrast;
            RecolorForHighContrast();

            // Set the title
            Title = mModel.GetDialogTitle();

            // Static event; Window_Closed removes this handler, otherwise the static event would
            // keep a reference to the dialog after it closes.
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            // Hide all fields, then reveal them as per request by caller 
            labelSpecifyContext.Visibility = Visibility.Collapsed;
            // Every optional control starts collapsed and only the branches below reveal what this
            // dialog type needs.
            comboContext.Visibility = Visibility.Collapsed;
            labelContextRuntime.Visibility = Visibility.Collapsed;
            labelSpecifyCalcResult.Visibility = Visibility.Collapsed;
            comboCalcResult.Visibility = Visibility.Collapsed;
            labelRepetitions.Visibility = Visibility.Collapsed;
            editRepetitions.Visibility = Visibility.Collapsed;
            buttonStorageOptions.Visibility = Visibility.Collapsed;
            checkboxDoNotEvaluate.Visibility = Visibility.Collapsed;
            checkboxValidateIfModified.Visibility = Visibility.Collapsed;
            labelCalcResultMustBe.Visibility = Visibility.Collapsed;
            booleanNote.Visibility = Visibility.Collapsed;
            booleanNotePrivileges.Visibility = Visibility.Collapsed;

            // Schema shows result type, repetitions and storage options; layout calculation shows
            // only result type; every other type shows a fixed "result must be" label instead of a
            // chooser.
            CalcDialogType type = mModel.GetDialogType();
            if (type == CalcDialogType.kSchema)
            {
                labelSpecifyCalcResult.Visibility = Visibility.Visible;
                comboCalcResult.Visibility = Visibility.Visible;
                labelRepetitions.Visibility = Visibility.Visible;
                editRepetitions.Visibility = Visibility.Visible;
                buttonStorageOptions.Visibility = Visibility.Visible;
            }
            else if (type == CalcDialogType.kLayoutCalculation)
            {
                labelSpecifyCalcResult.Visibility = Visibility.Visible;
                comboCalcResult.Visibility = Visibility.Visible;
            }
            else
            {
                labelCalcResultMustBe.Visibility = Visibility.Visible;
                DBDataType dataType = mModel.GetDataType();
                // Appends the model's name for the required type to the label's own text,
                // separated by one space.
                labelCalcResultMustBe.Content = labelCalcResultMustBe.Content.ToString() + " " + mModel.GetStringForDataType(dataType);

                // The record privilege type shows the privilege note in place of the boolean note;
                // the other notes are Hidden rather than Collapsed so they keep their space.
                if (type != CalcDialogType.kRecordPrivilege)
                {
                    if (dataType == DBDataType.kDTBoolean)
                    {
                        booleanNote.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        booleanNote.Visibility = Visibility.Hidden;
                    }
                    booleanNotePrivileges.Visibility = Visibility.Hidden;
                }
                else
                {
                    booleanNote.Visibility = Visibility.Hidden;
                    booleanNotePrivileges.Visibility = Visibility.Visible;
                }

                // With an unknown data type there is no type name to show, so the label is hidden
                // after its text was built.
                if (dataType == DBDataType.kDTUnknown)
                {
                    labelCalcResultMustBe.Visibility = Visibility.Hidden;
                }
            }

            // ODBC drops the fields panel and shrinks the left column to the one-pixel splitter
            // that stays in column 0.
            if (type == CalcDialogType.kODBC)
            {
                //remove fields panel as ODBC doesn't use it

                leftSplitter.Focusable = false;
                leftSplitter.IsEnabled = false;
                leftSplitter.Width = 1;     // making the splitter width 1 instead of zero prevents it from restoring itself
                centerGrid.ColumnDefinitions[0].MinWidth = 1;
                centerGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(leftSplitter.Width);
                Grid.SetColumn(leftSplitter, 0);    // make sure resizebar does not remain stuck in layout in old column location
                fieldsGrid.Visibility = Visibility.Collapsed;

                // A left margin of 6 replaces the room the fields panel took.
                Thickness separatorThickness = centerGrid.Margin;
                separatorThickness.Left = 6;
                centerGrid.Margin = separatorThickness;

                Border separatorBorder = new Border();
                separatorBorder.Background = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
                separatorBorder.BorderThickness = separatorThickness;
            }

            // These types show a fixed runtime context label; other types except the Data Viewer
            // get a selectable context combo, and the Data Viewer shows its own context area
            // further below.
            if (type == CalcDialogType.kScripting
                || type == CalcDialogType.kPortalFilter
                || type == CalcDialogType.kODBC
                || type == CalcDialogType.kLayoutCalculation)
            {
                labelContextRuntime.Visibility = Visibility.Visible;
            }
            else if (type != CalcDialogType.kDataViewer)
            {
                labelSpecifyContext.Visibility = Visibility.Visible;
                comboContext.Visibility = Visibility.Visible;
            }

            // Do-not-evaluate appears only for schema and auto-enter; auto-enter borrows the
            // validate checkbox margin because that checkbox stays collapsed for it.
            if (type == CalcDialogType.kSchema || type == CalcDialogType.kAutoEnter)
            {
                checkboxDoNotEvaluate.Visibility = Visibility.Visible;
                if (type == CalcDialogType.kAutoEnter)
                {
                    checkboxDoNotEvaluate.Margin = checkboxValidateIfModified.Margin;
                }
            }
            else
            {
                checkboxDoNotEvaluate.Visibility = Visibility.Collapsed;
                // Only validation dialogs show validate-if-modified, preloaded from the model;
                // DoOK writes it back only while it is visible.
                if (type == CalcDialogType.kValidation)
                {
                    checkboxValidateIfModified.Visibility = Visibility.Visible;
                    checkboxValidateIfModified.IsChecked = mModel.GetValidate();
                }
            }

            // hide some UI until first used
            imgKillFieldFind.Visibility = Visibility.Hidden;
            imgKillFunctionFind.Visibility = Visibility.Hidden;

            // copy the Calc text
            string calcString = mModel.GetCalcFormula();
            // replace \r with \r\n
            calcString = calcString.Replace("\r", Environment.NewLine);
            // The model stores line breaks as "\r"; the reverse replacement before each SetValue
            // call turns Environment.NewLine back into "\r".
            textBox.Text = calcString;

            // Sets the toggle button image for the default visible state; ToggleRightPanel below
            // may change it again.
            UpdateRightPanelButton();

            // identify current ordering menu
            ContextMenu lcm = (ContextMenu)this.Resources["leftContextMenu"];
            // Left menu items follow FieldOrderingType starting at value 1, so ordering 1 maps to
            // Items[0], 2 to Items[1]; the right menu starts on item 0 until ContentRendered may
            // switch it.
            mCurrentLeftMenu = lcm.Items[(int)model.GetCurrentFieldOrdering() - 1] as MenuItem;
            mCurrentLeftMenu.IsChecked = true;
            ContextMenu rcm = (ContextMenu)this.Resources["rightContextMenu"];
            mCurrentRightMenu = rcm.Items[0] as MenuItem;

            // Set initial values in autocompletion resources.
            calcCompletionGrid.Visibility = Visibility.Hidden;
            // Long completion descriptions end in an ellipsis instead of widening the popup.
            labelDescription.TextTrimming = TextTrimming.CharacterEllipsis;

            // Restore panel widths.
            int[] widths = mModel.GetPanelWidths();
            // Saved sizes: [0] fields column width, [1] right panel visible as 0 or 1, [2] Data
            // Viewer result row height, [3] function description row height; -1 means nothing
            // saved. ODBC skips [0] because its column stays one pixel wide.
            if (type != CalcDialogType.kODBC)
            {
                if (widths[0] != -1)
                {
                    System.Windows.GridLength gridLength = new System.Windows.GridLength(widths[0], GridUnitType.Pixel);
                    centerGrid.ColumnDefinitions[0].Width = gridLength;
                }
            }
            if (widths[1] != -1)
            {
                // Any nonzero value shows the panel, so a saved 0 opens the dialog with the
                // function panel hidden.
                ToggleRightPanel(Convert.ToBoolean(widths[1]));
            }

            TablePopup.DoKeyboardProcessing();
            comboContext.DoKeyboardProcessing();

            // Help stays disabled and the placeholder shown until functionTree_SelectionChanged
            // finds an item with a description.
            externalHelp.IsEnabled = false;
            labelPlaceholder.Visibility = Visibility.Visible;
            // Restores the height of the description row under the function tree.
            if (widths[3] != -1)
            {
                System.Windows.GridLength gridLength = new System.Windows.GridLength(widths[3], GridUnitType.Pixel);
                functionPanel.RowDefinitions[1].Height = gridLength;
            }

            // Prepare data viewer UI.
            if (type == CalcDialogType.kDataViewer)
            {
                // The Data Viewer reuses the dialog as an expression monitor: OK becomes the
                // monitor button and a live result area appears.
                dataViewerContext.Visibility = Visibility.Visible;
                buttonOK.Content = Strings.GetLocalizedFMString(FMStringIDs.kFMMonitorExpression);
                // An empty expression cannot be monitored; textBox_TextChanged keeps this enabled
                // state in step with the text.
                buttonOK.IsEnabled = textBox.Text.Length > 0;

                Result.Visibility = Visibility.Visible;
                AutoEval.Visibility = Visibility.Visible;
                EvalButton.Visibility = Visibility.Visible;

                labelCalcResultMustBe.Visibility = Visibility.Hidden;
                booleanNote.Visibility = Visibility.Hidden;

                var appReg = FMWindow.appKeyGetter.GetAppRegistryKey();
                // Opens the app key's CalcDialog subkey read-only; a missing key or value leaves
                // mAutoEvaluate at its default of true.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(appReg + "\\CalcDialog", false);
                if (appReg != null && key != null)
                {
                    var value = key.GetValue("AutoEvaluate");
                    if (value != null)
                    {
                        mAutoEvaluate = Convert.ToBoolean(value);
                    }
                }
                AutoEval.IsChecked = mAutoEvaluate;
                // The manual Eval button only matters while auto evaluation is off.
                EvalButton.IsEnabled = !mAutoEvaluate;
                // Passing startup true evaluates the initial text and selects any error even when
                // auto evaluation is on.
                UpdateResult(true); // Also calls DoKeyboardProcessing.
                                    // bottomgrid: account for calcEdit height
                double columnHeights = 4 /* splitter height */ + 32 /* textbox min height */;
                // Fixes the bottom grid at splitter height plus minimum text box height, 4 + 32 =
                // 36 pixels.
                bottomGrid.Height = columnHeights;
                if (widths[2] != -1)
                {
                    System.Windows.GridLength gridLength = new System.Windows.GridLength(widths[2], GridUnitType.Pixel);
                    // Restores the saved height of the editor row that holds the result.
                    calcEditorGrid.RowDefinitions[1].Height = gridLength;
                }
            }
            else
            {
                // Other types remove the evaluation area entirely: the result row of the editor
                // grid and the first child of CalcEdit go, and the text box loses its margin so it
                // fills the editor.
                bottomSplitter.Visibility = Visibility.Collapsed;
                Evaluation.Children.Clear();
                calcEditorGrid.RowDefinitions.RemoveAt(1);
                CalcEdit.Children.RemoveAt(0);
                textBox.Margin = new Thickness(0, 0, 0, 0);
            }

            // Each search TextChanged only calls ResetDelay; SearchFields runs later through this
            // invoker.
            FieldSearchInvoker = new DelayInvoker(this.SearchFields, this);
            // The predicate is true only while the tree holds more than 100 items, e.g. 150 field
            // rows gives true and 80 gives false.
            FieldSearchInvoker.DelayPredicate = () => { return this.fieldsTree.Items.Count > 100; };
            FunctionSearchInvoker = new DelayInvoker(this.SearchFunctions, this);
            // Function search uses the same rule on functionTree's item count.
            FunctionSearchInvoker.DelayPredicate = () => { return this.functionTree.Items.Count > 100; };
        }

        public override FMStringIDs ContextualHelpStrID()
        {
            return FMStringIDs.kCalcDialogHIDStrID;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Search of a MiraLor ItemsControl for a direct subitem with a specific tag.
        /// </summary>
        /// <param name="menu">MiraLor ItemsControl</param>
        /// <param name="tag">tag identifier</param>
        /// <returns>found subitem or null if not found</returns>
        private MenuItem FindMenuItemByTag(ItemsControl menu, string tag)
        {
            // Compares the Tag's string form, so a tag set as "1" or as 1 both match "1";
            // separators and other non-MenuItem entries are skipped, and null comes back when
            // nothing matches.
            foreach (var menuItem in menu.Items)
            {
                MenuItem item = menuItem as MenuItem;
                if (item != null)
                {
                    if (item.Tag != null && item.Tag.ToString() == tag)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Event Handling
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Setup runs only while the dialog has not yet been settled by OK or Cancel.
            if (mOkCancelProcessed == false)
            {
                int tableIndex = mModel.GetSelectedTableIndex();
                // Also rebuilds the field list for the model's selected table.
                PopulateTableNames(tableIndex);
                if (comboContext.Visibility == Visibility.Visible)
                {
                    // The context list is loaded only when the constructor showed its combo for
                    // this dialog type.
                    PopulateEvaluateFromTableList();
                }
                PopulateCalcResultList();

                // Set default function filter before creating calcCompletionResults.
                if (mModel.GetDefaultFunctionFilter() == FunctionFilter.kAllFunctionsByType)
                {
                    // set "by Type" right panel category
                    ContextMenu rcm = (ContextMenu)this.Resources["rightContextMenu"];
                    // Tag "0" is the all-functions entry and "1" the by-type entry; the check
                    // moves before RebuildFunctionList so the first list uses the by-type filter.
                    MenuItem itemAll = FindMenuItemByTag(rcm, "0");
                    MenuItem itemType = FindMenuItemByTag(rcm, "1");
                    itemAll.IsChecked = false;
                    itemType.IsChecked = true;
                    mCurrentRightMenu = itemType;
                }

                RebuildFunctionList();

                // save values before call as text *may* be updated
                int startPos = this.textBox.SelectionStart;
                int selLength = this.textBox.SelectionLength;
                // The Calculation text starts correctly normalized already on the model side.
                string fixedReturn = this.textBox.Text.Replace(Environment.NewLine, "\r");

                // call OK/Set with values: curtext, offset, length
                /* Manage here Alt-P message displaying
                 * which need to be the same than OK buttom displaying.
                 */
                IError err = null;
                // Validation on open runs only when the model asks; otherwise err stays null and
                // the selection is left alone.
                if (mModel.ShowErrorDialogOnOpen() == true)
                {
                    // On failure SetValue replaces startPos and selLength with the error range in
                    // the "\r" text.
                    err = mModel.SetValue(fixedReturn, out startPos, out selLength);
                }

                // update Selection
                if (err != null)
                {
                    if (err.OK() == false)
                    {
                        // Maps the error range from the "\r" text back to the text box and selects
                        // it.
                        AdjustSelection(startPos, selLength, fixedReturn);
                    }
                }

                // set focus into Textbox dialog control
                Keyboard.Focus(textBox);

                // From here on DoOK works and textBox_TextChanged enforces FMTextLimit.
                mFinishedInitializing = true;

                // lock/unlock fields sorting button
                if (!mModel.IsLayoutItemSelected())
                {
                    // The sort button stays hidden while a layout item is selected;
                    // TablePopup_SelectionChanged recomputes this on each table change.
                    SortButton.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region Fields Search

        private void KillFieldFind()
        {
            imgKillFieldFind.Visibility = Visibility.Hidden;
            // Clearing the text raises fieldFind_TextChanged, so the field list is rebuilt
            // unfiltered through the delay invoker.
            fieldFind.Text = "";
        }


        private void imgKillFieldFind_MouseUp(object sender, MouseButtonEventArgs e)
        {
            KillFieldFind();
        }

        private void KillFunctionFind()
        {
            imgKillFunctionFind.Visibility = Visibility.Hidden;
            // As with fields, clearing raises functionFind_TextChanged and the function list
            // rebuilds through its invoker.
            functionFind.Text = "";
        }

        private void imgKillFunctionFind_MouseUp(object sender, MouseButtonEventArgs e)
        {
            KillFunctionFind();
        }

        private DelayInvoker FieldSearchInvoker { get; set; }
        private void SearchFields()
        {
            // Does nothing once IsClosing reports true, so a delayed search never queries the
            // model for a closing dialog.
            if (IsClosing())
                return;
            // Typed input always filters. Otherwise it filters only on a shrink or a jump of two
            // or more characters: "ab" to "abc" with no typed-input flag does nothing, while "abc"
            // to "a" or a paste from "" to "sum" rebuilds.
            if (mLeftFilterOnNextTextChange)
            {
                mLeftFilterOnNextTextChange = false;
                OnFieldFindTextChanged();
            }
            else if (mLastLeftFilterlength > fieldFind.Text.Length || fieldFind.Text.Length - mLastLeftFilterlength > 1)
            // Check for any change and make sure it's not a single character increment.
            // Single character input relies on Alt-Gr handling and event mLeftFilterOnNextTextChange.
            {
                OnFieldFindTextChanged();
            }
            // Recorded after every run, so the next comparison is against the length just handled.
            mLastLeftFilterlength = fieldFind.Text.Length;
        }

        private void OnFieldFindTextChanged()
        {
            // The clear button appears only while there is search text to clear.
            if (fieldFind.Text.Length > 0)
            {
                imgKillFieldFind.Visibility = Visibility.Visible;
            }
            else
            {
                imgKillFieldFind.Visibility = Visibility.Hidden;
            }
            RebuildFieldList();
        }

        private void fieldFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            FieldSearchInvoker.ResetDelay();
        }

        private DelayInvoker FunctionSearchInvoker { get; set; }
        private void SearchFunctions()
        {
            if (IsClosing())
                return;
            // Same rule as SearchFields: typed input, a shrink or a multi-character jump rebuilds
            // the function list.
            if (mRightFilterOnNextTextChange)
            {
                mRightFilterOnNextTextChange = false;
                OnFunctionFindTextChanged();
            }
            else if (mLastRightFilterlength > functionFind.Text.Length || functionFind.Text.Length - mLastRightFilterlength > 1)
            // Check for any change and make sure it's not a single character increment.
            // Single character input relies on Alt-Gr handling and event mRightFilterOnNextTextChange.
            {
                OnFunctionFindTextChanged();
            }
            mLastRightFilterlength = functionFind.Text.Length;
        }

        private void OnFunctionFindTextChanged()
        {
            // Clear button shown only while there is function search text.
            if (functionFind.Text.Length > 0)
            {
                imgKillFunctionFind.Visibility = Visibility.Visible;
            }
            else
            {
                imgKillFunctionFind.Visibility = Visibility.Hidden;
            }
            RebuildFunctionList();
        }

        private void functionFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            FunctionSearchInvoker.ResetDelay();
        }

        #endregion

        #region Populate Dialog
        private void PopulateEvaluateFromTableList()
        {
            string[] evaluateFromTableList;
            // The model fills the list of tables a calculation can be evaluated from.
            mModel.GetEvaluateFromTablesList(out evaluateFromTableList);

            comboContext.Items.Clear();
            foreach (var item in evaluateFromTableList)
            {
                comboContext.Items.Add(item);
            }
            // The handler is detached while the model's own selection is applied, so it is not
            // written back and the table list is not rebuilt twice.
            comboContext.SelectionChanged -= comboContext_SelectionChanged;
            comboContext.SelectedIndex = mModel.GetSelectedEvaluateFromTable();
            // With no selection the combo shows the localized unknown label as plain text.
            if (comboContext.SelectedIndex == -1)
            {
                comboContext.Text = Strings.GetLocalizedFMString(FMStringIDs.kUnknownLabelStrID);
            }
            comboContext.SelectionChanged += comboContext_SelectionChanged;
            // Empty list disables the combo; a single entry stays enabled only while nothing is
            // selected so it can still be picked; two or more always enable it.
            if (comboContext.Items.Count < 1)
            {
                comboContext.IsEnabled = false;
            }
            else if (comboContext.Items.Count == 1)
            {
                comboContext.IsEnabled = comboContext.SelectedIndex == -1;
            }
            else
            {
                comboContext.IsEnabled = true;
            }
        }

        private void PopulateCalcResultList()
        {
            string[] calcResultTypeList;
            mModel.GetCalcResultTypeList(out calcResultTypeList);

            comboCalcResult.Items.Clear();
            foreach (var item in calcResultTypeList)
            {
                comboCalcResult.Items.Add(item);
            }
            // The combo is zero-based and DBDataType one-based, so a type value of 3 selects index
            // 2; DoOK adds the 1 back.
            comboCalcResult.SelectedIndex = (int)(mModel.GetDataType()) - 1;
        }


        private void PopulateTableNames(int selectedIndex = 0)
        {
            TablePopup.Items.Clear();

            string[] tableList;
            bool[] tableEnabled;
            // tableEnabled runs parallel to tableList, so entry i uses tableEnabled[i]; the return
            // value says whether the user may choose at all.
            bool multipleChoice = mModel.GetListOfTables(out tableList, out tableEnabled);

            for (int i = 0; i < tableList.Length; i++)
            {
                if (tableList[i] == kMenuSeparator)
                {
                    TablePopup.Items.Add(new System.Windows.Controls.Separator());
                }
                else
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = tableList[i];
                    item.IsEnabled = tableEnabled[i];
                    TablePopup.Items.Add(item);
                }
            }
            // With a layout item selected and no table given, the first table is chosen.
            if (mModel.IsLayoutItemSelected() && selectedIndex == -1)
                selectedIndex = 0;
            // Detached while setting the index so this programmatic change does not reach
            // TablePopup_SelectionChanged and call back into the model.
            TablePopup.SelectionChanged -= TablePopup_SelectionChanged;
            TablePopup.SelectedIndex = selectedIndex;
            if (TablePopup.SelectedIndex == -1)
            {
                // No valid index shows the localized unknown label in the combo text.
                TablePopup.Text = Strings.GetLocalizedFMString(FMStringIDs.kUnknownLabelStrID);
            }
            // Callers pass the model's own selected index, so only index 0, which may be the
            // default chosen above, is written back.
            if (TablePopup.SelectedIndex == 0)
            {
                mModel.UpdateSelectedTable(TablePopup.SelectedIndex);
            }
            // Fields always follow the newly selected table.
            RebuildFieldList();

            // Disabled when the model reports a single possible choice.
            TablePopup.IsEnabled = multipleChoice;

            TablePopup.SelectionChanged += TablePopup_SelectionChanged;
        }
        #endregion

        #region Left Panel
        private void RebuildFieldList()
        {
            // The menu Tag holds the FieldOrderingType as an integer string.
            FieldOrderingType leftFilter = (FieldOrderingType)int.Parse(mCurrentLeftMenu.Tag.ToString());

            // save current selection
            FieldItem currentSelection = fieldsTree.SelectedItem as FieldItem;
            // populate tree
            ISearchResult[] results = mModel.GetListOfFields(fieldFind.Text, leftFilter);
            fieldsTree.Items.Clear();
            foreach (var result in results)
            {
                FieldItem item = new FieldItem(result);
                // Items start at the tree's full width; HandleLeftPanelResize then narrows them
                // when the scroll bar state has changed.
                item.SetItemWidth(fieldsTree.ActualWidth);
                fieldsTree.Items.Add(item);
                // The first rebuilt item whose name matches the old selection is reselected and
                // scrolled into view, so the list does not jump after a filter or sort.
                if (currentSelection != null && currentSelection.Name == item.Name)
                {
                    // restore selection
                    fieldsTree.SelectedItem = item;
                    fieldsTree.ScrollIntoView(item);
                }
            }

            HandleLeftPanelResize();
        }

        private void LeftMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as MenuItem;
            // Menu items are compared by header text. Choosing the current item again re-checks it
            // after the menu's own toggle; choosing another clears the old check and rebuilds with
            // the new ordering.
            if (mnu.Header.ToString() != mCurrentLeftMenu.Header.ToString())
            {
                mCurrentLeftMenu.IsChecked = false;
                mCurrentLeftMenu = mnu;
                RebuildFieldList();
            }
            else
            {
                mCurrentLeftMenu.IsChecked = true;
            }
            e.Handled = true;
        }
        #endregion

        #region Right Panel
        private void RebuildFunctionList()
        {
            // The menu Tag holds the FunctionFilter as an integer string.
            FunctionFilter rightFilter = (FunctionFilter)int.Parse(mCurrentRightMenu.Tag.ToString());

            ISearchResult[] results = mModel.GetFunctionsList(functionFind.Text, rightFilter);

            double itemWidth = GetRightPanelItemWidth();

            functionTree.Items.Clear();
            mCalcItems.Clear();

            // Search text or any filter other than by-type and external gives a flat list with
            // every item shown; otherwise only folders are added and their functions wait in
            // mCalcItems for expansion.
            bool isFilter = false;
            if (functionFind.Text.Length > 0
                || (rightFilter != FunctionFilter.kAllFunctionsByType && rightFilter != FunctionFilter.kExternal))
            {
                isFilter = true;
            }
            // Tracks the most recent folder, so results must list each folder before its functions
            // for items to get the right parent.
            string parent = "";
            foreach (var result in results)
            {
                if (result.GetIconType() == CalcCompletionType.kFolder)
                {
                    parent = result.GetName();
                }

                CalcItem item = new CalcItem(result, parent, isFilter, true, mIsHighContrast);

                // Every filter except by-name indents non-folder items one level; RemoveChildren
                // and Left-key navigation rely on this indent.
                if (rightFilter != FunctionFilter.kAllFunctionsByName && item.Type != CalcCompletionType.kFolder)
                {
                    item.Indent = 1;
                }

                item.SetItemWidth(itemWidth);

                if (item.Type == CalcCompletionType.kFolder || isFilter)
                {
                    // In folder mode only folders enter the tree, so every folder starts
                    // collapsed.
                    functionTree.Items.Add(item);
                }

                // All items are kept, including those not shown, as the source for AddChildren.
                mCalcItems.Add(item);
            }
            HandleRightPanelResize();
        }

        private void RightMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var mnu = sender as MenuItem;
            if (mnu.Header.ToString() != mCurrentRightMenu.Header.ToString())
            {
                mCurrentRightMenu.IsChecked = false;
                mCurrentRightMenu = mnu;
                RebuildFunctionList();
                // After a filter change the list scrolls back to its first row.
                if (functionTree.Items.Count > 0)
                    functionTree.ScrollIntoView(functionTree.Items[0]);
            }
            else
            {
                mCurrentRightMenu.IsChecked = true;
            }
            e.Handled = true;
        }
        #endregion

        #region Splitter
        private void ToggleRightPanel(bool visible)
        {
            // Hiding zeros both width and minimum of the splitter and panel columns; showing
            // raises only the minimums, so each column grows to at least 2 and 220 pixels.
            if (visible == false)
            {
                // hide the panel
                System.Windows.GridLength width = new System.Windows.GridLength(0, GridUnitType.Pixel);
                mainGrid.ColumnDefinitions[1].MinWidth = 0;
                mainGrid.ColumnDefinitions[1].Width = width;
                mainGrid.ColumnDefinitions[2].MinWidth = 0;
                mainGrid.ColumnDefinitions[2].Width = width;
            }
            else
            {
                mainGrid.ColumnDefinitions[1].MinWidth = kSplitterMinWidth;
                mainGrid.ColumnDefinitions[2].MinWidth = kRightPanelMinWidth;
            }
            mRightPanelVisible = visible;
            UpdateRightPanelButton();

            // The layout moves, so the completion popup would be out of place.
            KillFocus();
        }

        private void toggleRightPanel_Click(object sender, RoutedEventArgs e)
        {
            ToggleRightPanel(!mRightPanelVisible);
        }

        private void InsertSelectedFunction(CalcItem ci)
        {
            // Activating a folder expands or collapses it instead of inserting anything.
            if (ci.Type == CalcCompletionType.kFolder)
            {
                CategoryToggleCollapseExpand(ci);
            }
            else
            {
                // Round trip through the model: the current text and selection go in, the model
                // inserts the function, then text and selection come back.
                SetCalcState();
                mModel.InsertFunction(ci.CalcCompletionResult);
                GetCalcState();

                // set focus on the text box
                Keyboard.Focus(textBox);
            }
        }

        #region Event Handling
        private void functionTreeItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = functionTree.SelectedItem as CalcItem;
            if (item == null)
                return;

            e.Handled = true;
            InsertSelectedFunction(item);
        }
        #endregion
        #endregion

        #region "Edit" Panel
        #region Mapped Properties

        void SetCalcState()
        {
            // Gives the model the text exactly as shown, with Environment.NewLine breaks, plus the
            // selection it should act on.
            mModel.SetCalcState(textBox.Text, textBox.SelectionStart, textBox.SelectionLength);
        }

        void GetCalcState()
        {
            string calcString = textBox.Text;
            int start = textBox.SelectionStart;
            int selLength = textBox.SelectionLength;
            mModel.GetCalcState(out calcString, out start, out selLength);  // changes calcString to have newlines as "\n".
            // Setting Text raises textBox_TextChanged; no completion popup follows because no
            // typed input set the filter flag, but the length check and auto evaluation still run.
            textBox.Text = calcString;
            textBox.SelectionStart = start;
            textBox.SelectionLength = selLength;
        }

        private void InsertSelectedField(FieldItem fi)
        {
            // Same round trip as function insertion: push state, let the model insert the field,
            // pull state back.
            SetCalcState();
            mModel.InsertField(fi.FieldResult);
            GetCalcState();

            // set focus on the text box
            Keyboard.Focus(textBox);
        }

        #region Event Handling
        private void fieldsTreeItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = fieldsTree.SelectedItem as FieldItem;
            // A double-click with no selected field does nothing and leaves the event unhandled.
            if (item == null)
                return;

            e.Handled = true;
            InsertSelectedField(item);
        }
        #endregion
        #endregion
        #endregion

        #region Buttons

        private void DoOK()
        {
            // Ignores OK until ContentRendered has filled the lists and validated.
            if (!mFinishedInitializing)
                return;
            int startPos, selLength;
            // save text in changed property
            string fixedReturn = textBox.Text.Replace(Environment.NewLine, "\r");
            // SetValue validates the formula; on failure it reports the error range instead of
            // closing.
            if (mModel.SetValue(fixedReturn, out startPos, out selLength).OK())
            {
                // diagnostic
                mOkCancelProcessed = true;

                // Only options shown for this dialog type are written back, so hidden controls
                // never overwrite model values.
                if (checkboxDoNotEvaluate.Visibility == Visibility.Visible)
                {
                    mModel.SetDoNotEvaluate(checkboxDoNotEvaluate.IsChecked.Value);
                }
                int repetitions;
                // A box without a valid number leaves the repetitions unchanged; typed input is
                // limited to digits by editRepetitions_PreviewTextInput.
                if (editRepetitions.Visibility == Visibility.Visible && int.TryParse(editRepetitions.Text, out repetitions))
                {
                    mModel.SetRepetition(repetitions);
                }
                if (comboCalcResult.Visibility == Visibility.Visible)
                {
                    mModel.SetDataType((DBDataType)(comboCalcResult.SelectedIndex + 1)); // Type selected ZERO-based; PEAR type enum ONE-based.
                }
                if (checkboxValidateIfModified.Visibility == Visibility.Visible)
                {
                    mModel.SetValidate(checkboxValidateIfModified.IsChecked.Value);
                }

                // Stores the right panel filter as the default that ContentRendered restores next
                // time.
                mModel.SetDefaultFunctionFilter((FunctionFilter)int.Parse(mCurrentRightMenu.Tag.ToString()));

                // Commits everything set above in a single step after validation succeeded.
                mModel.SaveChanges();

                // close dialog with OK indication
                DialogResult = true;
                /* Store preference for Auto-evaluation
                 */
                if (mModel.GetDialogType() == CalcDialogType.kDataViewer)
                {
                    var appReg = FMWindow.appKeyGetter.GetAppRegistryKey();
                    // Reopens the same subkey the constructor read, this time writable, to keep
                    // the auto evaluate choice.
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(appReg + "\\CalcDialog", true);
                    if (appReg != null && key != null)
                    {
                        key.SetValue("AutoEvaluate", mAutoEvaluate);
                    }
                }

                // Window_Closed still runs and saves panel sizes, but skips RevertChanges because
                // mOkCancelProcessed is now true.
                Close();

            }
            else
            {
                // Selects the error so the user can correct it with the dialog still open.
                AdjustSelection(startPos, selLength, fixedReturn);
                // set focus into Textbox dialog control
                Keyboard.Focus(textBox);
            }
        }

        private void AdjustSelection(int errorStart, int errorLength, string normalizedText)
        {
            // Different lengths mean the box holds "\r\n" where the model text has "\r". Example:
            // box "a\r\nb" (4) and model "a\rb" (3) with an error at 2: the prefix "a\r" grows to
            // "a\r\n", so the start becomes 2 + 3 - 2 = 3, the "b" in the box.
            if (textBox.Text.Length != normalizedText.Length)
            { // Shorten as needed to reduce impact by special characters.
                normalizedText = normalizedText.Substring(0, errorStart);
                string envnData = normalizedText.Replace("\r", Environment.NewLine);
                textBox.SelectionStart = errorStart + envnData.Length - normalizedText.Length;
            }
            else
            { // Match up to the position of the error
                // Equal lengths mean no line breaks differ, so model positions match box
                // positions.
                textBox.SelectionStart = errorStart;
            }
            textBox.SelectionLength = errorLength;
            // Scrolls to the line holding the end of the selection, so the whole error is brought
            // into view.
            textBox.ScrollToLine(textBox.GetLineIndexFromCharacterIndex(textBox.SelectionStart + textBox.SelectionLength));
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DoOK();
        }

        private void Cancel()
        {
            // release any work done at their end
            mModel.RevertChanges();

            // diagnostic
            mOkCancelProcessed = true;

            // close dialog - since not calling accessors, indicate no change to funcUpdated
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
        #endregion

        #region Text Editing
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only typed or composed text sets the flag; text set from code, as in GetCalcState,
            // does not open the completion popup.
            if (e.Text.Length > 0)
            {
                mFilterOnNextTextChange = true;
            }

        }

        private void UpdateResult(bool startup = false)
        {
            string retStr;
            // Manual mode means the Auto Evaluate box is unchecked.
            bool isManualEvaluation = this.AutoEval.IsChecked.Value == false; // Manual evaluation mode.
            // Apply state to non-display formatted text; also force a new private ExpressionContext.
            bool forceReevaluation = !startup & isManualEvaluation; // Set when manual evaluation and manual intervention, including Alt-P.

            // selection.start
            int startPosIn = textBox.CaretIndex;
            // The UI uses kLF, which has restrictions on the number of breaks; but the Calc must be packaged with kCR.
            // The normalization below will add approx. 50% to the error line chars if there are line break matches.
            // The editor does not support this extra line break spew.
            string envnString = textBox.Text.Replace("\n", "");
            // need errors returned: errLen, errPos, errMsg
            int errLen;
            // Model errors are positions in envnString, the text with "\n" removed, which
            // AdjustSelection maps back to the box.
            IError err = mModel.Evaluate(envnString, out retStr, out startPosIn, out errLen, forceReevaluation);

            // Shift innocuous linebreaks in result string from kCR (display text) to platform (kLF for Win).
            retStr = retStr.Replace("\r", Environment.NewLine);
            // Call to Model already handles special space characters - end in kNBSP and kNNBSP.
            Result.Text = retStr;

            // Don't hunt and scroll for errors paying no attention.
            if (err.OK() == false && (isManualEvaluation || startup))
            {
                AdjustSelection(startPosIn, errLen, envnString);
            }
        }

        /*
         * Prevent textBox overflow.
         * Revert textBox to its last known safe text, and warn.
         */
        private void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Restores the last accepted text and puts the caret at the offset where the rejected
            // edit began, then scrolls to it; nothing else runs for that edit.
            if (textBox.Text.Length > FMTextLimit && mFinishedInitializing)
            {
                mModel.HandleTextLengthError();
                textBox.Text = mCalcText;
                textBox.CaretIndex = e.Changes.FirstOrDefault().Offset;
                textBox.ScrollToLine(textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex));
                return; // Don't call for any other calculations.
            }

            // KillIMESession sets this while it rewrites the text, so none of the processing below
            // runs for its two assignments.
            if (mDisableOnChange)
                return;

            // Adding a space in the calc formula may not prompt the list. Change Event is not enough to handle list update.
            if (e.Changes.Count == 1
        && e.Changes.FirstOrDefault().AddedLength == 1
        && e.Changes.FirstOrDefault().RemovedLength == 0
        && textBox.Text[e.Changes.FirstOrDefault().Offset] == ' ')
            {
                mFilterOnNextTextChange = true;
            }

            // The flag is consumed here, so only the edit that set it can show or hide the popup.
            if (mFilterOnNextTextChange)
            {
                mFilterOnNextTextChange = false;

                // Keeps the caret line visible before the popup is positioned relative to it.
                textBox.ScrollToLine(textBox.GetLineIndexFromCharacterIndex(textBox.CaretIndex));
                // ignore the next selection change event
                mIgnoreNextSelectionChange = true;

                // Completions are looked up only for an insertion with no selection; deletions and
                // selection replacements hide the popup.
                if (textBox.SelectionLength == 0 && e.Changes.Count > 0 && e.Changes.FirstOrDefault().AddedLength >= 1)
                {
                    int defaultCompletionIndex = -1;
                    string replacementCandidate;
                    bool hasIcon;
                    // The model returns the candidates, the index to preselect, the partial word
                    // being completed and whether items carry kind icons.
                    ISearchResult[] calcResults = mModel.GetCompletionResults(textBox.Text, textBox.SelectionStart, out defaultCompletionIndex, out replacementCandidate, out hasIcon);
                    if (calcResults.Length > 0)
                    {
                        // show autocompletion options
                        ShowCompletionUI(calcResults, defaultCompletionIndex, replacementCandidate, hasIcon);
                    }
                    else
                    {
                        HideCompletionUI();
                    }
                }
                else
                {
                    HideCompletionUI();
                }
            }

            // Assumes calcResult updated by MiraLor model.
            if (Result.Visibility == Visibility.Visible)
            {
                if (mAutoEvaluate)
                {
                    UpdateResult();
                }
                // Keeps the monitor button disabled while the expression is empty.
                buttonOK.IsEnabled = textBox.Text.Length > 0;
            }
            // Accepted text becomes the fallback for the next overlong edit.
            mCalcText = textBox.Text;
        }

        private void textBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Caret moves and selection changes by the user hide the popup; the one flagged change
            // from showing it does not.
            if (!mIgnoreNextSelectionChange)
            {
                // hide autocompletion options
                HideCompletionUI();
            }
            mIgnoreNextSelectionChange = false;
        }

        private void textBox_LostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;   // Drop the focus change to force the Result silo select range to stay.
        }

        private void textBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Growing extent means lines were added, so the scroll it causes is ignored once.
            if (e.ExtentHeightChange > 0)
            {
                // lines were added, ignore the next scroll change event
                mIgnoreNextScrollChange = true;
            }
            else
            {
                if (e.VerticalChange != 0)
                {
                    if (mIgnoreNextScrollChange)
                    {
                        // scroll was caused by adding lines, ignored
                        mIgnoreNextScrollChange = false;
                    }
                    else
                    {
                        // Any other vertical scroll moves the text away from the popup anchor, so
                        // the popup is hidden.
                        KillFocus();
                    }
                }
            }
        }
        #endregion

        #region Calc Completion Support
        /// <summary>
        /// Trial-renders each match's description below the caret. If any would pass the bottom of
        /// the client area, the popup goes above only when there is more room above. Example:
        /// height 400, caret bottom at 300, grid 150: 450 &gt; 400 and 300 &gt; 100, so it goes
        /// above.
        /// </summary>
        private void UpdateCompletionUIOrientation(Point candidateBottomLeft)
        {
            // Set candidate dependencies.
            double calcEditorHeight = clientArea.ActualHeight;

            // Set up for prediction.
            calcCompletionDescription.Height = Double.NaN;

            // Edit in optimal display for maximum description text (width insentitive).
            mCalcCompletionAboveLine = false;
            foreach (var listBoxMatch in listBoxMatches.Items)
            {
                CalcItem matchResult = listBoxMatch as CalcItem;
                if ((matchResult != null) && (matchResult.description != null))
                {
                    // Calc completion description with maximum size is below the cursor.
                    labelDescription.Text = matchResult.description.Replace("_", "__");
                    // Forces a layout pass so ActualHeight reflects the description just set.
                    calcCompletionGrid.UpdateLayout();
                    if (calcCompletionGrid.ActualHeight + candidateBottomLeft.Y > calcEditorHeight)
                    {
                        mCalcCompletionAboveLine = true;
                        // One overflowing description is enough to decide, so the loop stops.
                        break;
                    }
                }
            }
            // Fits above the line leaving purposely a bit of buffer room.
            if (mCalcCompletionAboveLine)
            {
                // Flipping is kept only when the space above the caret exceeds the space below;
                // with caret at 150 in a 400 high area, 150 > 250 fails and the popup stays below.
                mCalcCompletionAboveLine = (candidateBottomLeft.Y > (calcEditorHeight - candidateBottomLeft.Y));
            }
        }

        // Update as appropriate on selection for short strings.
        private void UpdateCompletionDescriptionText()
        {
            CalcItem matchResult = null;
            // The selected entry may be a ListBoxItem carrying the CalcItem in its Tag, or the
            // CalcItem itself.
            ListBoxItem listItem = listBoxMatches.SelectedItem as ListBoxItem;
            if (listItem != null)
            {
                matchResult = listItem.Tag as CalcItem;
            }
            else
            { // Overlay simplifies the need for which list below.
                matchResult = listBoxMatches.SelectedItem as CalcItem;
            }
            if ((matchResult != null) && (matchResult.description != null))
            {
                labelDescription.Text = matchResult.description.Replace("_", "__");
            }
        }

        private void InvertCompletionUI(bool reset = false)
        {
            // Flip along Y axis.
            double xCoordInversion = 1; // No change.
            // A Y scale of -1 flips the grid; each child is flipped again, so their text stays
            // upright while their vertical order inside the grid reverses.
            double yCoordInversion = -1; // Invert based on reset flag.
            if (reset == true)
            {
                // Reset applies a scale of 1, undoing any earlier flip.
                yCoordInversion = 1;
            }
            var reverseTransform = new ScaleTransform(xCoordInversion, yCoordInversion);
            calcCompletionGrid.LayoutTransform = reverseTransform;
            calcCompletionDescription.LayoutTransform = reverseTransform;
            listBoxMatches.LayoutTransform = reverseTransform;
        }

        private void UpdateCompletionUIMargins(Point candidateTopLeft, Point candidateBottomLeft, bool hasIcon)
        {
            // Natural height again before measuring, so an earlier truncation does not skew the
            // new placement.
            calcCompletionDescription.Height = Double.NaN;
            calcCompletionGrid.UpdateLayout();
            // Set candidate values.
            Thickness margin = calcCompletionGrid.Margin;
            double calcCompletionHeight = calcCompletionGrid.ActualHeight;

            // Calc editor is alway greater than or equal to completion hieght by construction.
            // No Editor Height accounted for below scroll changes.
            if (mCalcCompletionAboveLine == true)
            {
                // Above the line the grid hangs from the bottom: client height 400 with caret top
                // at 280 gives a bottom margin of 120.
                margin.Bottom = clientArea.ActualHeight - candidateTopLeft.Y; // Do not re-calculate scrolling differences.
                calcCompletionGrid.VerticalAlignment = VerticalAlignment.Bottom;
                margin.Top = 0;
                InvertCompletionUI();
            }
            else
            {
                // Below the line the grid starts at the caret's bottom edge.
                margin.Top = candidateBottomLeft.Y;
                margin.Bottom = 0;
                calcCompletionGrid.VerticalAlignment = VerticalAlignment.Top;
                InvertCompletionUI(true);
            }

            // Left margin relative to client area or parent.
            if (hasIcon)
            {
                // Shifts left so the icon column sits before the word and the item text lines up
                // with it.
                candidateBottomLeft.X -= calcCompletionKindIconOffset;
            }
            else
            {
                candidateBottomLeft.X -= kCalcCompletionDescriptionOffset;
            }

            // Account edge - aesthetics and min value 2.0
            if (candidateBottomLeft.X < 2.0)
            {
                // Keeps at least 2 pixels from the left edge.
                candidateBottomLeft.X = 2.0;
            }

            // Check parent size - final size adjustment.
            double calcEditorWidth = clientArea.ActualWidth;
            double calcCompletionWidth = calcCompletionGrid.ActualWidth;
            // A popup that would reach the right edge is pulled back to end 2 pixels short: width
            // 500, grid 200 at X 350 gives 550 >= 500, so the left margin is 298.
            if ((candidateBottomLeft.X + calcCompletionWidth) >= calcEditorWidth)
            {
                margin.Left = (calcEditorWidth - calcCompletionWidth) - 2.0;
            }
            else
            {
                margin.Left = candidateBottomLeft.X;
            }

            // Now Hide some description overflow.
            TruncateCompletionUIDescription(ref margin);

            calcCompletionGrid.Margin = margin;
        }

        private void TruncateCompletionUIDescription(ref Thickness completionUIMargin)
        {
            // Starts with an empty hidden tooltip, so only a description truncated in this pass
            // gets one.
            calcCompletionDescription.ToolTip = new ToolTip { Content = null, Visibility = Visibility.Hidden };
            calcCompletionDescription.Height = Double.NaN;
            calcCompletionGrid.UpdateLayout();
            // Set candidate values.
            double calcEditorHeight = clientArea.ActualHeight;
            double calcCompletionHeight = calcCompletionGrid.ActualHeight;

            // Testing condition for vertical height change. Special cases (similar below):
            // 1. Context list is tall; 2. Many lines of calc completion description. 3. Lines are
            // long.
            bool descriptionTruncated = false;
            // Above the line, overflow is the part of margin plus grid height beyond the client
            // height; the description shrinks by exactly that amount.
            if (mCalcCompletionAboveLine == true && ((calcEditorHeight - (completionUIMargin.Bottom + calcCompletionHeight)) < 0))
            {
                calcCompletionDescription.Height = calcCompletionDescription.ActualHeight + (calcEditorHeight - (completionUIMargin.Bottom + calcCompletionHeight));
                descriptionTruncated = true;
            }
            else if ((mCalcCompletionAboveLine == false) && ((completionUIMargin.Top + calcCompletionHeight) > clientArea.ActualHeight))
            {
                calcCompletionDescription.Height = calcCompletionDescription.ActualHeight + (calcEditorHeight - (completionUIMargin.Top + calcCompletionHeight));
                descriptionTruncated = true;
            }
            // Show all the description as a tip if truncated.
            if (descriptionTruncated == true)
            {
                // The full description is shown as a wrapped tooltip, because the visible one was
                // cut.
                TextBlock toolTipText = new TextBlock();
                toolTipText.Text = labelDescription.Text;
                toolTipText.Width = kMaxCompletionToolTipDescriptionWidth;
                toolTipText.TextWrapping = TextWrapping.Wrap;
                calcCompletionDescription.ToolTip = toolTipText;
            }
        }

        // common routine for both showing and updating
        private void PositionCompletionUI(int charIndex, string replacementCandidate, bool hasIcon)
        {
            // Anchors at the start of the partial word: caret 10 with candidate "Su" measures
            // character 8.
            Rect charRect = textBox.GetRectFromCharacterIndex(charIndex - replacementCandidate.Length);
            // Map resulting points to the client coordinates.
            Point candidateBottomLeft = textBox.TranslatePoint(charRect.BottomLeft, this);
            Point candidateTopLeft = textBox.TranslatePoint(charRect.TopLeft, this);
            // The first show of the auto completion UI needs to orient the position for the maximul text case - description is influenced by size (kind, arguments count).
            if (calcCompletionGrid.Visibility != Visibility.Visible)
            {
                // Orientation is chosen only when the popup is not yet shown, so it does not flip
                // between above and below while the user keeps typing.
                UpdateCompletionUIOrientation(candidateBottomLeft);
            }
            // Shorten description text.
            UpdateCompletionDescriptionText();
            // Place the UI using the bounds adjustments below.
            UpdateCompletionUIMargins(candidateTopLeft, candidateBottomLeft, hasIcon);
        }

        // calcCompletionResults can come from generalized calc found in FM APIs
        private void ShowCompletionUI(ISearchResult[] calcResults, int defaultIndex, string replacementCandidate, bool hasIcon)
        {
            // Clears any tooltip left from the previous truncation.
            calcCompletionDescription.ToolTip = new ToolTip { Content = null, Visibility = Visibility.Hidden };
            // Color the description UI for high-contrast setting.
            if (mIsHighContrast)
            {
                calcCompletionDescription.Background = System.Windows.SystemColors.WindowBrush;
            }
            else
            {
                // Light gray outside high contrast, the same color RecolorForHighContrast uses.
                calcCompletionDescription.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            }

            // Computed before the list is rebuilt, so it uses the scroll bar state from the last
            // completion list.
            double itemWidth = GetCompletionItemWidth();

            // repopulate the list box
            listBoxMatches.Items.Clear();
            foreach (var result in calcResults)
            {
                // Completion items get no parent and no filter mode, unlike function tree items.
                CalcItem item = new CalcItem(result, "", false, false, mIsHighContrast);

                item.SetItemWidth(itemWidth);

                listBoxMatches.Items.Add(item);
            }

            // select default index
            if (defaultIndex >= 0)
            {
                listBoxMatches.SelectedIndex = defaultIndex;
            }

            // scroll if necessary
            listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);

            // position the UI - Diffs on startup and recalc - initio for overflow.
            PositionCompletionUI(textBox.SelectionStart, replacementCandidate, hasIcon);
            // Made visible only after positioning, so the first show already has its final place.
            if (!listBoxMatches.IsVisible)
            {
                // show
                calcCompletionGrid.Visibility = Visibility.Visible;

            }

            // Narrows the items if the new list gained or lost a scroll bar.
            HandleCompletionPanelResize();

            // activate; otherwise, you cannot click the list box or resizer
            this.Activate();
        }

        private void HideCompletionUI()
        {
            // hide
            if (calcCompletionGrid.Visibility == Visibility.Visible)
            {
                calcCompletionGrid.Visibility = Visibility.Hidden;
            }
        }

        private bool IsCompletionUIVisible()
        {
            return calcCompletionGrid.Visibility == Visibility.Visible;
        }

        // set mDisableOnChange while actual editing happens in the following methods
        private void KillIMESession()
        {
            // kludgy hiccup in windows editing; invoke another change - forces new selection
            mDisableOnChange = true;
            // Saves selection and text, empties and refills the box, then restores both;
            // mDisableOnChange keeps TextChanged from reacting to either assignment.
            int startPos = textBox.SelectionStart;
            int selLength = textBox.SelectionLength;
            string cachedText = textBox.Text;
            textBox.Text = "";
            textBox.Text = cachedText;
            textBox.SelectionStart = startPos;
            textBox.SelectionLength = selLength;
            mDisableOnChange = false;
        }

        private void CommitValueFromCompletionUI()
        {
            // hide UI
            HideCompletionUI();
            // Reset the IME session.
            KillIMESession();
            // commit the calc with returned selection and replacement string
            string newText = "";
            int replacementLength = 0;
            int replacementStart = 0;
            bool needsFollowupCompletion;
            // The model applies the selected completion and returns the full new text and the
            // selection to show, such as the argument list of an inserted function.
            mModel.CommitCalcCompletion(listBoxMatches.SelectedIndex, out newText, out replacementStart, out replacementLength, out needsFollowupCompletion);
            // Setting Text raises TextChanged, but no flag is set, so the popup stays closed
            // unless the follow-up below reopens it.
            textBox.Text = newText;
            textBox.SelectionStart = replacementStart;
            textBox.SelectionLength = replacementLength;

            // Some completions lead straight into another, so the model is queried again at the
            // new selection and the popup reopens when results exist.
            if (needsFollowupCompletion)
            {
                // simulate a text change and reshow the calc ui
                int defaultCompletionIndex = -1; // Not used here.
                string replacementCandidate; // Get any update.
                bool hasIcon;
                ISearchResult[] calcResults = mModel.GetCompletionResults(textBox.Text, textBox.SelectionStart, out defaultCompletionIndex, out replacementCandidate, out hasIcon);
                if (calcResults.Length > 0)
                {
                    // show autocompletion options
                    ShowCompletionUI(calcResults, defaultCompletionIndex, replacementCandidate, hasIcon);
                }
            }
        }

        // Keyboard navigation of the completion list.
        public void Down()
        {
            // Moves the completion selection down one row and keeps it in view.
            listBoxMatches.SelectedIndex += 1;
            listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);
        }
        public void Up()
        {
            // Stops at the first row rather than moving to -1 and clearing the selection.
            if (listBoxMatches.SelectedIndex > 0)
            {
                listBoxMatches.SelectedIndex -= 1;
                listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);
            }
        }

        public void HandleUpdate()
        {
            // Public refresh: both lists are queried again with the current filters and search
            // text.
            RebuildFieldList();
            RebuildFunctionList();
        }
        #endregion

        #region Intrinsics
        #region Event handling
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reads the non-public IsExtendedKey property by reflection; extended keys include the
            // keypad Enter, which is how the branch below tells keypad Enter from the main Enter
            // key.
            bool isExtended = (bool)typeof(KeyEventArgs).InvokeMember("IsExtendedKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty, null, e, null);
            // Escape closes the innermost open thing first: popup, combo drop-downs, table popup,
            // a focused non-empty search, and only then the dialog. Keys taken by the IME are
            // skipped so ending a composition does not close anything.
            if ((Keyboard.IsKeyDown(Key.Escape)) && (e.Key != Key.ImeProcessed))
            {
                e.Handled = true;
                if (IsCompletionUIVisible())
                {
                    // hide the UI
                    HideCompletionUI();
                }
                else if (comboContext.IsDropDownOpen)
                {
                    comboContext.IsDropDownOpen = false;
                }
                else if (comboCalcResult.IsDropDownOpen)
                {
                    comboCalcResult.IsDropDownOpen = false;
                }
                else if (TablePopup.IsDropDownOpen)
                {
                    TablePopup.IsDropDownOpen = false;
                }
                else if (fieldFind.IsFocused && fieldFind.Text.Length > 0)
                {
                    KillFieldFind();
                }
                else if (functionFind.IsFocused && functionFind.Text.Length > 0)
                {
                    KillFunctionFind();
                }
                else
                {
                    Cancel();
                }
            }
            else if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Tab))
            {
                // Return or Tab commits a selected completion; handling it stops the text box from
                // also inserting a newline or moving focus.
                if (IsCompletionUIVisible())
                {
                    if (listBoxMatches.SelectedItem != null)
                    {
                        e.Handled = true;
                        CommitValueFromCompletionUI();
                    }
                }
                else
                {
                    // we should receive this event regardless of which control has the focus
                    if (isExtended)
                    {
                        // we DID receive that it was the default keypad return, not textfield return
                        e.Handled = true;
                        // Without a popup only keypad Enter runs OK; main Enter reaches the
                        // focused control, e.g. a newline in the formula.
                        DoOK();
                    }
                }
            }
            else if (e.Key == Key.Down)
            {
                // completion ui handled?
                if (IsCompletionUIVisible())
                {
                    // Arrow keys steer the completion list only while it is shown; otherwise they
                    // move the caret as usual.
                    Down(); // keyboard support
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                // completion ui handled?
                if (IsCompletionUIVisible())
                {
                    Up(); // keyboard support
                    e.Handled = true;
                }
            }
        }

        private void AddTextAndMoveCaret(string text, int moveCaretBy = -1)
        {
            int position = textBox.SelectionStart;
            textBox.SelectedText = text;
            textBox.SelectionLength = 0;
            if (moveCaretBy != -1)
            {
                textBox.SelectionStart = position + moveCaretBy;
            }
            else
            {
                textBox.SelectionStart = position + text.Length;
            }
        }

        private void InsertOperator(CalcOperators op)
        {
            // Same model round trip as field and function insertion; the model decides what text
            // each operator adds.
            SetCalcState();
            mModel.InsertOperator(op);
            GetCalcState();
            Keyboard.Focus(textBox);
        }

        private void TablePopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 occurs while items are cleared and repopulated, which is ignored.
            if (TablePopup.SelectedIndex == -1)
            {
                return;
            }

            // check if its the last "define" item
            mModel.UpdateSelectedTable(TablePopup.SelectedIndex);
            // Choosing the last entry when the model has a define item reloads table and context
            // lists from whatever the model then reports as selected.
            if (mModel.HasDefineItem() == true && TablePopup.SelectedIndex == TablePopup.Items.Count - 1)
            {
                PopulateTableNames(mModel.GetSelectedTableIndex());
                PopulateEvaluateFromTableList();
                if (mModel.GetSelectedTableIndex() == -1)
                {
                    // Deferred until the dispatcher runs, after this selection change finishes, so
                    // the unknown label shows once nothing is selected.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TablePopup.Text = Strings.GetLocalizedFMString(FMStringIDs.kUnknownLabelStrID);
                    }));
                }
            }
            else
            {
                // Any ordinary table choice only refreshes the fields.
                RebuildFieldList();
            }

            // Shown by default and hidden again while a layout item is selected.
            SortButton.Visibility = Visibility.Visible;
            if (mModel.IsLayoutItemSelected())
            {
                SortButton.Visibility = Visibility.Hidden;
            }
        }
        #endregion
        #endregion
        #region List Box UIX Management

        private void OnListBoxActivity()
        {
            // Only acts while the popup is open; its margin stays and only the description height
            // is recomputed.
            if (calcCompletionGrid.Visibility == Visibility.Visible)
            {
                calcCompletionDescription.ToolTip = new ToolTip { Content = null, Visibility = Visibility.Hidden };
                double calcCompletionHeight = calcCompletionGrid.ActualHeight;
                // Hide for splitter slaving.
                calcCompletionDescription.Visibility = Visibility.Hidden;

                // Shorten description text.
                UpdateCompletionDescriptionText();

                Thickness margin = calcCompletionGrid.Margin;
                // Now hide different description overflow.
                TruncateCompletionUIDescription(ref margin);

                calcCompletionGrid.Margin = margin;

                // Resume.
                calcCompletionDescription.Visibility = Visibility.Visible;

                // Give focus back so console can stay open.
                textBox.Focus();
            }
        }

        #region Event Handling

        private void listBoxMatches_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Description text underflow the size with the keyboard. Fix: Hide then re-display.
            OnListBoxActivity();
        }

        private void listBoxMatches_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Force Description size consistency.
            OnListBoxActivity();
        }

        private void listBoxMatchesItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CalcItem listboxMatch = null;
            // Accommodate the overlay - annotation, insert key down, trigger conditions last up to Windows 10.
            ListBoxItem listItem = listBoxMatches.SelectedItem as ListBoxItem;
            if (listItem != null)
            {
                listboxMatch = listItem.Tag as CalcItem;
            }
            else
            { // Annotation overlay.
                listboxMatch = listBoxMatches.SelectedItem as CalcItem;
            }
            if (listboxMatch != null)
            {
                CommitValueFromCompletionUI();
            }
        }

        #endregion
        #endregion
        #region Window Management
        #region Event Handling

        /// <summary>
        /// Shared hide point for the completion popup: moves, resizes, state changes, deactivation,
        /// focus moving to other controls, splitter drags and user scrolling all go through here.
        /// </summary>
        private void KillFocus()
        {
            if (!mIgnoreDeactivate)
            {
                // hide the completion UI
                HideCompletionUI();
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            KillFocus();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            KillFocus();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            KillFocus();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            KillFocus();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press that began on the completion grid is consumed once here instead of hiding
            // the popup.
            if (!mIgnoreNextMouseDown)
            {
                // hide the completion UI
                KillFocus();
            }
            else
            {
                mIgnoreNextMouseDown = false;
            }
        }
        #endregion
        #endregion

        #region Operators
        #region Event handling

        private void buttonEqual_Click(object sender, RoutedEventArgs e)
        {
            // Each operator button marks the click handled and inserts through the model, which
            // places the operator text and caret.
            e.Handled = true;
            InsertOperator(CalcOperators.kOpEqual);
        }

        private void buttonNotEqual_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpNotEqual);
        }

        private void buttonGreaterThan_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpGreaterThan);
        }

        private void buttonLessThan_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpLessThan);
        }

        private void buttonGreaterOrEqual_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpGreaterOrEqual);
        }

        private void buttonLessOrEqual_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpLessOrEqual);
        }

        private void buttonAmpersand_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpConcatenate);
        }

        private void buttonDoubleQuotes_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpDoubleQuotes);
        }

        private void buttonPilcrow_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpPilcrow);
        }

        private void buttonParentheses_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpParentheses);
        }

        private void buttonPlus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpPlus);
        }

        private void buttonMinus_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpMinus);
        }

        private void buttonDivide_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpDivide);
        }

        private void buttonMultiply_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpMultiply);
        }

        private void buttonNot_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpNot);
        }

        private void buttonAnd_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpAnd);
        }

        private void buttonOr_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpOr);
        }

        private void buttonXor_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpXor);
        }

        private void buttonPower_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            InsertOperator(CalcOperators.kOpPower);
        }
        #endregion
        #endregion

        #region Control Keyboard Management
        private void listBoxMatches_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse presses on the completion list are marked handled in the preview phase, so the
            // ListBox's own press handling does not run.
            e.Handled = true;
        }

        private void calcCompletionDescription_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void calcCompletionGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void calcCompletionGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Arms the one-shot skip in Window_MouseDown for this press.
            mIgnoreNextMouseDown = true;
        }

        private void buttonOK_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Each control taking keyboard focus below hides the completion popup, since typing
            // has moved away from the text box.
            KillFocus();
        }

        private void buttonCancel_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void TablePopup_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void functionFind_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void fieldFind_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void functionTreeItem_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void fieldsTreeItem_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void leftSplitter_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }
        #endregion
        #region Left Panel Resizing

        private double GetLeftPanelItemWidth()
        {
            // The tree width minus a visible scroll bar: 250 with a 17 pixel bar gives 233.
            double itemWidth = fieldsTree.ActualWidth;
            if (mLeftPanelScrollBarVisibility == Visibility.Visible)
            {
                itemWidth -= System.Windows.SystemParameters.VerticalScrollBarWidth;
            }
            return itemWidth;
        }

        private void ResizeLeftPanelItems()
        {
            double itemWidth = GetLeftPanelItemWidth();
            foreach (var item in fieldsTree.Items)
            {
                FieldItem fieldItem = item as FieldItem;
                // Every item gets the same width so rows line up.
                fieldItem.SetItemWidth(itemWidth);
            }
        }

        private double GetRightPanelItemWidth()
        {
            // Tree width minus a visible scroll bar and the extra padding: 300 - 17 - 3 = 280.
            double itemWidth = functionTree.ActualWidth;
            if (mRightPanelScrollBarVisibility == Visibility.Visible)
            {
                itemWidth -= System.Windows.SystemParameters.VerticalScrollBarWidth;
            }
            itemWidth -= functionTreeScrollBarExtraPadding;
            return itemWidth;
        }

        private void ResizeRightPanelItems()
        {
            double itemWidth = GetRightPanelItemWidth();

            foreach (var item in functionTree.Items)
            {
                CalcItem calcItem = item as CalcItem;
                // raw rendering approach
                calcItem.SetItemWidth(itemWidth - functionTreeIndentToIconOffset);
            }
        }

        private double GetCompletionItemWidth()
        {
            // Uses the grid's set Width, not its ActualWidth.
            double itemWidth = calcCompletionGrid.Width;
            if (mCompletionScrollBarVisibility == Visibility.Visible)
            {
                itemWidth -= System.Windows.SystemParameters.VerticalScrollBarWidth;
            }
            return itemWidth;
        }

        private void ResizeCompletionItems()
        {
            double itemWidth = GetCompletionItemWidth();

            foreach (var item in listBoxMatches.Items)
            {
                CalcItem calcItem = item as CalcItem;
                calcItem.SetItemWidth(itemWidth);
            }
        }

        private void leftSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Final resize after the drag ends.
            ResizeLeftPanelItems();
        }

        private void leftSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A drag moves the layout, so the popup is hidden, and the items follow the width
            // live.
            KillFocus();

            ResizeLeftPanelItems();
        }

        private void comboContext_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }
        #endregion

        #region Validation Management
        // we need to validate this, avoid beep that WPF does when you send keys that are not numbers to the editbox
        private void editRepetitions_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any non-digit typed input, so WPF does not beep; DoOK leaves the
            // repetitions unchanged when the box holds no number.
            Regex regex = new Regex("[^0-9]+");
            // The pattern matches any run of non-digits, so "7" is accepted and "a" or "-" is
            // dropped as handled.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void buttonStorageOptions_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }


        private void editRepetitions_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void checkboxDoNotEvaluate_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        private void buttonStorageOptions_Click(object sender, RoutedEventArgs e)
        {
            int startPos; int selLength;
            // Storage options open only for a formula the model accepts; otherwise the error is
            // selected exactly as in DoOK.
            string fixedReturn = textBox.Text.Replace(Environment.NewLine, "\r");
            if (mModel.SetValue(fixedReturn, out startPos, out selLength).OK())
            {
                mModel.LaunchStorageOptions();
            }
            else
            {
                AdjustSelection(startPos, selLength, fixedReturn);
                Keyboard.Focus(textBox);
            }
        }
        #endregion

        #region Window Position Management
        #region Event Handling

        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaches the static handler added in the constructor.
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            // Written in the order the constructor reads: [2] is 0 when there is no result row,
            // because that row was removed for non Data Viewer dialogs.
            int[] widths = new int[4];
            widths[0] = (int)centerGrid.ColumnDefinitions[0].Width.Value;
            widths[1] = Convert.ToInt32(mRightPanelVisible);
            widths[2] = Result.Visibility == Visibility.Visible ? (int)calcEditorGrid.RowDefinitions[1].Height.Value : 0;
            widths[3] = (int)functionPanel.RowDefinitions[1].Height.Value;
            mModel.SetPanelWidths(widths);


            // Closing without OK or Cancel still reverts the model's session changes.
            if (!mOkCancelProcessed)
            {
                mModel.RevertChanges();
            }
        }
        #endregion
        #endregion

        #region Right Panel Management
        private void UpdateRightPanelButton()
        {
            if (mRightPanelVisible)
            {
                // The button's Tag holds the image that matches the panel state.
                this.toggleRightPanel.Tag = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/RightPaneOnWin.png", UriKind.Relative));
            }
            else
            {
                this.toggleRightPanel.Tag = new BitmapImage(new Uri(@"/WindowsUI;component/Scripting/Icons/RightPaneOffWin.png", UriKind.Relative));
            }
        }
        #endregion

        #region Left Panel Management
        private void HandleLeftPanelResize()
        {
            // Updates layout first so the scroll viewer exists and reports current values.
            fieldsTree.UpdateLayout();  // resolves crash where it can't find the Layout as you resize the Window to full-screen
            Visibility scrollbarVisibility = Visibility.Collapsed;
            // No scroll viewer counts as a collapsed scroll bar.
            var scrollViewer = Helper.FindVisualChild<ScrollViewer>(fieldsTree);
            if (scrollViewer != null)
            {
                scrollbarVisibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
            // check if # fields changed from scrollable to not
            if (scrollbarVisibility != mLeftPanelScrollBarVisibility)
            {
                mLeftPanelScrollBarVisibility = scrollbarVisibility;
                ResizeLeftPanelItems();
            }
        }

        private void fieldsTree_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only a height change can make the scroll bar appear or vanish, so width changes are
            // ignored here.
            if (e.HeightChanged == true)
            {
                HandleLeftPanelResize();
            }
        }
        #endregion

        #region Right Panel Management
        private void HandleRightPanelResize()
        {
            functionTree.UpdateLayout();    // resolves crash where it can't find the Layout as you resize the Window to full-screen
            Visibility scrollbarVisibility = Visibility.Collapsed;
            var scrollViewer = Helper.FindVisualChild<ScrollViewer>(functionTree);
            if (scrollViewer != null)
            {
                scrollbarVisibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
            // check if # functions changed from scrollable to not
            if (scrollbarVisibility != mRightPanelScrollBarVisibility)
            {
                // Same check for the function tree, using the right panel width rules.
                mRightPanelScrollBarVisibility = scrollbarVisibility;
                ResizeRightPanelItems();
            }
        }

        private void functionTree_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height changes on the function tree may toggle its scroll bar.
            if (e.HeightChanged == true)
            {
                HandleRightPanelResize();
            }
        }

        private void HandleCompletionPanelResize()
        {
            listBoxMatches.UpdateLayout();    // resolves crash where it can't find the Layout as you resize the Window to full-screen
            Visibility scrollbarVisibility = Visibility.Collapsed;
            var scrollViewer = Helper.FindVisualChild<ScrollViewer>(listBoxMatches);
            if (scrollViewer != null)
            {
                scrollbarVisibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
            // check if # list changed from scrollable to not
            if (scrollbarVisibility != mCompletionScrollBarVisibility)
            {
                // Same check for the completion list, run on every show.
                mCompletionScrollBarVisibility = scrollbarVisibility;
                ResizeCompletionItems();
            }
        }
        #endregion

        #region Loaded Event

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // WindowHelper.InitWindow runs once the window is loaded.
            WindowHelper.InitWindow(this, true, false);

            // Dialog exception as (saved) AutoEnter is no boolean, so check IsVisible rather than Visibility.
            if (checkboxDoNotEvaluate.IsVisible)
            {
                // Loaded here and written back by DoOK only while the control is visible.
                checkboxDoNotEvaluate.IsChecked = mModel.GetDoNotEvaluate();
            }
            if (editRepetitions.IsVisible)
            {
                // Shows the model's repetition count as text; DoOK parses it back.
                editRepetitions.Text = Convert.ToString(mModel.GetRepetition());
            }
        }
        #endregion
        #region Functions Panel

        private void RemoveChildren(CalcItem parent)
        {
            // Removes rows after the folder until one at its indent or less: a folder at 0 with
            // three rows at 1 before the next folder loses those three.
            int parentIndex = functionTree.Items.IndexOf(parent);
            while (functionTree.Items.Count > parentIndex + 1)
            {
                if ((functionTree.Items[parentIndex + 1] as CalcItem).Indent <= parent.Indent)
                {
                    break;
                }
                functionTree.Items.RemoveAt(parentIndex + 1);
            }
        }

        private void AddChildren(CalcItem parent)
        {
            string tag = parent.Tag;
            // Children are the non-folder items whose Tag equals the folder's Tag, inserted right
            // after it in mCalcItems order.
            List<CalcItem> children = mCalcItems.FindAll(x => x.Tag == tag && x.Type != CalcCompletionType.kFolder);
            if (children.Count > 0)
            {
                int parentIndex = functionTree.Items.IndexOf(parent);
                foreach (var child in children)
                {
                    parentIndex += 1;
                    functionTree.Items.Insert(parentIndex, child);
                }
            }
        }

        private void ExpandNode(CalcItem ci)
        {
            // The Expanded check keeps a second expand from inserting children twice.
            if (ci != null && ci.Type == CalcCompletionType.kFolder && ci.Expanded == false)
            {
                ci.Expanded = true;
                AddChildren(ci);
            }
        }

        private void CollapseNode(CalcItem ci)
        {
            // Only an expanded folder is collapsed, so rows are never removed twice.
            if (ci != null && ci.Type == CalcCompletionType.kFolder && ci.Expanded == true)
            {
                ci.Expanded = false;
                RemoveChildren(ci);
            }
        }

        private void CategoryToggleCollapseExpand(CalcItem ci)
        {
            if (ci != null && ci.Type == CalcCompletionType.kFolder)
            {
                // get the list of items that must be changed
                List<CalcItem> listCalcItem = new List<CalcItem>();
                // The pressed folder's current state decides the direction for every affected
                // item: expanded means collapse, collapsed means expand.
                bool pressedState = ci.Expanded;

                // check for ctrl key
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // add all
                    foreach (CalcItem item in functionTree.Items)
                    {
                        listCalcItem.Add(item);
                    }
                }
                else
                {
                    listCalcItem.Add(ci);
                }


                foreach (var item in listCalcItem)
                {
                    if (pressedState == true)
                    {
                        CollapseNode(item);
                    }
                    else
                    {
                        ExpandNode(item);
                    }
                }
            }
        }

        private void functionTreeTriangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                KillFocus();

                DependencyObject parentCtrl = e.OriginalSource as UIElement;
                // Walks up from the clicked element to its ListBoxItem to find the CalcItem it
                // shows.
                while (parentCtrl != null && !(parentCtrl is ListBoxItem))
                {
                    parentCtrl = System.Windows.Media.VisualTreeHelper.GetParent(parentCtrl);
                }
                if (parentCtrl != null)
                {
                    CalcItem ci = (parentCtrl as ListBoxItem).Content as CalcItem;
                    CategoryToggleCollapseExpand(ci);
                }
                // Marks the press handled, so the list does not process it further after the
                // toggle.
                e.Handled = true;
            }
        }

        private void RecolorForHighContrast()
        {
            if (mIsHighContrast)
            {
                // In high contrast local backgrounds are cleared so system colors apply; outside
                // it white and light gray are set explicitly.
                borderLeft.ClearValue(Border.BackgroundProperty);
                fieldsTree.ClearValue(ItemsControl.BackgroundProperty);
                borderRight.ClearValue(Border.BackgroundProperty);
                functionTree.ClearValue(ItemsControl.BackgroundProperty);
                calcCompletionDescription.Background = System.Windows.SystemColors.WindowBrush;
                Thickness paddingThickness = new Thickness(0);
                // Zero padding for the combos in high contrast; the other branch clears the local
                // value again.
                comboContext.Padding = paddingThickness;
                comboCalcResult.Padding = paddingThickness;
            }
            else
            {
                borderLeft.Background = System.Windows.Media.Brushes.White;
                fieldsTree.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                borderRight.Background = System.Windows.Media.Brushes.White;
                functionTree.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                calcCompletionDescription.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
                comboContext.ClearValue(ItemsControl.PaddingProperty);
                comboCalcResult.ClearValue(ItemsControl.PaddingProperty);
            }
        }

        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The static event fires for many settings; only a real HighContrast change recolors.
            if ((e.PropertyName == "HighContrast") && SystemParameters.HighContrast != mIsHighContrast)
            {
                mIsHighContrast = SystemParameters.HighContrast;
                RecolorForHighContrast();
            }
        }

        private void functionTree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                // Acts only with exactly one row selected; Left collapses and Right expands a
                // folder.
                if (functionTree.SelectedIndex >= 0 && functionTree.SelectedItems.Count == 1)
                {
                    CalcItem item = functionTree.SelectedItem as CalcItem;
                    if (item.Type == CalcCompletionType.kFolder)
                    {
                        // folder
                        if (e.Key == Key.Left)
                        {
                            CollapseNode(item);
                        }
                        else
                        {
                            ExpandNode(item);
                        }
                    }
                    else
                    { // item
                        if (item.Type != CalcCompletionType.kFolder && e.Key == Key.Left)
                        {
                            // look for folder and select
                            int index = functionTree.SelectedIndex;
                            index -= 1;
                            while (index > -1)
                            {
                                if ((functionTree.Items[index] as CalcItem).Indent < item.Indent)
                                {
                                    functionTree.SelectedIndex = index;
                                    // Focus goes to the row's container so later arrow keys
                                    // continue from the folder.
                                    Keyboard.Focus(functionTree.ItemContainerGenerator.ContainerFromItem(functionTree.SelectedItem) as ListBoxItem);
                                    break;
                                }
                                index--;
                            }
                        }
                    }
                }
            }
        }

        private void checkboxValidateIfModified_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            KillFocus();
        }

        #endregion

        private void comboContext_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 occurs while the combo is repopulated and is ignored.
            if (comboContext.SelectedIndex == -1)
            {
                return;
            }

            mModel.SetSelectedEvaluateFromTable(comboContext.SelectedIndex);
            // A new context can change the table list, so it is rebuilt from the model's resulting
            // table.
            PopulateTableNames(mModel.GetSelectedTableIndex());
        }

        private void functionTree_KeyUp(object sender, KeyEventArgs e)
        {
            // The Insert key inserts the selected function, just like a double-click.
            if (e.Key == Key.Insert)
            {
                var item = functionTree.SelectedItem as CalcItem;
                if (item == null)
                    return;

                e.Handled = true;
                InsertSelectedFunction(item);
            }
        }

        private void fieldsTree_KeyUp(object sender, KeyEventArgs e)
        {
            // The Insert key inserts the selected field, just like a double-click.
            if (e.Key == Key.Insert)
            {
                var item = fieldsTree.SelectedItem as FieldItem;
                if (item == null)
                    return;

                e.Handled = true;
                InsertSelectedField(item);

            }
        }

        private void imgRightTriangle_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)this.Resources["rightContextMenu"];
            // The menu is placed against the window rather than the triangle button.
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }

        private void imgLeftTriangle_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)this.Resources["leftContextMenu"];
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }


        #region Handle tab
        /*
         * Whatever implementation we add must
         * work with the rest of our key maneuvers
         * in an event heavy environment.
         * Not then Textbox Selections, Completion options, etc.
         */
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Ctrl+Tab types a tab and puts the caret after it; plain Tab and Shift+Tab move
                // focus instead of inserting, and other modifier combinations fall through.
                // Window_PreviewKeyDown runs first and may already have used Tab for a completion.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    e.Handled = true;
                    textBox.SelectedText = "\t";
                    textBox.Select(textBox.SelectionStart + textBox.SelectionLength, 0);
                }
                else if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    e.Handled = true;
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    e.Handled = true;
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }
        }
        #endregion
        private void fieldFind_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0)
            {
                // Typed characters set the flag SearchFields consumes, so a one-character typed
                // change still filters.
                mLeftFilterOnNextTextChange = true;
            }
        }

        private void functionFind_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0)
            {
                // Same for function search, consumed by SearchFunctions.
                mRightFilterOnNextTextChange = true;
            }
        }

        #region Function help
        private void ShowExternalHelp()
        {
            CalcItem item = functionTree.SelectedItem as CalcItem;
            if (item != null)
            {
                // Asks the model to open help for the selected function; with no selection nothing
                // happens.
                mModel.OpenCalcFunctionHelp(item.CalcCompletionResult);
            }
        }

        private void externalHelp_Click(object sender, RoutedEventArgs e)
        {
            ShowExternalHelp();
        }

        private void functionTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcItem item = functionTree.SelectedItem as CalcItem;
            // A described item shows its text and enables help; anything else clears the text and
            // brings back the placeholder.
            if (item != null && item.description.Length > 0)
            {
                functionlabelDescription.Text = item.description.Replace("_", "__");
                externalHelp.IsEnabled = true;
                labelPlaceholder.Visibility = Visibility.Collapsed;
            }
            else
            {
                functionlabelDescription.Text = "";
                externalHelp.IsEnabled = false;
                labelPlaceholder.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region Evaluation Methods
        private void EvalButton_Click(object sender, RoutedEventArgs e)
        {
            // In manual mode this forces a fresh evaluation and selects any error, then returns
            // focus to the formula.
            UpdateResult();
            textBox.Focus();
        }

        private void AutoEval_Click(object sender, RoutedEventArgs e)
        {
            // Turning auto evaluation on evaluates at once; the choice is saved to the registry
            // only when OK succeeds.
            if (AutoEval.IsChecked.Value == true)
            {
                EvalButton.IsEnabled = false;
                mAutoEvaluate = true;
                UpdateResult();
            }
            else
            {
                EvalButton.IsEnabled = true;
                mAutoEvaluate = false;
            }
            textBox.Focus();
        }
        #endregion
    }

    #endregion
}
