/*
 * Holds a theme's name and selection flag for data binding, where only IsSelected notifies
 * listeners of changes.
 */
using System.ComponentModel;

namespace WindowsUI
{
    public class ThemeInfo : INotifyPropertyChanged
    {
        public string Name { get; set; }
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // This is raised on every set, even when the new value equals the old one.
                OnPropertyChanged("IsSelected");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string info)
        {
            // The delegate is read once and invoked only if non-null, so nothing is raised when no
            // listener is attached.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
