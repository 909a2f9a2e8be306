/*
 * Holds one field of a source record for data binding: setting fieldText stores the text and
 * raises PropertyChanged, while changes to fieldType raise no notification.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.DataImport
{
    public class SourceFieldInRecord : INotifyPropertyChanged
    {
        private string _fieldText;
        public string fieldText
        {
            get { return _fieldText; }
            set 
            { 
                _fieldText = value;
                // The name passed must match the property's name so that bound controls refresh
                // this value.
                NotifyPropertyChanged("fieldText");
            }
        }
        public int fieldType { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                //PropertyChanged is null till there's a subscriber.
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

}
