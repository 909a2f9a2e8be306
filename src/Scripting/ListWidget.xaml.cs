using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// The choices of a list parameter, dropped over its value in the step editor. A click or
    /// Enter makes the choice; Escape or leaving the list keeps the value.
    /// </summary>
    public partial class ListWidget : Window
    {
        private Parameter mParameter;
        private Fabric mFabric;

        public ListWidget(Parameter parameter)
        {
            mParameter = parameter;
            InitializeComponent();
            int current = parameter.GetListIndex();
            foreach (IScriptStepParameter choice in parameter.GetParameters())
            {
                if (choice.GetParameterType() == ParameterType.kSeparator)
                {
                    list.Items.Add(new Separator());
                    continue;
                }
                // Tag holds the choice's list index rather than its position, because separators
                // shift positions.
                ListBoxItem item = new ListBoxItem { Content = choice.GetValue(), Tag = choice.GetListIndex() };
                list.Items.Add(item);
                if (choice.GetListIndex() == current)
                    list.SelectedItem = item;
            }
        }

        public Parameter Parameter
        {
            get { return mParameter; }
        }

        public void SetFabric(Fabric fabric)
        {
            mFabric = fabric;
        }

        private void Choose()
        {
            ListBoxItem item = list.SelectedItem as ListBoxItem;
            if (item != null)
                mFabric.CloseListWidget((int)item.Tag, true);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ListBoxItem item = list.SelectedItem as ListBoxItem;
            // Falls back to the first container; if that is a separator, the list itself takes
            // focus.
            if (item == null && list.Items.Count > 0)
                item = list.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
            if (item != null)
                Keyboard.Focus(item);
            else
                list.Focus();
        }

        private void list_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                e.Handled = true;
                Choose();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // -1 and false close the list and keep the current value.
                mFabric.CloseListWidget(-1, false);
            }
        }

        private void list_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release over an item chooses; a release on a separator or empty space does
            // nothing.
            if (Common.Helper.FindVisualAncestor<ListBoxItem>(e.OriginalSource as DependencyObject) != null)
                Choose();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Runs after the deactivation event. It skips the close if the window is already
            // hidden or has no fabric.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (mFabric != null && IsVisible)
                    mFabric.CloseListWidget(-1, false);
            }));
        }
    }
}
