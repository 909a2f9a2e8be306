using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// A calc text box that shows PlaceholderText, in gray, while it is empty, e.g. the current
    /// window size when no size calculation is given. The placeholder is only drawn: Text stays
    /// empty.
    /// </summary>
    public class FMCalcTextBoxWithPlaceholder : FMCalcValidationTextBox
    {
        private string mPlaceholderText = "";
        private bool mShowing;
        private Brush mOwnBackground;

        public string PlaceholderText
        {
            get { return mPlaceholderText; }
            set
            {
                mPlaceholderText = value ?? "";
                UpdatePlaceholder();
            }
        }

        /// <summary>
        /// True while the box is empty and so shows its placeholder.
        /// </summary>
        public bool IsPlaceholderActive
        {
            get { return Text.Length == 0 && mPlaceholderText.Length > 0; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdatePlaceholder();
        }

        private void UpdatePlaceholder()
        {
            if (!IsPlaceholderActive)
            {
                if (mShowing)
                    Background = mOwnBackground;
                mShowing = false;
                return;
            }
            if (!mShowing)
                mOwnBackground = Background;
            mShowing = true;

            var label = new TextBlock
            {
                Text = mPlaceholderText,
                Foreground = SystemColors.GrayTextBrush,
                Background = mOwnBackground,
                FontFamily = FontFamily,
                FontSize = FontSize,
                Margin = new Thickness(2, 0, 2, 0)
            };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            label.Arrange(new Rect(label.DesiredSize));
            Background = new VisualBrush(label)
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Center
            };
        }
    }
}
