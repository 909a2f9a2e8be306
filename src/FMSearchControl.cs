using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    /// A search field: the text box the user types the filter into and the number of results the
    /// owner reports through ResultCount. TextChanged is raised for every change of the text.
    /// </summary>
    public class FMSearchControl : UserControl
    {
        public TextBox searchTextBox;
        private readonly TextBlock mResultLabel;
        private int mResultCount;

        public event EventHandler TextChanged;

        public FMSearchControl()
        {
            searchTextBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            mResultLabel = new TextBlock
            {
                Margin = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = SystemColors.GrayTextBrush,
                IsHitTestVisible = false
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumnSpan(searchTextBox, 2);
            Grid.SetColumn(mResultLabel, 1);
            grid.Children.Add(searchTextBox);
            grid.Children.Add(mResultLabel);
            Content = grid;

            searchTextBox.TextChanged += (sender, e) =>
            {
                UpdateResultState();
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
            UpdateResultState();
        }

        public string Text
        {
            get { return searchTextBox.Text; }
            set { searchTextBox.Text = value ?? ""; }
        }

        public bool HasText
        {
            get { return !string.IsNullOrEmpty(searchTextBox.Text); }
        }

        /// <summary>
        /// The number of matches, shown beside the text while a search is typed.
        /// </summary>
        public int ResultCount
        {
            get { return mResultCount; }
            set
            {
                mResultCount = value;
                UpdateResultState();
            }
        }

        public void SelectAll()
        {
            searchTextBox.Focus();
            searchTextBox.SelectAll();
        }

        private void UpdateResultState()
        {
            mResultLabel.Text = mResultCount.ToString();
            mResultLabel.Visibility = HasText ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
