/*
 * Binds the button bar setup window to its button, popover, segments and segmented-bar models and
 * controllers, and defines four read-only value-and-name pairs. The constructor subscribes one
 * handler to property changes from the button model, its calc validation model and the segments
 * model, then registers seven panels and records their starting height. When the segment type or
 * glyph position changes, the handler works out which panels show and resizes the window by the
 * height change. Other property names restore focus to a remembered calc field, refresh segment
 * options or validate a pending calc edit. WillClose validates any deferred calc edit and then
 * disconnects all six models and controllers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WindowsUI.ButtonBar;

namespace WindowsUI
{
    /// <summary>
    /// Read-only pair of a step action type and its display name; the next three classes follow the
    /// same pattern for script options, segment types and alignments.
    /// </summary>
    public class StepActionTypeListItemModel
    {
        private StepActionType type;
        private string name;

        public StepActionTypeListItemModel(StepActionType p_type, string p_name)
        {
            type = p_type;
            name = p_name;
        }

        public StepActionType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class ScriptOptionTypeListItemModel
    {
        private ScriptOptionType type;
        private string name;

        public ScriptOptionTypeListItemModel(ScriptOptionType p_type, string p_name)
        {
            type = p_type;
            name = p_name;
        }

        public ScriptOptionType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class SegmentTypeListItemModel
    {
        private SegmentType type;
        private string name;

        public SegmentTypeListItemModel(SegmentType p_type, string p_name)
        {
            type = p_type;
            name = p_name;
        }

        public SegmentType Type
        {
            get { return type; }
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class SegmentAlignmentListItemModel
    {
        private SegmentAlignment alignment;
        private string name;

        public SegmentAlignmentListItemModel(SegmentAlignment p_alignment, string p_name)
        {
            alignment = p_alignment;
            name = p_name;
        }

        public SegmentAlignment Alignment
        {
            get { return alignment; }
        }

        public string Name
        {
            get { return name; }
        }
    }

	public partial class ButtonBarSetupUI : BaseButtonSetupUI
	{
        private IManagedButtonModel   mButtonModel;
        private IManagedButtonController mButtonController;
        private IManagedPopoverModel  mPopoverModel;
        private IManagedSegmentsModel mSegmentsModel;
        private IManagedSegmentedBarModel mSegmentedBarModel;
        private IManagedSegmentsController mSegmentsController;

        /// <summary>
        /// Calc field remembered when focus came into the window or a validate-all was requested;
        /// RestoreCalcEditFocus returns focus to it.
        /// </summary>
        private FMCalcValidationTextBox mPrevCalcEditControl;

        /// <summary>
        /// Dialog identifier passed to the base window.
        /// </summary>
        private const int IDD_BUTTON_BAR_SETUP = 24073;

        public ButtonBarSetupUI(IManagedButtonModel buttonModel,
                                IManagedButtonController buttonController,
                                IManagedPopoverModel popoverModel,
                                IManagedSegmentsModel segmentsModel,
                                IManagedSegmentedBarModel segmentedBarModel,
                                IManagedSegmentsController segmentsController,
                                IManagedHUDContext contextHUD)
            : base(IDD_BUTTON_BAR_SETUP, contextHUD, segmentedBarModel)
		{
            mButtonModel  = buttonModel;
            mButtonController = buttonController;
            mPopoverModel = popoverModel;
            mSegmentsModel = segmentsModel;
            mSegmentedBarModel = segmentedBarModel;
            mSegmentsController = segmentsController;

            // Both models and the calc validation model share one handler, which tells their
            // changes apart only by property name.
            buttonModel.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);
            segmentsModel.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);
            buttonModel.CalcValidationModel.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);

            // Panels exist only after InitializeComponent, so registration has to follow it.
            InitializeComponent();
            AddPanel(ButtonStylePanel,        0);
            AddPanel(SelectedSegmentPanel,    0);
            AddPanel(NavigatorPanel,          0);
            AddPanel(LabelPanel,              0);
            AddPanel(GlyphPanelSingleList,    0);
            AddPanel(ActionPanel,             0);
            AddPanel(PopoverPanel,            0);

            // Baseline for UpdateWindowHeight, taken from whatever visibility the panels have at
            // construction.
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

        public IManagedSegmentsModel SegmentsModel
        {
            get { return mSegmentsModel; }
            set { mSegmentsModel = value; }
        }

        public IManagedSegmentedBarModel SegmentedBarModel
        {
            get { return mSegmentedBarModel; }
            set { mSegmentedBarModel = value; }
        }

        public IManagedSegmentsController SegmentsController
        {
            get { return mSegmentsController; }
            set { mSegmentsController = value; }
        }

        /// <summary>
        /// The remembered field is cleared first, then set only when focus is inside this window,
        /// taking the deferred calc edit as it stood before the base handling runs.
        /// </summary>
        override protected void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            mPrevCalcEditControl = null;

            if (IsKeyboardFocusWithin) // true if current focus is within this window
            {
                mPrevCalcEditControl = mDeferredCalcEdit;
                base.OnGotKeyboardFocus(sender, e);
            }
        }

        override public void WillClose()
        {
            base.WillClose();

            // A pending calc edit is validated while the models are still connected; the
            // disconnects follow.
            ValidateDeferredCalcEdit();

            mButtonModel.Disconnect();
            mButtonController.Disconnect();
            mPopoverModel.Disconnect();
            mSegmentsModel.Disconnect();
            mSegmentedBarModel.Disconnect();
            mSegmentsController.Disconnect();
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Both properties change which panels show, so visibility is set first and the height
            // is then recomputed from it.
            if (string.Equals(e.PropertyName, "CurrentType") || string.Equals(e.PropertyName, "GlyphPosition"))
            {
                UpdatePanelVisibility();
                UpdateWindowHeight();
                // Only a segment type change is forwarded to the segments controller.
                if (string.Equals(e.PropertyName, "CurrentType"))
                    mSegmentsController.OnCurrentButtonTypeChanged();
            }
            else if (string.Equals(e.PropertyName, "RestoreCalcEditFocus"))
            {
                // Focus returns only to a remembered field that is still visible.
                if ((mPrevCalcEditControl != null) && (mPrevCalcEditControl.IsVisible))
                    Keyboard.Focus(mPrevCalcEditControl);
            }
            else if (string.Equals(e.PropertyName, "CalcStringSaved"))
            {
                // force update since might have changed select script options
                if (!mSegmentedBarModel.NoChangeSelectedSegmentIndex)
                {
                    // The flag is set around the two notifications and cleared after them; a
                    // CalcStringSaved arriving while it is set skips this refresh.
                    mSegmentedBarModel.NoChangeSelectedSegmentIndex = true;

                    mSegmentedBarModel.OnPropertyChanged("SelectSegmentOptions");
                    mSegmentedBarModel.OnPropertyChanged("SelectedSegmentIndex");

                    mSegmentedBarModel.NoChangeSelectedSegmentIndex = false;
                }
            }
            else if (string.Equals(e.PropertyName, "ValidateAllCalcs"))
            {
                // Remembered before validating so a later RestoreCalcEditFocus can return focus to
                // this field.
                mPrevCalcEditControl = mDeferredCalcEdit;
                ValidateDeferredCalcEdit();
            }
            else if (e.PropertyName == "CurrentIndex"){
                // Runs the ScriptOption setter again with its current value each time the current
                // index changes.
                mButtonModel.ScriptOption = mButtonModel.ScriptOption;
            }
        }

        /// <summary>
        /// The container is collapsed while panels are switched and shown again at the end. A
        /// segment type other than button or popover button leaves the action and popover panels as
        /// they were, and so does any unlisted glyph position for the label and glyph panels.
        /// </summary>
        private void UpdatePanelVisibility() {
            switch (SegmentsModel.CurrentType) {
                case SegmentType.kButton:
                    ActionPanel.Visibility  = Visibility.Visible;
                    PopoverPanel.Visibility = Visibility.Collapsed;
                    break;
                case SegmentType.kPopoverButton:
                    ActionPanel.Visibility  = Visibility.Collapsed;
                    PopoverPanel.Visibility = Visibility.Visible;
                    break;
            }

            PanelContainer.Visibility = Visibility.Collapsed;

            switch(ButtonModel.GlyphPosition) {
                case GlyphPosition.kNoGlyph:
                    LabelPanel.Visibility      = Visibility.Visible;
                    GlyphPanelSingleList.Visibility = Visibility.Collapsed;
                    break;
                case GlyphPosition.kGlyphOnly:
                    LabelPanel.Visibility      = Visibility.Collapsed;
                    GlyphPanelSingleList.Visibility = Visibility.Visible;
                    break;
                // All four placements show both the label and the glyph panel.
                case GlyphPosition.kGlyphOnTop:
                case GlyphPosition.kGlyphOnBottom:
                case GlyphPosition.kGlyphOnLeft:
                case GlyphPosition.kGlyphOnRight:
                    LabelPanel.Visibility      = Visibility.Visible;
                    GlyphPanelSingleList.Visibility = Visibility.Visible;
                    break;
            }
            

			PanelContainer.Visibility = Visibility.Visible;
        }

		/// <summary>
		/// On load, the panels are set from the models and the window is resized against the
		/// constructor's baseline; the label text box gets focus only if its panel is showing.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
            UpdatePanelVisibility();
            UpdateWindowHeight();

            if (LabelPanel.Visibility == Visibility.Visible)
                LabelPanel.LabelTextBox.Focus();
		}
	}
}
