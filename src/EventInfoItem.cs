using System.ComponentModel;

namespace WindowsUI
{
    /// <summary>
    /// One row of the script trigger list: the event, whether it is checked and enabled, and the
    /// script it runs. Every change is reported, so the row follows the dialog's writes.
    /// </summary>
    public class EventInfoItem : INotifyPropertyChanged
    {
        private int mID;
        private bool mChecked;
        private string mEventName;
        private string mScriptName;
        private bool mEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID
        {
            get { return mID; }
            set { mID = value; Notify(nameof(ID)); }
        }

        public bool bChecked
        {
            get { return mChecked; }
            set { mChecked = value; Notify(nameof(bChecked)); }
        }

        public string EventName
        {
            get { return mEventName; }
            set { mEventName = value; Notify(nameof(EventName)); }
        }

        public string ScriptName
        {
            get { return mScriptName; }
            set { mScriptName = value; Notify(nameof(ScriptName)); }
        }

        public bool isEnabled
        {
            get { return mEnabled; }
            set { mEnabled = value; Notify(nameof(isEnabled)); }
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
