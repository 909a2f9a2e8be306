using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// A whole-number field with up and down buttons that step the value by one within
    /// MinValue..MaxValue. Typed text is passed on through TextChanged for the owner to check.
    /// The text box and both buttons take the focus; focusing the spinner focuses its text.
    /// </summary>
    public class FMSpinner : UserControl
    {
        private readonly TextBox mTextBox;
        private readonly RepeatButton mUpButton;
        private readonly RepeatButton mDownButton;

        public event TextChangedEventHandler TextChanged;

        public int MinValue { get; set; }
        public int MaxValue { get; set; } = 100;

        public FMSpinner()
        {
            mTextBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            mUpButton = new RepeatButton { Content = "\u25B2", FontSize = 6, Focusable = true };
            mDownButton = new RepeatButton { Content = "\u25BC", FontSize = 6, Focusable = true };

            var buttons = new Grid();
            buttons.RowDefinitions.Add(new RowDefinition());
            buttons.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(mDownButton, 1);
            buttons.Children.Add(mUpButton);
            buttons.Children.Add(mDownButton);

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(mTextBox);
            Content = panel;

            Focusable = true;
            IsTabStop = false;
            mTextBox.TextChanged += (sender, e) => TextChanged?.Invoke(this, e);
            mUpButton.Click += (sender, e) => Step(1);
            mDownButton.Click += (sender, e) => Step(-1);
        }

        public string Text
        {
            get { return mTextBox.Text; }
            set { mTextBox.Text = value ?? ""; }
        }

        /// <summary>
        /// True while the spinner's text has the focus.
        /// </summary>
        public new bool IsFocused
        {
            get { return mTextBox.IsFocused; }
        }

        public RepeatButton GetUpButton()
        {
            return mUpButton;
        }

        public RepeatButton GetDownButton()
        {
            return mDownButton;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                mTextBox.Focus();
        }

        private void Step(int delta)
        {
            int value;
            if (!int.TryParse(Text, out value))
                value = MinValue;
            else
                value += delta;
            if (value < MinValue)
                value = MinValue;
            if (value > MaxValue)
                value = MaxValue;
            Text = value.ToString();
        }
    }
}
