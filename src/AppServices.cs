/*
 * Declares the host services the UI calls for its registry key, localized strings, help, logging,
 * saved dialog bounds keyed by dialog ID, the main window handle and modal-close signalling.
 */
using System;

namespace WindowsUI
{
    public interface AppServices
    {
        string GetAppRegistryKey();
        string GetLocalizedDBString(DBStringIDs id);
        string GetLocalizedFMString(FMStringIDs id);
        void OpenFMHelpFor(FMStringIDs id);
        void Log(string str);

        bool GetDialogPosition(int dialogID, ref int left, ref int top, ref int right, ref int bottom);
        void AddOrUpdateDialogPosition(int dialogID, int left,  int top, int right, int bottom);

        IntPtr GetMainWndHwnd();

        bool IsClosingDialog();

        void WillCloseModalWindow();
    }
}
