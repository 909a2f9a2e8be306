/*
 * Collects an add-on's title, description, category, feature list and target device types, passes
 * them to the model and asks it to build the add-on package before closing. Placeholder texts are
 * read from the XAML at construction and restored whenever their field is empty. The create button
 * is enabled only when all three text fields are non-empty and at least one device is marked.
 * Device state lives in mOptimizedMap, which the checkbox handlers toggle instead of reading the
 * checkboxes. The map therefore mirrors them as long as the boxes start unchecked and each handler
 * runs once per state change.
 */
using System.Windows;
using System.Windows.Controls;

using System.Collections.Generic;

namespace WindowsUI.AddonCreation
{
    public partial class AddonCreationDialog : FMWindow
    {
        private const int IDD_ADDONCREATION_DIALOG = 1155;
        private IAddonCreationManagedModel mModel;
        /// <summary>
        /// All three flags start false, matching checkboxes that start unchecked.
        /// </summary>
        private Dictionary<string, bool> mOptimizedMap = new Dictionary<string, bool>{ { kDesktopString, false }, { kTabletString, false }, { kMobileString, false } };

        private const string kDesktopString = "Desktop";
        private const string kTabletString = "Tablet";
        private const string kMobileString = "Mobile";
        private string titlePlaceholderString;
        private string descPlaceholderString;
        private string catPlaceholderString;

        public AddonCreationDialog(IAddonCreationManagedModel model) : base(IDD_ADDONCREATION_DIALOG)
        {
            InitializeComponent();
            // The placeholder elements exist only after InitializeComponent, and their texts are
            // kept here so CheckEmptyFields can restore them after clearing.
            titlePlaceholderString = TitlePlaceholder.Text;
            descPlaceholderString = DescPlaceholder.Text;
            catPlaceholderString = CatPlaceholder.Text;

            mModel = model;
        }

        /// <summary>
        /// Every field is pushed into the model before CreateAddonXMLPackage runs, so the package
        /// is built from the dialog's current values.
        /// </summary>
        private void ExecuteCreateAddon(object sender, System.EventArgs e)
        {
            mModel.setTitle(TitleField.Text);
            mModel.setDesc(DescField.Text);
            mModel.setCategory(CatField.Text);
            mModel.setFeatures(CommaSeparatedStringToArr(FeaturesField.Text));
            mModel.setOptimized(ExtractOptimized());
            mModel.CreateAddonXMLPackage();
            Close();
        }

        private string[] ExtractOptimized()
        {
            // Returns the names of the devices whose flag is true. For example, with Desktop and
            // Mobile marked the result holds "Desktop" and "Mobile".
            List<string> keys = new List<string>(mOptimizedMap.Keys);
            List<string> checkedDevices = new List<string>();

            foreach (var key in keys)
            {
                if (mOptimizedMap[key])
                {
                    checkedDevices.Add(key);
                }
            }
            return checkedDevices.ToArray();
        }

        private void CheckEmptyFields(object sender, RoutedEventArgs e)
        {
            // An empty string hides a placeholder while its field has text.
            TitlePlaceholder.Text = string.IsNullOrEmpty(TitleField.Text) ? titlePlaceholderString : string.Empty;
            DescPlaceholder.Text = string.IsNullOrEmpty(DescField.Text) ? descPlaceholderString : string.Empty;
            CatPlaceholder.Text = string.IsNullOrEmpty(CatField.Text) ? catPlaceholderString : string.Empty;

            UpdateCreateButtonEnabled();
            e.Handled = true;
        }

        private void UpdateCreateButtonEnabled()
        {
            bool isButtonEnabled = !string.IsNullOrEmpty(TitleField.Text) && !string.IsNullOrEmpty(DescField.Text) && !string.IsNullOrEmpty(CatField.Text);

            // Requires at least one device on top of the three filled text fields.
            isButtonEnabled &= (mOptimizedMap[kDesktopString] || mOptimizedMap[kTabletString] || mOptimizedMap[kMobileString]);

            CreateButton.IsEnabled = isButtonEnabled;
        }

        private string[] CommaSeparatedStringToArr(string s)
        {
            // Spaces are neither separators nor trimmed, so "a, b" yields "a" and " b", while
            // "a,,b\na" yields "a", "b", "a" before duplicates are removed.
            char[] delimiterChars = { ',', '\f', '\n' };
            string[] arr = s.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
            return HandleDuplicatesAndInvalidStrings(arr);
        }

        private string[] HandleDuplicatesAndInvalidStrings(string[] arr)
        {
            HashSet<string> seen = new HashSet<string>();
            List<string> result = new List<string>();

            foreach (string item in arr)
            {
                // Duplicates are matched exactly and case-sensitively, so the first occurrence
                // keeps its position and "A" and "a" are both kept.
                if (seen.Add(item))
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        result.Add(item);
                    }
                }
            }

            return result.ToArray();
        }

        private void DesktopCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Each handler flips its flag on both check and uncheck, then re-evaluates the create
            // button.
            mOptimizedMap[kDesktopString] = !mOptimizedMap[kDesktopString];
            UpdateCreateButtonEnabled();
            e.Handled = true;
        }

        private void TabletCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            mOptimizedMap[kTabletString] = !mOptimizedMap[kTabletString];
            UpdateCreateButtonEnabled();
            e.Handled = true;
        }

        private void MobileCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            mOptimizedMap[kMobileString] = !mOptimizedMap[kMobileString];
            UpdateCreateButtonEnabled();
            e.Handled = true;
        }

        private void OnCancel(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
