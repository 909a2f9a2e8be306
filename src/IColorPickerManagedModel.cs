using System.Windows;

namespace WindowsUI
{
    /// <summary>
    ///  C# interface to wrap the internal C++ ColorPickerModel.
    /// </summary>
    public interface IColorPickerManagedModel
    {
        // These functions correspond to the methods on the internal ColorPickerModel.
        int GetCurrentColor();
        /// <summary>
        /// Colors are carried as plain ints.
        /// </summary>
        void SetCurrentColor(int color);
        int GetThemeColor(int row, int col);
        void SetThemeColor(int row, int col, int color);
        /// <summary>
        /// Moves a theme color column; returns whether the move happened.
        /// </summary>
        bool MoveThemeColor(int colFrom, int colTo);
        int GetStandardColor(int row, int col);
        bool IsNoneChecked();
        void SetNoneChecked(bool check);
        bool IsTransparentColorSupported();
        int GetColorPickerUIMode();
        void GoBackToParentWindow();
        void GetOwnerScreenRect(ref Rect rc);
        void ShowSystemColorPicker();
        void GetTooltipString(int index, ref string textString);
        void CloseWindow();
        /// <summary>
        /// Records that the picker was dismissed by choosing a color, as opposed to being
        /// cancelled.
        /// </summary>
        void SetDismissedBySelectingColor(bool value);
    };
}
