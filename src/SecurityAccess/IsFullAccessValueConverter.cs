namespace WindowsUI.SecurityAccess
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Converts the PrivilegeSet property to and from a boolean telling whether it is the full access privilege set.
    /// </summary>
    internal class IsFullAccessValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts the provided PrivilegeSet to whether it is the full access privilege set.
        /// </summary>
        /// <param name="value">The PrivilegeSet property.</param>
        /// <param name="targetType">This parameter is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">This parameter is not used.</param>
        /// <returns>True if the PrivilegeSet is the full access privilege set.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string source = value as string;
            // Compares the value with the localized full-access string, so the result depends on
            // the current language's text.
            string fullAccess = Strings.GetLocalizedDBString(DBStringIDs.kPrivsFullAccessStrID);

            return source == fullAccess;
        }

        /// <summary>
        /// Converts the provided boolean to the PrivilegeSet value to set in the Access Control List owner.
        /// </summary>
        /// <param name="value">Whether full access is chosen.</param>
        /// <param name="targetType">This parameter is not used.</param>
        /// <param name="parameter">This parameter is not used.</param>
        /// <param name="culture">This parameter is not used.</param>
        /// <returns>The PrivilegeSet to be set in the Access Control List owner.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? source = value as bool?;
            // False, null or a non-boolean value all map to an empty privilege set.
            if (source != null && (bool)source)
            {
                return Strings.GetLocalizedDBString(DBStringIDs.kPrivsFullAccessStrID);
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
