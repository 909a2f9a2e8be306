using System;
using System.Collections.Generic;
using System.Windows;

namespace WindowsUI.Example
{
    /// <summary>
    /// The host's services. A real host reads its string tables, help and window; here the string
    /// ids stand for the strings, help is a message box and there is no main window.
    /// </summary>
    class HostServices : AppServices
    {
        private readonly Dictionary<int, int[]> mPositions = new Dictionary<int, int[]>();

        public string GetAppRegistryKey() { return @"Software\WindowsUI Example"; }
        public string GetLocalizedDBString(DBStringIDs id) { return id.ToString(); }
        public string GetLocalizedFMString(FMStringIDs id) { return id.ToString(); }
        public void OpenFMHelpFor(FMStringIDs id) { MessageBox.Show("Help topic: " + id); }
        public void Log(string str) { Console.WriteLine(str); }

        public bool GetDialogPosition(int dialogID, ref int left, ref int top, ref int right, ref int bottom)
        {
            if (!mPositions.TryGetValue(dialogID, out int[] p))
                return false;
            left = p[0]; top = p[1]; right = p[2]; bottom = p[3];
            return true;
        }

        public void AddOrUpdateDialogPosition(int dialogID, int left, int top, int right, int bottom)
        {
            mPositions[dialogID] = new[] { left, top, right, bottom };
        }

        public IntPtr GetMainWndHwnd() { return IntPtr.Zero; }
        public bool IsClosingDialog() { return false; }
        public void WillCloseModalWindow() { }
    }

    /// <summary>
    /// The model of the custom font size dialog: a size kept in range, taken on commit.
    /// </summary>
    class FontSizeModel : ICustomFontSizeManagedModelWrapper
    {
        public int Size = 12;
        private int mPending = 12;

        public int GetMinCustomSize() { return 1; }
        public int GetMaxCustomSize() { return 1638; }
        public int GetFontSize() { return Size; }

        public bool SetFontSize(int theSize)
        {
            if (theSize < GetMinCustomSize() || theSize > GetMaxCustomSize())
                return false;
            mPending = theSize;
            return true;
        }

        public void CommitChanges() { Size = mPending; }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application app = new Application();
            FMWindow.appKeyGetter = new HostServices();
            FontSizeModel model = new FontSizeModel();
            // Shown twice: the second time opens where the first was left.
            for (int i = 0; i < 2; i++)
            {
                new CustomFontSizeWPFWindow(model).ShowDialog();
                MessageBox.Show("Font size: " + model.Size + " pt");
            }
        }
    }
}
