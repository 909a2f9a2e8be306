/*
 * Holds script nodes in the order they are added, duplicates included, and hands them out as a
 * short count and as an array copy.
 */
using System.Collections.Generic;

namespace WindowsUI.Scripting
{
    public class SelectedNodes : ISelectedNodes
    {
        public void Clear()
        {
            mNodes.Clear();
        }

        public void Add(IScriptNode node)
        {
            mNodes.Add(node);
        }

        public short GetCount()
        {
            return (short)mNodes.Count;
        }

        public IScriptNode[] GetItems()
        {
            return mNodes.ToArray();
        }

        private List<IScriptNode> mNodes = new List<IScriptNode>();
    }
}
