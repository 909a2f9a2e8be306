using System.ComponentModel;

namespace WindowsUI
{
    /// <summary>
    /// One parameter row of Perform JavaScript in Web Viewer: its 1-based row number, its
    /// calculation text and whether the mouse is over it. The dialog sets a value and then calls
    /// NotifyPropertyChanged with its name.
    /// </summary>
    public class ListViewData : INotifyPropertyChanged
    {
        public ListViewData(int row, string parameter)
        {
            Row = row;
            Parameter = parameter;
        }

        public int Row { get; set; }
        public bool Hovered { get; set; }
        public string Parameter { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
