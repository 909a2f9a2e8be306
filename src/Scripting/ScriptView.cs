namespace WindowsUI.Scripting
{
    /// <summary>
    /// One tab's view of a host script: wraps the host's IScriptView and keeps what the tab
    /// restores when it is shown again, its step selection, scroll offset and label.
    /// </summary>
    public class ScriptView
    {
        private IScriptView mScriptView;
        private Selection mSelection = new Selection();

        /// <summary>
        /// The callers hand in their workspace, null in the debugger; the view needs nothing from it.
        /// </summary>
        public ScriptView(IScriptView scriptView, EditWorkspace workspace)
        {
            mScriptView = scriptView;
            IScript script = scriptView.GetScript();
            TabName = script != null ? script.GetName() : string.Empty;
        }

        /// <summary>
        /// The host's key of the view; two wrappers of the same view have the same key.
        /// </summary>
        public string Key
        {
            get { return mScriptView.GetKey(); }
        }

        public string TabName { get; set; }

        public Selection Selection
        {
            get { return mSelection; }
        }

        public double VerticalOffset { get; set; }

        public IScriptView GetScriptView()
        {
            return mScriptView;
        }

        public IScript GetScript()
        {
            return mScriptView.GetScript();
        }

        public CompatibilityType GetCompatibility()
        {
            return mScriptView.GetCompatibility();
        }

        public void SetCompatibility(CompatibilityType type)
        {
            mScriptView.SetCompatibility(type);
        }

        /// <summary>
        /// Renames the script; the tab label follows only when the host accepts the name.
        /// </summary>
        public bool SetName(string name)
        {
            if (!mScriptView.SetName(name))
                return false;
            TabName = name;
            return true;
        }

        public ISearchResult[] GetListOfSortedSteps(string text)
        {
            return mScriptView.GetListOfSortedSteps(text);
        }

        public ISearchResult[] GetListOfStepsByCategory(string text, string category)
        {
            return mScriptView.GetListOfStepsByCategory(text, category);
        }
    }
}
