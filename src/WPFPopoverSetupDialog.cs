/*
 * Edits a popover's setup: its title-bar calc, a show-title-bar flag, which edge its arrow points
 * to, and its script triggers. Changes go to the model as they happen rather than on an OK button.
 * The checkbox, arrow buttons and specify button write straight to the model, and ValidateAndSave
 * writes the typed title. SetModel must run before the control loads, because it fills the title
 * box and binds it, and Dialog_Loaded reads the flag and direction from the model. Each direction
 * is shown by four Image controls. The selected one shows an "On" picture, and
 * ChangePopoverDirection swaps the "On" and plain pictures when the direction changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace WindowsUI
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    // WPF popover setup dialog
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public partial class WPFPopoverSetupDialog : UserControl
    {
        /// <summary>
        /// Only the title calc exists here, at position 0.
        /// </summary>
        private enum CalcsPosition
        {
            kTitleCalcPos = 0
        }

        /// <summary>
        /// Set by SetModel; every handler and Dialog_Loaded use it unchecked.
        /// </summary>
        private IWPFPopoverSetupModelWrapper modelWrapper;
        /// <summary>
        /// Used only by the Escape key path in this control.
        /// </summary>
        private IManagedEventHandler eventHandler;

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // constructor
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public WPFPopoverSetupDialog()
        {
            // Creates tbTitleBarCalc and the arrow images that SetModel and Dialog_Loaded write
            // to.
            InitializeComponent();

            // Loading waits until the host has supplied the model.
            this.Loaded += Dialog_Loaded;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // Dialog Loaded
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkbox starts from the model value, which chkShowTitleBar_Click later toggles.
            chkShowTitleBar.IsChecked = modelWrapper.GetShowTitleBar();

            Image popoverOnImg;
            // The model stores the direction as an int. Values other than the four edges fall to
            // the default case of the image lookup, which is the same as kLeft.
            Edge popoverDirection = (Edge) modelWrapper.GetPopoverDirection();
            // Marks the current direction by swapping in the "On" variant of its image. The paths
            // name this library's own resources.
            BitmapImage popoverOn = new BitmapImage(new Uri(GetPopoverOnImage(popoverDirection, out popoverOnImg), UriKind.Relative));
            // Only the current direction's image is replaced; the other three keep their sources
            // from the markup.
            popoverOnImg.Source = popoverOn;

            // The title calc gets focus and selection first, ready for typing.
            tbTitleBarCalc.SelectAll();
            Keyboard.Focus(tbTitleBarCalc);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // SetModel
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetModel(IWPFPopoverSetupModelWrapper modelWrapperClass)
        {
            modelWrapper = modelWrapperClass;
            // The title is read here, so the box is filled as soon as the model is set rather than
            // on load.
            string title = "";
            modelWrapper.GetCalcString((int) CalcsPosition.kTitleCalcPos, ref title);
            tbTitleBarCalc.Text = title;
            // Binds the title box to position 0 and the specify button.
            tbTitleBarCalc.SetAssociatedButton((int) CalcsPosition.kTitleCalcPos, btnSpecify, modelWrapperClass);
        }

        /// <summary>
        /// Returns true and stores the title only when FMUtils.CheckAndValidateCalcTextBoxes
        /// returns null. The text is saved as typed, without the trimming the specify button
        /// applies.
        /// </summary>
        public bool ValidateAndSave()
        {
            // Unlike the preview handlers, which pass false, this call passes true.
            bool isValid = FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, true) == null;
            if (isValid)
            {
                string title = tbTitleBarCalc.Text;
                modelWrapper.SetCalcString((int)CalcsPosition.kTitleCalcPos, ref title);
            }
            return isValid;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // SetEventHandler - handle events back in interface builder
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // chkShowTitleBar
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void chkShowTitleBar_Click(object sender, RoutedEventArgs e)
        {
            // Flips the model's stored value rather than reading the checkbox, so the two stay in
            // step only because Dialog_Loaded seeded the checkbox from the model.
            modelWrapper.SetShowTitleBar(!modelWrapper.GetShowTitleBar());
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // btnClose
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // this gets called when the X is clicked
            modelWrapper.CloseWindow();
        }

        /// <summary>
        /// Each of the four arrow handlers passes its fixed edge to ChangePopoverDirection.
        /// </summary>
        private void popoverArrowPointToLeftClicked(object sender, RoutedEventArgs e)
        {
            ChangePopoverDirection(Edge.kLeft);
        }

        private void popoverArrowPointToRightClicked(object sender, RoutedEventArgs e)
        {
            ChangePopoverDirection(Edge.kRight);
        }

        private void popoverArrowPointToTopClicked(object sender, RoutedEventArgs e)
        {
            ChangePopoverDirection(Edge.kTop);
        }

        private void popoverArrowPointToBottomClicked(object sender, RoutedEventArgs e)
        {
            ChangePopoverDirection(Edge.kBottom);
        }
        /// <summary>
        /// Maps an edge to an "On" image path and, through the out parameter, the Image control
        /// that shows it. The names are mirrored: kLeft uses imgPopoverRight and kTop uses
        /// imgPopoverBottom. Any unlisted value takes the default branch shared with kLeft.
        /// </summary>
        private string GetPopoverOnImage(Edge direction, out Image imgObj)
        {
            string imgFilepath;
            switch (direction)
            {
                case Edge.kLeft:
                default:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverRightOnWin.png";
                    imgObj = imgPopoverRight;
                    break;
                case Edge.kRight:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverLeftOnWin.png";
                    imgObj = imgPopoverLeft;
                    break;
                case Edge.kTop:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverBottomOnWin.png";
                    imgObj = imgPopoverBottom;
                    break;
                case Edge.kBottom:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverTopOnWin.png";
                    imgObj = imgPopoverTop;
                    break;
            }
            return imgFilepath;
        }
        /// <summary>
        /// Uses the same edge-to-control mapping as GetPopoverOnImage with the plain picture, so
        /// the control switched on earlier is the one reset here.
        /// </summary>
        private string GetPopoverOffImage(Edge direction, out Image imgObj)
        {
            string imgFilepath;
            switch (direction)
            {
                case Edge.kLeft:
                default:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverRightWin.png";
                    imgObj = imgPopoverRight;
                    break;
                case Edge.kRight:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverLeftWin.png";
                    imgObj = imgPopoverLeft;
                    break;
                case Edge.kTop:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverBottomWin.png";
                    imgObj = imgPopoverBottom;
                    break;
                case Edge.kBottom:
                    imgFilepath = "/WindowsUI;component/Popover/HUDPopoverTopWin.png";
                    imgObj = imgPopoverTop;
                    break;
            }
            return imgFilepath;
        }
        /// <summary>
        /// Does nothing when the clicked direction is already current, so repeated clicks leave the
        /// images and model unchanged.
        /// </summary>
        private void ChangePopoverDirection(Edge direction)
        {
            // The old direction must be read before SetPopoverDirection, because its image has to
            // be turned off.
            Edge currDirection = (Edge)modelWrapper.GetPopoverDirection();
            if (currDirection != direction)
            {
                // change the image that's clicked on
                Image newPopoverOnImg;
                // For example, if the current edge is kTop and kLeft is clicked, imgPopoverRight
                // gets the "Right On" picture here.
                BitmapImage newPopoverOn = new BitmapImage(new Uri(GetPopoverOnImage(direction, out newPopoverOnImg), UriKind.Relative));
                newPopoverOnImg.Source = newPopoverOn;

                // change the image that was clicked off
                Image oldPopoverOffImg;
                // Continuing the example, imgPopoverBottom gets back its plain picture, and the
                // model is then set to kLeft.
                BitmapImage oldPopoverOff = new BitmapImage(new Uri(GetPopoverOffImage(currDirection, out oldPopoverOffImg), UriKind.Relative));
                oldPopoverOffImg.Source = oldPopoverOff;

                // save the direction
                modelWrapper.SetPopoverDirection((int) direction);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // btnSetScriptTriggers
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void btnSetScriptTriggers_Click(object sender, RoutedEventArgs e)
        {
            // Script trigger setup is handed off entirely to the model.
            modelWrapper.SetScriptTriggers();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // generic specify calc textbox code
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void btnSpecify_Click(object sender, RoutedEventArgs e)
        {
            // On success the specified calc is trimmed, shown and saved to the model at once, e.g.
            // " Title " is stored as "Title".
            string calc = tbTitleBarCalc.Text;
            if (modelWrapper.SpecifyCalcString((int) CalcsPosition.kTitleCalcPos, ref calc))
            {
                string theCalc = calc.Trim();
                tbTitleBarCalc.Text = theCalc;

                modelWrapper.SetCalcString((int)CalcsPosition.kTitleCalcPos, ref theCalc);

                tbTitleBarCalc.SelectAll();
                Keyboard.Focus(tbTitleBarCalc);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewMouseUpHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Log whether the calc string has an error when the focus has moved away
            if (System.Windows.Input.Keyboard.FocusedElement != null)
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewKeyUpHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Log whether the calc string has an error when the focus has moved away
            if (e.Key == Key.Tab && System.Windows.Input.Keyboard.FocusedElement != null)
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewKeyDownHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Escape cancels. Return, only while the title box has focus, runs ValidateAndSave,
            // and on success the text is selected again. An invalid title is not saved, and the
            // key is otherwise left alone.
            if (e.Key == Key.Escape)
            {
                eventHandler.OnCancel();
            }
            else if (e.Key == Key.Return && tbTitleBarCalc.IsFocused)
            {
                // if it's valid, return, else the tooltip already pops up, no need to handle here
                if (ValidateAndSave())
                    tbTitleBarCalc.SelectAll();
            }
        }
    }
}
