/*
 * Shows FMListViewRowInfo items in a ListView where each row container takes its enabled and
 * selected state from its item as the container is prepared. Disabled rows are also drawn bold in
 * the system gray text color, and items of any other type keep the default container settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for FMListView.xaml
    /// </summary>
    public partial class FMListView : ListView
    {
        public FMListView() : base()
        {
            InitializeComponent();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ListViewItem list_item = element as ListViewItem;
            if (list_item != null)
            {
                FMListViewRowInfo row = item as FMListViewRowInfo;
                if (row != null)
                {
                    list_item.IsEnabled = row.IsEnabled;

                    if (!list_item.IsEnabled)
                    {
                        list_item.FontWeight = FontWeights.Bold;
                        list_item.Foreground = new SolidColorBrush(SystemColors.GrayTextColor);
                    }

                    // Selection is copied after the enabled state, so a disabled row can still
                    // start out selected.
                    list_item.IsSelected = row.IsSelected;
                }
            }
        }
    }
}
