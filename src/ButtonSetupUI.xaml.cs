/*
 * Setup window for a single button or popover button, bound to a button model, a controller and a
 * popover model. The dialog identifier and the title depend on whether the model is a popover
 * button. Six panels are registered after InitializeComponent and their total height is kept as
 * the sizing baseline. Glyph position changes recompute panel visibility and resize the window by
 * the height change. Closing validates the popover title calc and disconnects the models.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WindowsUI.ButtonBar;

namespace WindowsUI
{
	public partial class ButtonSetupUI : BaseButtonSetupUI
	{
        private IManagedButtonModel   mButtonModel;
        private IManagedButtonController mButtonController;
        private IManagedPopoverModel  mPopoverModel;

        private const int IDD_SPECIFY_BUTTON_NEW = 5017;
        private const int IDD_POPOVER_SETUP = 24072;

        /// <summary>
        /// The identifier for the base is chosen from buttonModel.IsPopoverButton before any field
        /// is set, so buttonModel must not be null.
        /// </summary>
        public ButtonSetupUI(IManagedButtonModel buttonModel,
                             IManagedButtonController buttonController,
                             IManagedPopoverModel popoverModel,
                             IManagedHUDContext  contextHUD)
            : base((buttonModel.IsPopoverButton ? IDD_POPOVER_SETUP : IDD_SPECIFY_BUTTON_NEW), contextHUD, buttonModel)
		{
            mButtonModel  = buttonModel;
            mButtonController = buttonController;
            mPopoverModel = popoverModel;

            // Only the button model is observed, and of its changes only GlyphPosition is acted
            // on.
            buttonModel.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);

            InitializeComponent();
            // Panels exist only after InitializeComponent, so registration follows it.
            AddPanel(GroupNotePanel,          0);
            AddPanel(ButtonStylePanel,        0);
            AddPanel(LabelPanel,              0);
            AddPanel(GlyphPanel,              0);
            AddPanel(ActionPanel,             0);
            AddPanel(PopoverPanel,            0);

            // Baseline for UpdateWindowHeight, taken from the panels' visibility at construction.
            mCurrentHeight = GetContentHeight();
        }

        public IManagedButtonModel ButtonModel {
            get { return mButtonModel; }
            set { mButtonModel = value; }
        }

        public IManagedButtonController ButtonController {
            get { return mButtonController; }
            set { mButtonController = value; }
        }

        public IManagedPopoverModel PopoverModel {
            get { return mPopoverModel; }
            set { mPopoverModel = value; }
        }

        override public void WillClose()
        {
            base.WillClose();

            //it may not actually be focused when the user presses OK
            PopoverPanel.tbTitleBarCalc.ValidateCalcString();
            // Validation runs first, while the model is still connected.
            mButtonModel.Disconnect();
            mButtonController.Disconnect();
            mPopoverModel.Disconnect();
        }

        override public void DidClose()
        {
            // Base DidClose closes the window at most once and disconnects the HUD context before
            // the button model and controller are disconnected.
            base.DidClose();

            mButtonModel.Disconnect();
            mButtonController.Disconnect();
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (string.Equals(e.PropertyName, "GlyphPosition")) {
                UpdatePanelVisibility();
                UpdateWindowHeight();
            }
        }

        /// <summary>
        /// The group note replaces the style, label and glyph panels when the model is not a real
        /// button; otherwise glyph position picks label, glyph or both. Example: a real popover
        /// button with kGlyphOnLeft shows the style, label, glyph and popover panels and hides the
        /// group note and action panels.
        /// </summary>
        private void UpdatePanelVisibility() {
            PanelContainer.Visibility = Visibility.Collapsed;

            if (!ButtonModel.IsRealButton)
            {
                GroupNotePanel.Visibility = Visibility.Visible;
                ButtonStylePanel.Visibility = Visibility.Collapsed;
			    LabelPanel.Visibility = Visibility.Collapsed;
                GlyphPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                GroupNotePanel.Visibility = Visibility.Collapsed;
                ButtonStylePanel.Visibility = Visibility.Visible;

                switch (ButtonModel.GlyphPosition)
                {
                    case GlyphPosition.kNoGlyph:
                        LabelPanel.Visibility = Visibility.Visible;
                        GlyphPanel.Visibility = Visibility.Collapsed;
                        break;
                    case GlyphPosition.kGlyphOnly:
                        LabelPanel.Visibility = Visibility.Collapsed;
                        GlyphPanel.Visibility = Visibility.Visible;
                        break;
                    case GlyphPosition.kGlyphOnTop:
                    case GlyphPosition.kGlyphOnBottom:
                    case GlyphPosition.kGlyphOnLeft:
                    case GlyphPosition.kGlyphOnRight:
                        LabelPanel.Visibility = Visibility.Visible;
                        GlyphPanel.Visibility = Visibility.Visible;
                        break;
                }
            }

            // The popover or action panel is chosen by button kind alone, whether or not the model
            // is a real button.
            if (ButtonModel.IsPopoverButton)
            {
                PopoverPanel.Visibility = Visibility.Visible;
                ActionPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                PopoverPanel.Visibility = Visibility.Collapsed;
                ActionPanel.Visibility = Visibility.Visible;
            }

            PanelContainer.Visibility = Visibility.Visible;
        }

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            // The title is taken from one of two text elements, chosen by button kind.
            Title = ButtonModel.IsPopoverButton ? PopoverTitle.Text : ButtonTitle.Text;

            UpdatePanelVisibility();
            UpdateWindowHeight();

            // The label text box gets focus only when its panel is showing.
            if (LabelPanel.Visibility == Visibility.Visible)
                LabelPanel.LabelTextBox.Focus();
		}
	}
}
