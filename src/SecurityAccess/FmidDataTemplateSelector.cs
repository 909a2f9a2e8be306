/*
 * Chooses a WPF DataTemplate for each item in the selector tree by looking up a named resource
 * from the container element. Categories get a group or user header template depending on IsGroup.
 * Groups get an expandable or non-expandable template depending on CanExpand, and other security
 * principals share the non-expandable template. Any other item, or a container that is not a
 * FrameworkElement, falls back to the base selector.
 */
namespace WindowsUI.SecurityAccess
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Selects the appropriate DataTemplate to use when rendering an item in the FMiD Selector.
    /// </summary>
    public class FmidDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Selects the DataTemplate suitable for rendering the provided item.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // FindResource searches the element tree and then application resources, and throws if
            // a key is missing.
            FrameworkElement containerElement = container as FrameworkElement;
            if (containerElement != null)
            {
                FmidSelectorCategory category = item as FmidSelectorCategory;
                if (category != null)
                {
                    if (category.IsGroup)
                    {
                        return containerElement.FindResource("GroupCategoryHeaderTemplate") as DataTemplate;
                    }
                    else // User category
                    {
                        return containerElement.FindResource("UserCategoryHeaderTemplate") as DataTemplate;
                    }
                }

                // FmidGroup derives from FmidSecurityPrincipal, so this check must come before the
                // principal check below, or groups would get the non-expandable template.
                FmidGroup group = item as FmidGroup;
                if (group != null)
                {
                    if (group.CanExpand)
                    {
                        return containerElement.FindResource("ExpandableGroupItemTemplate") as DataTemplate;
                    }
                    else
                    {
                        return containerElement.FindResource("NonExpandableItemTemplate") as DataTemplate;
                    }
                }

                if (item is FmidSecurityPrincipal)
                {
                    return containerElement.FindResource("NonExpandableItemTemplate") as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
