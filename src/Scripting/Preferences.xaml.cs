/*
 * A modal window for editing the six script colors and the default for showing scripts in the
 * menu. Colors are read from the model into working fields and swatches. The picker buttons change
 * only these working copies. OK writes all six back, saves them, stores the checkbox as 1 or 0 and
 * closes with a true result, while Cancel writes nothing. Reset works on the model at once and
 * then rereads it.
 */
namespace WindowsUI.Scripting
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using Microsoft.Win32;
    using WindowsUI.Common;

    public partial class Preferences : Window
    {
        #region fields

        /// <summary>
        /// The model is the only source and destination of every setting this window shows.
        /// </summary>
        private IScriptingPreferencesManagedModel mScriptingModel;
        /// <summary>
        /// Working copies shown in the swatches. They reach the model only through the OK button.
        /// </summary>
        private Color mControlColor;
        private Color mDisabledColor;
        private Color mIncompatibleColor;
        private Color mCommentColor;
        private Color mProblemColor;
        private Color mFieldColor;

        #endregion

        #region getters

        public Preferences(IScriptingPreferencesManagedModel scriptingModel)
        {
            InitializeComponent();

            mScriptingModel = scriptingModel;

            ReadColors();
            // The model stores the flag as an integer, and only 1 counts as checked.
            ShowScriptsInMenu.IsChecked = (mScriptingModel.ShowScriptsInMenuByDefault() == 1);
        }

        /// <summary>
        /// Refreshes all six working copies and their swatches from the model. The constructor and
        /// Reset both call it.
        /// </summary>
        private void ReadColors()
        {
            // these are used to edit and record color changes before
            // they get written to the preferences file upon OK
            mControlColor = mScriptingModel.GetColor(ColorType.kControlColor);
            mDisabledColor = mScriptingModel.GetColor(ColorType.kDisabledColor);
            mIncompatibleColor = mScriptingModel.GetColor(ColorType.kIncompatibleColor);
            mCommentColor = mScriptingModel.GetColor(ColorType.kCommentColor);
            mProblemColor = mScriptingModel.GetColor(ColorType.kProblemColor);
            mFieldColor = mScriptingModel.GetColor(ColorType.kFieldColor);

            colorWellControl.Fill = new SolidColorBrush(mControlColor);
            colorWellDisabled.Fill = new SolidColorBrush(mDisabledColor);
            colorWellIncompatible.Fill = new SolidColorBrush(mIncompatibleColor);
            colorWellComment.Fill = new SolidColorBrush(mCommentColor);
            colorWellProblem.Fill = new SolidColorBrush(mProblemColor);
            colorWellField.Fill = new SolidColorBrush(mFieldColor);
        }

        #endregion

        #region event handlers

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // All six colors are written even if they are unchanged, and SaveColors persists them
            // before the menu flag is stored.
            mScriptingModel.SetColor(ColorType.kControlColor, mControlColor);
            mScriptingModel.SetColor(ColorType.kDisabledColor, mDisabledColor);
            mScriptingModel.SetColor(ColorType.kIncompatibleColor, mIncompatibleColor);
            mScriptingModel.SetColor(ColorType.kCommentColor, mCommentColor);
            mScriptingModel.SetColor(ColorType.kProblemColor, mProblemColor);
            mScriptingModel.SetColor(ColorType.kFieldColor, mFieldColor);
			mScriptingModel.SaveColors();
            mScriptingModel.SetShowScriptsInMenuByDefault(ShowScriptsInMenu.IsChecked.Value ? 1 : 0);
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing back, although any Reset done earlier has already changed the
            // model.
            DialogResult = false;
            Close();
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            // The reset applies to the model itself rather than to the working copies, so a later
            // Cancel does not bring the old colors back.
            mScriptingModel.ResetColorsToDefault();
            ReadColors();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.InitWindow(this, noResizing: false, minMenuUI: false);
            // Runs on Loaded, so the model receives this window after it has been initialized.
            mScriptingModel.SetHWNDForSubDialogs(this);
        }

        // launch the color picker for each color well
        private void colorWellControlButton_Click(object sender, RoutedEventArgs e)
        {
            // The picker starts from the current working color. Its result replaces only the
            // working copy and the swatch until OK is pressed.
            mControlColor = mScriptingModel.PickColor(mControlColor);
            colorWellControl.Fill = new SolidColorBrush(mControlColor);
        }

        private void colorWellDisabledButton_Click(object sender, RoutedEventArgs e)
        {
            mDisabledColor = mScriptingModel.PickColor(mDisabledColor);
            colorWellDisabled.Fill = new SolidColorBrush(mDisabledColor);
        }

        private void colorWellIncompatibleButton_Click(object sender, RoutedEventArgs e)
        {
            mIncompatibleColor = mScriptingModel.PickColor(mIncompatibleColor);
            colorWellIncompatible.Fill = new SolidColorBrush(mIncompatibleColor);
        }

        private void colorWellCommentButton_Click(object sender, RoutedEventArgs e)
        {
            mCommentColor = mScriptingModel.PickColor(mCommentColor);
            colorWellComment.Fill = new SolidColorBrush(mCommentColor);
        }

        private void colorWellProblemButton_Click(object sender, RoutedEventArgs e)
        {
            mProblemColor = mScriptingModel.PickColor(mProblemColor);
            colorWellProblem.Fill = new SolidColorBrush(mProblemColor);
        }

        private void colorWellFieldButton_Click(object sender, RoutedEventArgs e)
        {
            mFieldColor = mScriptingModel.PickColor(mFieldColor);
            colorWellField.Fill = new SolidColorBrush(mFieldColor);
        }
        #endregion
    }
}
