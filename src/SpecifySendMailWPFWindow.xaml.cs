/*
 * Shows and edits the mail-sending settings held in an ISpecifySendMailManagedModelWrapper. These
 * are the To, CC, BCC, Subject and Message calc strings, the send-via method, one versus multiple
 * messages, the found-set collection flags and the attachments. The constructor builds the
 * attachment list and links each calc edit to its button. Loaded applies the titles, mail
 * encoding, attachment layout and enablements, and ContentRendered then fills the combo and the
 * other controls from the model before clearing mInitializing. The calc buttons record which field
 * was hit, and the popup menu handlers later act on that field. OK validates all five edits and
 * writes them back through ReadItems.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Windows.Interop;

namespace WindowsUI
{
    public partial class SpecifySendMailWPFWindow : FMWindow
    {
        /// <summary>
        /// Every read and write of mail settings goes through this model; it is set in the
        /// constructor before any handler can run.
        /// </summary>
        private ISpecifySendMailManagedModelWrapper mModel;
        /// <summary>
        /// Each value is stored as an int in a ComboBoxItem Tag. SetItems adds the items in this
        /// order, so item index equals tag value (0, 1, 2), and ReadItems and MaintainEnablements
        /// depend on that by testing SelectedIndex.
        /// </summary>
        private enum SendMailPopupItems
        {
            kPopupItemSendViaEmailClient,
            kPopupItemSendViaSMTPServer,
            kPopupItemSendViaOAuthAuthentication
        };

        /// <summary>
        /// Passed as the first argument to the FMWindow base constructor.
        /// </summary>
        private const int IDD_SPECIFY_MAIL = 5500;
        /// <summary>
        /// Starting value for the minimum height that AdjustMinHeight rebuilds each time it runs.
        /// </summary>
        private const int WINDOW_MIN_HEIGHT = 425;
        private const int CONTROL_SPACING = 16;
        private const int ROW_SPACING = 6;

        /// <summary>
        /// This field and mLastCalcEdit form a pair that the LastCalcButtonHit_* handlers always
        /// set together before opening the popup menu. The menu item handlers read both later, so
        /// they must stay in step; the defaults point at the To field.
        /// </summary>
        private FMEnums.MailCalculations mLastCalcButtonHit;
        private FMCalcValidationTextBox mLastCalcEdit;
        /// <summary>
        /// Stays true from the constructor until SetItems has run after first render. While it is
        /// true, selecting a send method opens no SMTP/OAuth dialog, and the radio Checked handlers
        /// leave MinHeight alone.
        /// </summary>
        private bool mInitializing;
        /// <summary>
        /// ItemsSource of the attachment list. ReloadListDataSourceFromModel clears it and refills
        /// it from the model on every rebuild.
        /// </summary>
        public ObservableCollection<EmailAttachmentEntity> mAttachmentList;

        /// <summary>
        /// mAttachmentList must exist before ReloadListDataSourceFromModel runs. The indices 0–4
        /// given to SetAssociatedButton match those used by GetCalcString and SetCalcString.
        /// </summary>
        public SpecifySendMailWPFWindow(ISpecifySendMailManagedModelWrapper model) : base(IDD_SPECIFY_MAIL, true, true, false)
        {
            mInitializing = true;
            InitializeComponent();
            mAttachmentList = new ObservableCollection<EmailAttachmentEntity>();
            mModel = model;
            mLastCalcButtonHit = FMEnums.MailCalculations.kToCalculation;
            mLastCalcEdit = IDC_SENDMAIL_TO_EDIT;
            ReloadListDataSourceFromModel();
            IDC_SENDMAIL_ATTACHMENT_LIST.ItemsSource = mAttachmentList;
            IDC_SENDMAIL_TO_EDIT.SetAssociatedButton(0, IDC_SENDMAIL_SPECIFY_TO_BUTTON, mModel);
            IDC_SENDMAIL_CC_EDIT.SetAssociatedButton(1, IDC_SENDMAIL_SPECIFY_CC_BUTTON, mModel);
            IDC_SENDMAIL_BCC_EDIT.SetAssociatedButton(2, IDC_SENDMAIL_SPECIFY_BCC_BUTTON, mModel);
            IDC_SENDMAIL_SUBJECT_EDIT.SetAssociatedButton(3, IDC_SENDMAIL_SPECIFY_SUBJECT_BUTTON, mModel);
            IDC_SENDMAIL_MESSAGE_EDIT.SetAssociatedButton(4, IDC_SENDMAIL_SPECIFY_MESSAGE_BUTTON, mModel);
            Loaded += Window_Loaded;
            ContentRendered += OnContentRendered_Post;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string dialogTitle = mModel.GetDialogTitle();
            // An empty string from the model leaves the title defined in XAML.
            if (dialogTitle.Length > 0)
            {
                Title = dialogTitle;
            }
            string okButtonTitle = mModel.GetOkButtonTitle();
            if (okButtonTitle.Length > 0)
            {
                IDOK.Content = okButtonTitle;
            }
            mModel.InitMailEncoding();
            RebuildAttachmentList();
            MaintainEnablements();
            IDOK.Focus();
        }

        private void OnContentRendered_Post(object sender, EventArgs e)
        {
            // SetItems sets SelectedIndex, which fires SelectionChanged and calls
            // SendViaPopup_HandleSelected_INTERNAL. Because mInitializing is still true at that
            // point, no options dialog opens during setup.
            SetItems();
            mInitializing = false;
        }

        private void SetItems()
        {
            // Items are added in enum order so that each item's index equals its Tag.
            ComboBoxItem  i = new ComboBoxItem();
            i.Content = mModel.GetViaPopup_EmailClient();
            i.Tag = (int)SendMailPopupItems.kPopupItemSendViaEmailClient;
            IDC_SENDMAIL_SENDVIA_COMBO.Items.Add(i);

            ComboBoxItem j = new ComboBoxItem();
            j.Content = mModel.GetViaPopup_SMTPServer();
            j.Tag = (int)SendMailPopupItems.kPopupItemSendViaSMTPServer;
            IDC_SENDMAIL_SENDVIA_COMBO.Items.Add(j);

            ComboBoxItem k = new ComboBoxItem();
            k.Content = mModel.GetViaPopup_OAuthAuthentication();
            k.Tag = (int)SendMailPopupItems.kPopupItemSendViaOAuthAuthentication;
            IDC_SENDMAIL_SENDVIA_COMBO.Items.Add(k);

            // SMTP is tested first, so if the model reports both SMTP and OAuth the combo shows
            // SMTP.
            if (mModel.GetMailOption(FMEnums.MailSettings.kSendViaSMTP))
            {
                IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex = 1;
            }
            else if (mModel.GetMailOption(FMEnums.MailSettings.kSendViaOAuthAuthentication))
            {
                IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex = 2;
            }
            else
            {
                IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex = 0;
            }

            // True means one message per record, which checks the Multiple radio and unchecks One.
            bool radio = mModel.GetMailOption(FMEnums.MailSettings.kSendMultiple);

            IDC_SENDMAIL_ONE_RADIO.IsChecked = !radio;
            IDC_SENDMAIL_MULT_RADIO.IsChecked = radio;

            // calcString is reused through ref for indices 0 to 4, in the order To, CC, BCC,
            // Subject, Message.
            string calcString = "";
            mModel.GetCalcString(0, ref calcString);
            IDC_SENDMAIL_TO_EDIT.Text = calcString;
            mModel.GetCalcString(1, ref calcString);
            IDC_SENDMAIL_CC_EDIT.Text = calcString;
            mModel.GetCalcString(2, ref calcString);
            IDC_SENDMAIL_BCC_EDIT.Text = calcString;
            mModel.GetCalcString(3, ref calcString);
            IDC_SENDMAIL_SUBJECT_EDIT.Text = calcString;
            mModel.GetCalcString(4, ref calcString);
            IDC_SENDMAIL_MESSAGE_EDIT.Text = calcString;

            // The found-set checks are shown unchecked whenever multiple messages are selected,
            // whatever the model holds.
            IDC_SENDMAIL_TO_ENTIRE_FOUND_SET_CHECK.IsChecked = !radio && mModel.GetMailOption(FMEnums.MailSettings.kToCollectAcrossFS);
            IDC_SENDMAIL_CC_ENTIRE_FOUND_SET_CHECK.IsChecked = !radio && mModel.GetMailOption(FMEnums.MailSettings.kCCCollectAcrossFS);
            IDC_SENDMAIL_BCC_ENTIRE_FOUND_SET_CHECK.IsChecked = !radio && mModel.GetMailOption(FMEnums.MailSettings.kBCCCollectAcrossFS);
        }

        /// <summary>
        /// Writes the controls back to the model, in the reverse direction of SetItems; it is
        /// called only from OnOK after every calc edit has validated.
        /// </summary>
        private void ReadItems()
        {
            mModel.SetMailOption(FMEnums.MailSettings.kSendViaSMTP, IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 1);
            mModel.SetMailOption(FMEnums.MailSettings.kSendViaOAuthAuthentication, IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 2);
            mModel.SetMailOption(FMEnums.MailSettings.kSendMultiple, IDC_SENDMAIL_MULT_RADIO.IsChecked.Value);

            // A collect-across-found-set flag is saved as true only when One is selected and its
            // box is checked, which mirrors the rule in SetItems.
            mModel.SetMailOption(FMEnums.MailSettings.kToCollectAcrossFS, !IDC_SENDMAIL_MULT_RADIO.IsChecked.Value && IDC_SENDMAIL_TO_ENTIRE_FOUND_SET_CHECK.IsChecked.Value);
            mModel.SetMailOption(FMEnums.MailSettings.kCCCollectAcrossFS, !IDC_SENDMAIL_MULT_RADIO.IsChecked.Value && IDC_SENDMAIL_CC_ENTIRE_FOUND_SET_CHECK.IsChecked.Value);
            mModel.SetMailOption(FMEnums.MailSettings.kBCCCollectAcrossFS, !IDC_SENDMAIL_MULT_RADIO.IsChecked.Value && IDC_SENDMAIL_BCC_ENTIRE_FOUND_SET_CHECK.IsChecked.Value);
            mModel.ApplyAttachmentChanges();
            string str = IDC_SENDMAIL_TO_EDIT.Text;
            mModel.SetCalcString(0, ref str);
            str = IDC_SENDMAIL_CC_EDIT.Text;
            mModel.SetCalcString(1, ref str);
            str = IDC_SENDMAIL_BCC_EDIT.Text;
            mModel.SetCalcString(2, ref str);
            str = IDC_SENDMAIL_SUBJECT_EDIT.Text;
            mModel.SetCalcString(3, ref str);
            str = IDC_SENDMAIL_MESSAGE_EDIT.Text;
            mModel.SetCalcString(4, ref str);
        }

        private void MaintainEnablements()
        {
            // The options button applies to SMTP (index 1) and OAuth (index 2). For the email
            // client it is Hidden rather than Collapsed, so the layout keeps its space.
            bool enable_options_btn = (IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 1 || IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 2);

            IDC_SENDMAIL_SPECIFY_SMTP_OTIONS_BUTTON.Visibility = (enable_options_btn ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Rebuilds the bound collection. Each entity carries its model index i, which
        /// OnDeleteAttachmentBtn passes back to DeleteAttachment. When a script step is being
        /// defined only the path is shown; otherwise the size is appended, e.g. path plus " (" plus
        /// the size string plus ")".
        /// </summary>
        private void ReloadListDataSourceFromModel()
        {
            mAttachmentList.Clear();
            int count = mModel.GetAttachmentListCount();
            for(int i = 0; i < count; i++)
            {              
                string path = mModel.GetAttachmentFileName(i);
                string fileSizeString = mModel.GetAttachmentFileSizeString(i);
                string formattedString;
                if (mModel.IsDefiningScriptStep())
                {
                    formattedString = path;
                }
                else
                {
                    formattedString = path + " (" + fileSizeString + ")";
                }
                EmailAttachmentEntity addAttachment = new EmailAttachmentEntity(i, formattedString);
                mAttachmentList.Add(addAttachment);
            }
        }

        /// <summary>
        /// Reloads the entries, then sizes the list for up to three rows and adds a border and
        /// scroll bar beyond that. With no attachments, the list and the size panel collapse.
        /// </summary>
        private void RebuildAttachmentList()
        {
            ReloadListDataSourceFromModel();
            if(mAttachmentList.Count <= 0)
            {
                IDC_SENDMAIL_ATTACHMENT_LIST.BorderThickness = new Thickness(0.0);
                IDC_MESSAGE_SIZE_STACKPANEL.Visibility = Visibility.Collapsed;
                IDC_SENDMAIL_ATTACHMENT_LIST.Visibility = Visibility.Collapsed;
            }
            else
            {
                if(mAttachmentList.Count > 3)
                {
                    IDC_SENDMAIL_ATTACHMENT_LIST.BorderThickness = new Thickness(1.0);
                }
                else
                {
                    IDC_SENDMAIL_ATTACHMENT_LIST.BorderThickness = new Thickness(0.0);
                }
                double height = 0;
                // Example with a list MinHeight of 20: one row gives 32, two give 40 + 18 = 58,
                // three give 60 + 24 = 84. Four or more give 60 + 24 + 8 + 2 = 94, which shows
                // three rows plus a partial fourth to hint at scrolling.
                switch (mAttachmentList.Count)
                {
                    case 1:
                        height = this.IDC_SENDMAIL_ATTACHMENT_LIST.MinHeight + 12;
                        break;
                    case 2:
                        height = (this.IDC_SENDMAIL_ATTACHMENT_LIST.MinHeight * 2) + (ROW_SPACING * 3);
                        break;
                    case 3:
                        height = (this.IDC_SENDMAIL_ATTACHMENT_LIST.MinHeight * 3) + 24;
                        break;
                    default:
                        height = (this.IDC_SENDMAIL_ATTACHMENT_LIST.MinHeight * 3) + (6 * 4) + (this.IDC_SENDMAIL_ATTACHMENT_LIST.MinHeight * 0.40) + 2.0;
                        break;
                }
                this.IDC_SENDMAIL_ATTACHMENT_LIST.Height = height;
                IDC_MESSAGE_SIZE_STACKPANEL.Visibility = Visibility.Visible;
                IDC_SENDMAIL_ATTACHMENT_LIST.Visibility = Visibility.Visible;
                // The total size label is set only outside script-step definition, matching the
                // size-free entries built for that case.
                if (!mModel.IsDefiningScriptStep())
                {
                    IDC_SENDMAIL_ATTACHMENT_SIZE_VALUE_LABEL.Content = mModel.GetAttachmentTotalSizeString();
                }
                // The ScrollViewer comes from the list's template and can be missing if the
                // template has not been applied yet, so the null check guards that case.
                ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(IDC_SENDMAIL_ATTACHMENT_LIST);
                if (scrollViewer != null)
                {
                    scrollViewer.VerticalScrollBarVisibility = (mAttachmentList.Count > 3 ? ScrollBarVisibility.Visible : ScrollBarVisibility.Disabled);
                }
            }
            // Runs in both branches because the list height set above feeds the minimum window
            // height.
            AdjustMinHeight();
        }

        private void SendViaPopup_HandleSelected_INTERNAL(System.Windows.Controls.ComboBoxItem theItem)
        {
            // The Tag holds the enum value as an int, as set in SetItems.
            SendMailPopupItems item = (SendMailPopupItems)Convert.ToInt32(theItem.Tag.ToString());

            // The send-via options are written to the model as soon as the selection changes, not
            // only on OK.
            mModel.SetMailOption(FMEnums.MailSettings.kSendViaSMTP, IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 1);
            mModel.SetMailOption(FMEnums.MailSettings.kSendViaOAuthAuthentication, IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex == 2);

            // Choosing the email client needs no extra step; the other two open their settings
            // dialogs only after initialization.
            switch (item)
            {
                case SendMailPopupItems.kPopupItemSendViaSMTPServer:
                    if (!mInitializing)
                    {
                        mModel.SetSMTPOptions();
                    }
                    break;

                case SendMailPopupItems.kPopupItemSendViaOAuthAuthentication:
                    if (!mInitializing)
                    {
                        mModel.SetOAuthAuthentication();
                    }
                    break;

            }
            MaintainEnablements();
        }

        private void SendViaPopup_Selected(object sender, RoutedEventArgs e)
        {
            // The MenuItem's Tag is taken as the combo index. Setting SelectedIndex raises
            // SelectionChanged, which does the real handling, and the dropdown is then closed.
            int item = Convert.ToInt32((sender as MenuItem).Tag.ToString());

            IDC_SENDMAIL_SENDVIA_COMBO.SelectedIndex = item;
            IDC_SENDMAIL_SENDVIA_COMBO.IsDropDownOpen = false;
        }

        private void OneChecked(object sender, RoutedEventArgs e)
        {
            if (!mInitializing)
            {
                // Adds room for the three found-set check rows, each its MinHeight plus 6. For a
                // MinHeight of 20 that adds 78, and the window grows if it is now below the new
                // minimum.
                MinHeight = MinHeight + ((IDC_SENDMAIL_TO_ENTIRE_FOUND_SET_CHECK.MinHeight + 6) * 3);
                if (Height < MinHeight)
                {
                    Height = MinHeight;
                }
            }
        }

        private void MultipleChecked(object sender, RoutedEventArgs e)
        {
            if (!mInitializing)
            {
                // Removes the same three-row amount that OneChecked adds; the window's current
                // Height is left as it is.
                MinHeight = MinHeight - ((IDC_SENDMAIL_TO_ENTIRE_FOUND_SET_CHECK.MinHeight + 6) * 3);
            }
        }

        /// <summary>
        /// Recomputes the minimum from scratch instead of adjusting it. It adds the found-set rows
        /// when One is checked, and the size label, twice CONTROL_SPACING and the list height when
        /// there are attachments.
        /// </summary>
        private void AdjustMinHeight()
        {
            double minHeight = WINDOW_MIN_HEIGHT;

            if (IDC_SENDMAIL_ONE_RADIO.IsChecked.GetValueOrDefault(false))
            {
                minHeight += (IDC_SENDMAIL_TO_ENTIRE_FOUND_SET_CHECK.MinHeight + 6) * 3;
            }

            if (mAttachmentList.Count > 0)
            {
                minHeight += IDC_SENDMAIL_ATTACHMENT_SIZE_LABEL.Height + (CONTROL_SPACING * 2) + IDC_SENDMAIL_ATTACHMENT_LIST.Height;
            }

            this.MinHeight = minHeight;

            // Grows the window when the new minimum exceeds its current height.
            if (Height < MinHeight)
            {
                Height = MinHeight;
            }
        }
        #region Button Clicks
        private void OnSpecifySMTPOptions(object sender, RoutedEventArgs e)
        {
            // Reads the stored option instead of the combo; the two agree because every selection
            // change writes these options at once.
            if (mModel.GetMailOption(FMEnums.MailSettings.kSendViaSMTP))
            {
                mModel.SetSMTPOptions();
            }
            else
            {
                mModel.SetOAuthAuthentication();
            }
        }
        private void OnDeleteAttachmentBtn(object sender, RoutedEventArgs e)
        {
            // Each row's delete button has that row's EmailAttachmentEntity as its DataContext;
            // any other context yields -1 and nothing is deleted.
            int index = (sender as Button).DataContext is EmailAttachmentEntity ? ((EmailAttachmentEntity)(sender as Button).DataContext).mIndex : -1;
            if (index != -1)
            {
                // The list is rebuilt right after a deletion so the stored indices match the
                // model's new order.
                mModel.DeleteAttachment(index);
                RebuildAttachmentList();
            }
        }
        /// <summary>
        /// Each of these handlers records its field and enum value, then opens the shared popup
        /// menu for it.
        /// </summary>
        private void LastCalcButtonHit_To(object sender, RoutedEventArgs e)
        {
            mLastCalcButtonHit = FMEnums.MailCalculations.kToCalculation;
            mLastCalcEdit = IDC_SENDMAIL_TO_EDIT;
            CalcButtonHit_INTERNAL(sender, e);
        }
        private void LastCalcButtonHit_CC(object sender, RoutedEventArgs e)
        {
            mLastCalcButtonHit = FMEnums.MailCalculations.kCCCalculation;
            mLastCalcEdit = IDC_SENDMAIL_CC_EDIT;
            CalcButtonHit_INTERNAL(sender, e);
        }
        private void LastCalcButtonHit_BCC(object sender, RoutedEventArgs e)
        {
            mLastCalcButtonHit = FMEnums.MailCalculations.kBCCCalculation;
            mLastCalcEdit = IDC_SENDMAIL_BCC_EDIT;
            CalcButtonHit_INTERNAL(sender, e);
        }
        private void LastCalcButtonHit_Subject(object sender, RoutedEventArgs e)
        {
            mLastCalcButtonHit = FMEnums.MailCalculations.kSubjectCalculation;
            mLastCalcEdit = IDC_SENDMAIL_SUBJECT_EDIT;
            CalcButtonHit_INTERNAL(sender, e);
        }
        private void LastCalcButtonHit_Message(object sender, RoutedEventArgs e)
        {
            mLastCalcButtonHit = FMEnums.MailCalculations.kMessageCalculation;
            mLastCalcEdit = IDC_SENDMAIL_MESSAGE_EDIT;
            CalcButtonHit_INTERNAL(sender, e);
        }
        private void CalcButtonHit_INTERNAL(object obj, RoutedEventArgs e)
        {
            // e.Source is the clicked button, which becomes the menu's placement target.
            FrameworkElement routedElement = e.Source as FrameworkElement;

            // A new ContextMenu is built on each click, so its items always match the current
            // field.
            ContextMenu cm = GetCalcPopupMenu(mLastCalcButtonHit);
            cm.PlacementTarget = routedElement;
            cm.Placement = PlacementMode.Custom;

            // Puts the menu's top-left at x = 1, y = the button height, which is just below the
            // button's left edge.
            cm.CustomPopupPlacementCallback += (popupsize, targetsize, offset) =>
            {
                return new[] {
                    new CustomPopupPlacement(new Point(1, targetsize.Height), PopupPrimaryAxis.None)
                        };
            };
            cm.IsOpen = true;

        }
        private ContextMenu GetCalcPopupMenu(FMEnums.MailCalculations forWhat)
        {
            ContextMenu theMenu = new ContextMenu();

            // Address picking is offered only for To, CC and BCC. Field and calculation items are
            // always added, and text from file is added only for Message.
            if (forWhat != FMEnums.MailCalculations.kSubjectCalculation && forWhat != FMEnums.MailCalculations.kMessageCalculation)
            {
                MenuItem addressItem = new MenuItem();
                // Labels use "&" for access keys, while WPF menus use "_", so the marker is
                // swapped.
                addressItem.Header = mModel.CalcPopup_SpecifyEmailAddresses().Replace("&", "_");
                addressItem.Click += this.OnSpecifyAddress;
                theMenu.Items.Add(addressItem);
            }

            MenuItem fieldItem = new MenuItem();
            fieldItem.Header = mModel.CalcPopup_SpecifyFieldName().Replace("&", "_");
            fieldItem.Click += this.OnSpecifyField;
            theMenu.Items.Add(fieldItem);

            MenuItem calcItem = new MenuItem();
            calcItem.Header = mModel.CalcPopup_SpecifyCalculation().Replace("&", "_");
            calcItem.Click += this.OnSpecifyCalc;
            theMenu.Items.Add(calcItem);

            if (forWhat == FMEnums.MailCalculations.kMessageCalculation)
            {
                MenuItem textfromFileItem = new MenuItem();
                textfromFileItem.Header = mModel.CalcPopup_InsertTextFromFile().Replace("&", "_");
                textfromFileItem.Click += this.OnSpecifyTextFile;
                theMenu.Items.Add(textfromFileItem);
            }
            return theMenu;
        }

        private void OnSpecifyAddress(object sender, RoutedEventArgs e)
        {
            // The current text is passed by ref. On success it is replaced, focused and fully
            // selected; on failure the edit keeps its text.
            string emailCalcString = mLastCalcEdit.Text.ToString();
            // The handle of the window hosting this dialog is passed to GetAddressRecips along
            // with the field and text.
            WindowInteropHelper helper = new WindowInteropHelper(Window.GetWindow(this));
            IntPtr handle = helper.Handle;
            if (mModel.GetAddressRecips(mLastCalcButtonHit, ref emailCalcString, handle))
            {
                mLastCalcEdit.Text = emailCalcString;
                mLastCalcEdit.Focus();
                mLastCalcEdit.SelectAll();
            }
        }
        private void OnSpecifyField(object sender, RoutedEventArgs e)
        {
            string fieldCalcString = mLastCalcEdit.Text.ToString();
            if (mModel.SpecifyField(ref fieldCalcString))
            {
                mLastCalcEdit.Text = fieldCalcString;
                mLastCalcEdit.Focus();
                mLastCalcEdit.SelectAll();
            }
        }
        private void OnSpecifyCalc(object sender, RoutedEventArgs e)
        {
            string calcString = mLastCalcEdit.Text.ToString();
            // The enum is passed as an int to identify which of the five calc strings is being
            // edited.
            if (mModel.SpecifyCalcString((int)mLastCalcButtonHit, ref calcString))
            {
                mLastCalcEdit.Text = calcString;
                mLastCalcEdit.Focus();
                mLastCalcEdit.SelectAll();
            }
        }
        private void OnSpecifyTextFile(object sender, RoutedEventArgs e)
        {
            string textFromFileString = mLastCalcEdit.Text.ToString();
            if (mModel.GetTextFromFile(ref textFromFileString))
            {
                mLastCalcEdit.Text = textFromFileString;
                mLastCalcEdit.Focus();
                mLastCalcEdit.SelectAll();
            }
        }
        private void OnAttachFilesBtnClicked(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt only when SelectAttachFile reports success.
            if (mModel.SelectAttachFile())
            {
                RebuildAttachmentList();
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // && short-circuits, so checking stops at the first invalid edit and nothing is
            // written to the model or closed until all five pass.
            if (IDC_SENDMAIL_TO_EDIT.ValidateCalcString()
                && IDC_SENDMAIL_CC_EDIT.ValidateCalcString()
                && IDC_SENDMAIL_BCC_EDIT.ValidateCalcString()
                && IDC_SENDMAIL_SUBJECT_EDIT.ValidateCalcString()
                && IDC_SENDMAIL_MESSAGE_EDIT.ValidateCalcString())
            {
                ReadItems();
                // Setting DialogResult to true marks the dialog as accepted for the caller.
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Closes without calling ReadItems or setting DialogResult. Send-via changes and
        /// attachment deletions already made in the dialog were sent to the model when they
        /// happened.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Validates the calc text boxes after any mouse release unless keyboard focus is on
            // Cancel, so pressing Cancel does not set off validation.
            if (System.Windows.Input.Keyboard.FocusedElement != null)
            {
                if (this.IDCANCEL !=  System.Windows.Input.Keyboard.FocusedElement)
                {
                    FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
                }
            }
        }

        private void PreviewKeyUpHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Tabbing between controls sets off the same calc-box validation as a mouse release.
            if (e.Key == Key.Tab && System.Windows.Input.Keyboard.FocusedElement != null)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }

        private void IDC_SENDMAIL_SENDVIA_COMBO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the newly selected tagged item to the shared handler; this is also the path
            // taken when SetItems sets the first selection.
            var cb = IDC_SENDMAIL_SENDVIA_COMBO.SelectedItem as System.Windows.Controls.ComboBoxItem;
            SendViaPopup_HandleSelected_INTERNAL(cb);
        }
    }
}
