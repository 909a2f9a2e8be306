
namespace WindowsUI.Scripting
{
    public interface ISelection
    {
        short[] GetItems();
        /// <summary>
        /// Counts are short, matching the short item values.
        /// </summary>
        short GetCount();
    }

    public interface ISelectedNodes
    {
        IScriptNode[] GetItems();
        short GetCount();
    }
}
