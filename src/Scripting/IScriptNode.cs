
namespace WindowsUI.Scripting
{
    public interface IScriptNode
    {
        /// <summary>
        /// A class implementing this with a public int GetType() hides object.GetType(), so the
        /// compiler expects the new modifier. Calls through the interface get the int.
        /// </summary>
        int GetType();
        string GetName();

        bool IsIncludedInMenu();
        bool HasFullAccess();
        bool IsVisibleToSiriShortcut();

        bool HasEditAccess();
        bool IsSelected();
        bool IsDirty();
        bool IsExpanded();
        void Expand();
        void Collapse();

        void IncludeInMenu(bool flag);

        bool StartRename();
        bool EndRename(bool abort); // this is called with abort==false when the control envokes it (the return key has been pressed for instance)
                                    // this is called with abort==true when the model requests it via a call to AbortEdit() in order to 
                                    // save off the name, if it is valid, and then closes the rename UI regardless
                                    // the return value will be logically ANDed with an affirmative response to a pending requestEditText observer notification
        bool Rename(string newName);

        IScriptNode[] GetAllChildren();
    }
}
