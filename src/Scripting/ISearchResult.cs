/*
 * Declares a search result carrying uint id, type, object-type and data-type codes, text fields, a
 * native-sized nint referenced object and colored text runs.
 */
using System;
using System.Drawing;

namespace WindowsUI.Scripting
{
    public interface ISearchResult
    {
        uint GetID();
        uint GetType();
        string GetName();
        string GetPrototype();
        string GetDescription();
        string GetCategory();
        string GetTooltip();
        string GetWordList();
        bool IsExternal();
        bool IsCustom();
        uint GetObjectType();
        uint GetDataType();
        nint GetReferencedObject();
        ITextRun[] GetTextRunList(bool forPrototype);
        /// <summary>
        /// Arrays from GetTextRunList have a matching Dispose_TextRunList that takes them back.
        /// </summary>
        void Dispose_TextRunList(ITextRun[] clearThis);
        WindowsUI.Scripting.CalcCompletionType GetIconType();
        WindowsUI.Scripting.IScriptStep GetReferencedObjectAsIScriptStep();
    }

    public interface ITextRun
    {
        System.Windows.Media.Color GetColor();
        int GetLength();
    }
}
