/*
 * Holds a template group's name, description and whether its help link is shown. The help-link
 * flag is stored as a WPF Visibility, so it can be bound straight to an element's Visibility.
 */
using System.Windows;

namespace WindowsUI.Addon
{
    public class TemplateGroup
    {
        public TemplateGroup(string groupName, string groupDesc, bool showHelpLink)
        {
            this.Name = groupName;
            this.Description = groupDesc;
            this.showHelpLink = showHelpLink? Visibility.Visible: Visibility.Collapsed;
        }

        public override string ToString()
        {
            return Name;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public Visibility showHelpLink { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as TemplateGroup;
            // Equality ignores the help-link visibility, so two groups with the same name and
            // description compare equal and hash alike.
            return other != null && string.Equals(Name, other.Name) && string.Equals(Description, other.Description);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() + Description.GetHashCode();
        }
    }
}
