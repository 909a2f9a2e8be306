/*
 * Declares the model behind a layout-creation dialog. It covers the layout name, type, view style,
 * orientation, base table and custom dimensions, plus a validation check and an error display.
 */
using System;
using WindowsUI.Scripting;

namespace WindowsUI
{
    public interface ILayoutBuilderModel
    {
        string GetLayoutName();
        void   SetLayoutName(string name);
        int  GetLayoutType();
        void SetLayoutType(int type);
        void SetLayoutViewStyle(int style);
        int GetOrientation();
        void SetOrientation(int orientation);
        void GetListOfTables(out string[] tablesList);
        int GetTableIndex();
        /// <summary>
        /// index refers to a position in the array returned by GetListOfTables.
        /// </summary>
        bool TableNameSelectionChanged(int index);
        short GetCustomHeight();
        /// <summary>
        /// Custom sizes are Int16, so values are limited to the range -32768 to 32767.
        /// </summary>
        void SetCustomHeight(Int16 height);
        short GetCustomWidth();
        void SetCustomWidth(Int16 width);
        bool ShouldValidate();
        void ShowErrorMessage();
    }
}
