/*
 * One row of the transfer dialog's list. Only the checked flag raises PropertyChanged, so bound
 * check boxes follow its changes and not changes to the names.
 */
namespace WindowsUI 
{
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    public class FieldInfoItem: INotifyPropertyChanged
    {
	    private bool mbChecked = false;

        public int ID { get; set; }
        public bool bChecked 
        { 
            get
            {
                return mbChecked;
            }
            set
            {
                mbChecked = value ;
                OnPropertyChanged("bChecked");
            }
        }
	    public string FieldName { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Joins field and table: "Photo" and "Items" give "Photo , Items". Assigning to it changes
        /// nothing.
        /// </summary>
        public string AccessabilityText { get
        {
            return FieldName + " , " + TableName;
        }
        set
        {
        }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first keeps an unsubscribe between the null check and the call
            // from causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
       }
    }
}
