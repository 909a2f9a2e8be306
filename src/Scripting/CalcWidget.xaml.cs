using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Edits a calculation parameter in place: a text box laid over the value in the step editor,
    /// with the calculation's completion list below it, or above it where the screen ends.
    /// Enter or leaving the widget commits the formula, Escape leaves it as it was; the Fabric
    /// checks and stores the value when the widget closes.
    /// </summary>
    public partial class CalcWidget : Window
    {
        private Parameter mParameter;
        private ICalcModel mCalcModel;
        private Fabric mFabric;
        private string mAcceptedText;

        public CalcWidget(Parameter parameter)
        {
            mParameter = parameter;
            mCalcModel = parameter.GetCalcModel();
            InitializeComponent();
            mAcceptedText = parameter.GetValue();
            textBox.Text = mAcceptedText;
            textBox.CaretIndex = textBox.Text.Length;
        }

        public Parameter Parameter
        {
            get { return mParameter; }
        }

        public void SetFabric(Fabric fabric)
        {
            mFabric = fabric;
        }

        /// <summary>
        /// The width the widget takes beyond its text: the text box's margins, border and padding.
        /// </summary>
        public double HorizontalOverhead()
        {
            return textBox.Margin.Left + textBox.Margin.Right
                + textBox.BorderThickness.Left + textBox.BorderThickness.Right
                + textBox.Padding.Left + textBox.Padding.Right;
        }

        /// <summary>
        /// With completionBelow the completion list hangs below the text box; otherwise it sits
        /// above it and the text box is at the bottom of the widget.
        /// </summary>
        public void InvertCompletionUI(bool completionBelow)
        {
            Grid.SetRow(textBox, completionBelow ? 0 : 1);
            Grid.SetRow(calcCompletionGrid, completionBelow ? 1 : 0);
        }

        private void ShowCompletion(ISearchResult[] results, int defaultIndex)
        {
            listBoxMatches.Items.Clear();
            foreach (ISearchResult result in results)
            {
                listBoxMatches.Items.Add(new CalcItem(result, "", false, false, SystemParameters.HighContrast));
            }
            listBoxMatches.SelectedIndex = defaultIndex >= 0 ? defaultIndex : 0;
            listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);
            calcCompletionGrid.Visibility = Visibility.Visible;
        }

        private void HideCompletion()
        {
            calcCompletionGrid.Visibility = Visibility.Hidden;
            listBoxMatches.Items.Clear();
        }

        private void QueryCompletion()
        {
            int defaultIndex;
            string replacementCandidate;
            bool hasIcon;
            ISearchResult[] results = mCalcModel.GetCompletionResults(textBox.Text, textBox.SelectionStart, out defaultIndex, out replacementCandidate, out hasIcon);
            if (results != null && results.Length > 0)
                ShowCompletion(results, defaultIndex);
            else
                HideCompletion();
        }

        /// <summary>
        /// The chosen completion replaces the word being typed; some, such as a function with
        /// arguments, ask for a new completion at once.
        /// </summary>
        private void CommitCompletion()
        {
            int index = listBoxMatches.SelectedIndex;
            HideCompletion();
            string newText;
            int selStart;
            int selLength;
            bool askForChainCompletion;
            mCalcModel.CommitCalcCompletion(index, out newText, out selStart, out selLength, out askForChainCompletion);
            textBox.Text = newText;
            textBox.SelectionStart = selStart;
            textBox.SelectionLength = selLength;
            if (askForChainCompletion)
                QueryCompletion();
        }

        /// <summary>
        /// A formula past the edit box limit is refused and the last accepted text comes back.
        /// Completion is offered where characters were typed at a plain caret.
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox.Text.Length > (int)MaxCalcText.kMaxCalcTextEditBoxLimit)
            {
                if (mCalcModel != null)
                    mCalcModel.HandleTextLengthError();
                textBox.Text = mAcceptedText;
                textBox.CaretIndex = e.Changes.FirstOrDefault().Offset;
                return;
            }
            mAcceptedText = textBox.Text;
            if (mCalcModel == null)
                return;
            if (textBox.SelectionLength == 0 && e.Changes.Count > 0 && e.Changes.FirstOrDefault().AddedLength >= 1)
                QueryCompletion();
            else
                HideCompletion();
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool completing = calcCompletionGrid.Visibility == Visibility.Visible && listBoxMatches.Items.Count > 0;
            switch (e.Key)
            {
                case Key.Down:
                    if (completing && listBoxMatches.SelectedIndex < listBoxMatches.Items.Count - 1)
                    {
                        listBoxMatches.SelectedIndex += 1;
                        listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);
                    }
                    e.Handled = completing;
                    break;
                case Key.Up:
                    if (completing && listBoxMatches.SelectedIndex > 0)
                    {
                        listBoxMatches.SelectedIndex -= 1;
                        listBoxMatches.ScrollIntoView(listBoxMatches.SelectedItem);
                    }
                    e.Handled = completing;
                    break;
                case Key.Return:
                    e.Handled = true;
                    if (completing)
                        CommitCompletion();
                    else if (mFabric.CloseCalcWidget(true))
                        mFabric.TabToParameterWithID(mParameter.GetIScriptStepParameter().GetID());
                    break;
                case Key.Tab:
                    e.Handled = true;
                    if (completing)
                        CommitCompletion();
                    else if (mFabric.CloseCalcWidget(true))
                    {
                        mFabric.TabToParameterWithID(mParameter.GetIScriptStepParameter().GetID());
                        mFabric.MoveTab((Keyboard.Modifiers & ModifierKeys.Shift) == 0);
                    }
                    break;
                case Key.Escape:
                    e.Handled = true;
                    if (completing)
                        HideCompletion();
                    else
                        mFabric.CloseCalcWidget(false);
                    break;
            }
        }

        private void listBoxMatches_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listBoxMatches.SelectedItem != null)
            {
                CommitCompletion();
                textBox.Focus();
            }
        }

        /// <summary>
        /// Clicking elsewhere commits, once the click has been handled.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (mFabric != null && IsVisible && !IsActive)
                    mFabric.CloseCalcWidget(true);
            }));
        }
    }
}
