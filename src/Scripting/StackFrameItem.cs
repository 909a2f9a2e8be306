/*
 * Wraps one call-stack frame for display. Its text, type and active flag are copied when it is
 * built, while the tooltip is read from the frame on each request. The row width is passed in
 * through SetItemWidth, which raises a TextWidth change so the bound text resizes with the row.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WindowsUI.Scripting
{
    internal class StackFrameItem : INotifyPropertyChanged
    {
        public StackFrameItem(IStackFrame frame)
        {
            mDisplayString = frame.GetDisplayString();
            mType = frame.GetStackFrameType();
            mIsActive = frame.IsActive();
            mFrame = frame;
        }

        public string DisplayString
        {
            get { return mDisplayString; }
        }

        public void SetItemWidth(double newWidth)
        {
            mItemWidth = newWidth;
            OnPropertyChanged("TextWidth");
        }

        public double TextWidth
        {
            get
            {
                // The text gets the row width less 20, never going below 0: a row 150 wide gives
                // 130, and a row 15 wide gives 0.
                return mItemWidth < kMinimumItemWidthAdjustment ? 0 : mItemWidth - kMinimumItemWidthAdjustment;
            }
        }

        public string TextTooltip
        {
            get { return mFrame.GetTooltipString(); }
        }

        public bool IsActive
        {
            get { return mIsActive; }
        }

        public Image Icon
        {
            get
            {
                // A new image is built on each read. Only script frames get a picture; every other
                // frame type returns an empty 16 by 16 image.
                var i = new Image();
                i.Width = 16;
                i.Height = 16;
                switch (mType)
                {
                    case StackFrameType.kScript:
                        i.Source = new BitmapImage(new System.Uri("/WindowsUI;component/Scripting/Icons/scriptWin.png", System.UriKind.Relative));
                        break;
                }
                return i;
            }
        }

        public Image ExecutionPointerIcon
        {
            get
            {
                var i = new Image();
                i.Width = 8;
                i.Height = 8;
                // The pointer is drawn only for the active frame. Inactive frames get an empty 8
                // by 8 image that still takes up its space.
                if (mIsActive)
                {
                    i.Source = new BitmapImage(new System.Uri("/WindowsUI;component/Scripting/Icons/CallStackExecPointer.png", System.UriKind.Relative));
                }
                return i;
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string mDisplayString;
        private StackFrameType mType;
        private bool mIsActive;
        private double mItemWidth;
        private const double kMinimumItemWidthAdjustment = 20;
        private IStackFrame mFrame;
    }
}
