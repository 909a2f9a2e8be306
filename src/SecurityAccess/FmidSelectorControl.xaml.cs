namespace WindowsUI.SecurityAccess
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for FmidSelectorControl.xaml
    /// </summary>
    public partial class FmidSelectorControl : ContentControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The width of the viewport in the FmidTreeView control.
        /// </summary>
        private double fmidTreeViewportWidth;

        /// <summary>
        /// The adorner representing a check mark.
        /// </summary>
        private CheckMarkAdorner checkMarkAdorner;

        /// <summary>
        /// Initializes a new instance of the FmidSelectorControl class.
        /// </summary>
        /// <param name="popoverModel">The popover model that manages this control..</param>
        public FmidSelectorControl(IPopoverManagedModel popoverModel)
        {
            if (popoverModel == null)
            {
                throw new ArgumentNullException("popoverModel");
            }

            // Only an FmidSelectorModel is accepted, even though the parameter is typed as the
            // interface; any other model throws here.
            this.FmidSelectorModel = popoverModel as FmidSelectorModel ?? throw new ArgumentException("popoverModel must be of type FmidSelectorModel.", "popoverModel");

            this.CategoriesCollection = new System.Collections.ObjectModel.ObservableCollection<FmidSelectorCategory>();
            this.Categories = new System.Collections.ObjectModel.ReadOnlyObservableCollection<FmidSelectorCategory>(this.CategoriesCollection);
            // The categories must exist before the XAML binds to Categories, and the tree view
            // must exist before it is populated.
            this.InitializeComponent();
            this.InitializeFmidTreeView();
        }

        /// <summary>
        /// INotifyPropertyChanged implementation. Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the models model.
        /// </summary>
        private FmidSelectorModel FmidSelectorModel { get; set; }

        /// <summary>
        /// Gets a collection of the FmidSelectorCategories.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<FmidSelectorCategory> Categories { get; private set; }

        /// <summary>
        /// Gets a collection of the FmidSelectorCategories.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<FmidSelectorCategory> CategoriesCollection { get; set; }

        /// <summary>
        /// Gets the FmidSelectorCategory belonging to the group of the currently selected user (if there is one).
        /// </summary>
        private FmidSelectorCategory CategoryContainingSelection { get; set; }

        /// <summary>
        /// Gets the maximum width that secutity principals can be rendered to display. This will prevent
        /// horizontal scrolling in the event that a security principal is too big (due to nested tree views).
        /// </summary>
        public double SelectableItemWidth
        {
            get
            {
                // Subtracts the indentation of nested items from the viewport width so long names
                // trim rather than scroll. For example, a 300 viewport gives 262; the result is
                // clamped at 0 for narrow viewports.
                return Math.Max(0, this.fmidTreeViewportWidth - (double)this.Resources["ItemHeaderMargin"]);
            }
        }

        #region Event Handlers

        /// <summary>
        /// An event handler called when the text of the search box changes.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void SearchBox_TextChanged(object sender, EventArgs e)
        {
            if (this.FmidSelectorModel == null)
            {
                return;
            }

            // The search box shows how many users and groups match the text, over all categories.
            int resultCount = 0;
            foreach (FmidSelectorCategory category in this.Categories)
            {
                // Setting the filter resets each category's cached members, so HasMembers on the
                // next line queries the model with the new text.
                category.SearchFilterQuery = this.SearchBox.Text;

                // Categories are only expanded here, never collapsed, so clearing the search
                // leaves them as they were.
                if (this.SearchBox.HasText && category.HasMembers)
                {
                    category.IsExpanded = true;
                    resultCount += category.Members.Count;
                }
            }
            this.SearchBox.ResultCount = resultCount;
        }

        /// <summary>
        /// An event handler called when the left mouse button is clicked over top of a security principal. This function only exists
        /// to support the case of double-clicking, since the button single mouse clicks will be handled by the buttons.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">Event parameters.</param>
        private void SecurityPrincipalItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem item)
            {
                if (item.DataContext is FmidSecurityPrincipal selection)
                {
                    e.Handled = this.TryCommit(selection);
                }
            }
        }

        /// <summary>
        /// An event handler called when the user clicks on any part of a group item EXCEPT for the select group button.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">Event parameters.</param>
        private void FmidGroupExpanderButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button expanderButton)
            {
                if (expanderButton.DataContext is FmidGroup group)
                {
                    // Marking the click handled keeps it from selecting or toggling the
                    // TreeViewItem underneath.
                    group.IsExpanded = !group.IsExpanded;
                    e.Handled = true;
                    this.Focus();
                }
            }
        }

        /// <summary>
        /// Called whenever the scroll position or size of the viewport changes.
        /// </summary>
        private void FmidTreeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The new width is broadcast so every item template bound to SelectableItemWidth
            // resizes as the viewport changes.
            this.fmidTreeViewportWidth = e.ViewportWidth;

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectableItemWidth"));
            }
        }
        #endregion

        /// <summary>
        /// Populates the treeview with the FmidCategories and registers event handlers on the treeview container generator.
        /// </summary>
        private void InitializeFmidTreeView()
        {
            // Subscribed before any categories are added, so container generation for the selected
            // category is observed from the start.
            FmidTreeView.ItemContainerGenerator.StatusChanged += this.CategoryItemContainerGenerator_StatusChanged;

            FmidSecurityPrincipal currentSelection = this.FmidSelectorModel?.PreviousSelection;
            bool hasExpandedCategory = false; // don't expand more than one category!
            // When the entry's display name parses as an email address, it is taken as a user, so
            // user categories are preferred over group categories for default expansion.
            bool isPossibleEmailAddress = this.IsPossibleEmailAddress(this.FmidSelectorModel?.AccessControlEntry?.DisplayName);

            // Create categories.
            foreach (bool isGroup in new bool[] { true, false })
            {
                foreach (bool isExternal in new bool[] { true, false })
                {
                    FmidSelectorCategory category = new FmidSelectorCategory(isGroup, isExternal, this.GetCategoryHeaderText(isGroup, isExternal), this.FmidSelectorModel.SecurityAccessModel);
                    this.CategoriesCollection.Add(category);
                    
                    // With an existing selection, the category whose group/external kind matches
                    // it is expanded. Without one, only the first non-empty category of the
                    // preferred kind is expanded. Reading Members here queries the model for each
                    // category.
                    if ((currentSelection != null && isGroup == currentSelection is FmidGroup && isExternal == currentSelection.IsExternalIdp) ||
                        (currentSelection == null && !hasExpandedCategory && category.Members.Count > 0 && isGroup != isPossibleEmailAddress))
                    {
                        category.IsExpanded = true;
                        hasExpandedCategory = true;
                        this.CategoryContainingSelection = category;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the header text for the category with the provided group and external flags.
        /// </summary>
        /// <param name="isGroup">Whether or not the category is a group category.</param>
        /// <param name="isExternal">Whether or not the category is an external category.</param>
        /// <returns>The header text for the category with the provided group and external flags.</returns>
        private string GetCategoryHeaderText(bool isGroup, bool isExternal)
        {
            if (isGroup)
            {
                if (isExternal)
                {
                    return this.Resources["ExternalGroupHeader"] as string;
                }
                else
                {
                    return this.Resources["GroupHeader"] as string;
                }
            }
            else // user category
            {
                if (isExternal)
                {
                    return this.Resources["ExternalUserHeader"] as string;
                }
                else
                {
                    return this.Resources["UserHeader"] as string;
                }
            }
        }

        /// <summary>
        /// Returns the visual representation of the category containing the currently selected security principal.
        /// </summary>
        /// <returns>The visual representation of the category containing the currently selected security principal.</returns>
        private TreeViewItem GetCategoryItemContainingSelection()
        {
            if (this.CategoryContainingSelection == null)
            {
                return null;
            }

            // Returns null until the tree has generated the category's container.
            return this.FmidTreeView.ItemContainerGenerator.ContainerFromItem(this.CategoryContainingSelection) as TreeViewItem;
        }

        /// <summary>
        /// Tests if the string is theoretically a part of an email address.
        /// </summary>
        /// <returns>true if the string could be part of an email address.</returns>
        private bool IsPossibleEmailAddress(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            try
            {
                // MailAddress accepts forms such as a display name followed by an address;
                // requiring Address to equal the input rejects those.
                var addr = new System.Net.Mail.MailAddress(s);
                return addr.Address == s;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Verifies that the selection is not null and attempts to commit it if it is. Returns true if the
        /// commit succeeded.
        /// </summary>
        /// <param name="selection">The potential selection.</param>
        /// <returns>True if the commit succeeded.</returns>
        private bool TryCommit(FmidSecurityPrincipal selection)
        {
            if (selection == null)
            {
                return false;
            }

            // The group check comes first because every FmidGroup is also an
            // FmidSecurityPrincipal.
            if (selection is FmidGroup group)
            {
                this.FmidSelectorModel.SelectFmidGroup(group, this);
                return true;
            }
            else
            {
                this.FmidSelectorModel.SelectFmidUser(selection, this);
                return true;
            }
        }

        /// <summary>
        /// An event handler called when a TreeViewItem containing a category is generated.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void CategoryItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (this.CategoryContainingSelection == null)
            {
                return;
            }

            if (sender is ItemContainerGenerator generator)
            {
                if (generator.Status == GeneratorStatus.ContainersGenerated)
                {
                    // Hooks the member generator of the selected category so the check mark can be
                    // drawn once its member items exist.
                    if (generator.ContainerFromItem(this.CategoryContainingSelection) is TreeViewItem categoryContainingSelection)
                    {
                        categoryContainingSelection.ItemContainerGenerator.StatusChanged += this.MemberItemContainerGenerator_StatusChanged;
                    }
                }
            }
        }

        /// <summary>
        /// An event handler called when a TreeViewItem containing a category member is generated.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void MemberItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (sender is ItemContainerGenerator generator)
            {
                if (generator.Status == GeneratorStatus.ContainersGenerated)
                {
                    // Members may be generated after the category is expanded, so the check mark
                    // is drawn from here as well as from the Expanded handler.
                    this.SetCheckMark(true);
                }
            }
        }

        /// <summary>
        /// Called when the user expands a category.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void CategoryItem_Expanded(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem expandedItem)
            {
                TreeViewItem categoryItemContainingSelection = this.GetCategoryItemContainingSelection();
                if (expandedItem == categoryItemContainingSelection)
                {
                    this.SetCheckMark(true);
                }
            }
        }

        /// <summary>
        /// Called when the user collapses a category.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void CategoryItem_Collapsed(object sender, RoutedEventArgs e)
        {
            if (sender is TreeViewItem collapsedItem)
            {
                TreeViewItem categoryItemContainingSelection = this.GetCategoryItemContainingSelection();
                if (collapsedItem == categoryItemContainingSelection)
                {
                    this.SetCheckMark(false);
                }
            }
        }

        /// <summary>
        /// Shows or hides the check mark indicating that a security principal is selected, depending on the value of
        /// isVisible.
        /// </summary>
        /// <param name="isVisible">True if the check mark should be visible.</param>
        private void SetCheckMark(bool isVisible)
        {
            TreeViewItem categoryItemContainingSelection = this.GetCategoryItemContainingSelection();
            if (categoryItemContainingSelection == null)
            {
                return;
            }

            // Looked up by equality, that is, by identifier, so a fresh principal from the model's
            // query matches the previous selection.
            TreeViewItem itemContainingSelection = categoryItemContainingSelection.ItemContainerGenerator.ContainerFromItem(this.FmidSelectorModel?.PreviousSelection) as TreeViewItem;
            if (itemContainingSelection != null)
            {
                if (isVisible)
                {
                    this.DrawCheckMark(itemContainingSelection);
                }
                else
                {
                    this.EraseCheckMark(itemContainingSelection);
                }
            }
        }

        /// <summary>
        /// Draws the check mark showing that the specified item contains the previously selected security principal.
        /// </summary>
        /// <param name="item">The item to adorn.</param>
        private void DrawCheckMark(TreeViewItem item)
        {
            // Only one check mark exists at a time; drawing on a new item first removes it from
            // the old one.
            if (this.checkMarkAdorner != null)
            {
                if (item == this.checkMarkAdorner.AdornedElement)
                {
                    return; // Already drawn.
                }

                this.EraseCheckMark(this.checkMarkAdorner.AdornedElement);
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(item);
            this.checkMarkAdorner = new CheckMarkAdorner(item);
            layer.Add(this.checkMarkAdorner);
            // Scrolls the previously chosen entry into view when the popover opens.
            item.BringIntoView();
        }

        /// <summary>
        /// Erases the check mark showing that the specified item contains the previously selected security principal.
        /// </summary>
        /// <param name="item">The item to stop adorning.</param>
        private void EraseCheckMark(UIElement item)
        {
            AdornerLayer.GetAdornerLayer(item)?.Remove(this.checkMarkAdorner);
            this.checkMarkAdorner = null;
        }

        /// <summary>
        /// An event handler which determines if the close command should be permitted based on a number of factors.
        /// </summary>
        /// <param name="sender">The object which triggered the event.</param>
        /// <param name="e">Event parameters.</param>
        private void CloseCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enter closes only when something is selected; category headers are selected items
            // too, but TryCommit rejects them because they are not principals.
            e.CanExecute = this.FmidTreeView.SelectedItem != null;
        }

        /// <summary>
        /// An event handler which commits the selected value when the user presses enter.
        /// </summary>
        /// <param name="sender">The object which triggered the event.</param>
        /// <param name="e">Event parameters.</param>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FmidSecurityPrincipal selection = this.FmidTreeView.SelectedItem as FmidSecurityPrincipal;
            e.Handled = this.TryCommit(selection);
        }
    }
}
