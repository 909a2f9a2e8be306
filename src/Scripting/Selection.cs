using System.Collections.Generic;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// The selected step indexes of a script, kept in ascending order without repeats, so the first
    /// item is the topmost step and the last item the bottommost one.
    /// </summary>
    public class Selection : ISelection
    {
        private List<short> mItems = new List<short>();

        public void Add(short index)
        {
            int position = mItems.BinarySearch(index);
            if (position < 0)
                mItems.Insert(~position, index);
        }

        public void Clear()
        {
            mItems.Clear();
        }

        public short[] GetItems()
        {
            return mItems.ToArray();
        }

        public short GetCount()
        {
            return (short)mItems.Count;
        }

        /// <summary>
        /// The highest selected index, or -1 when nothing is selected.
        /// </summary>
        public short GetLastIndex()
        {
            return mItems.Count == 0 ? (short)-1 : mItems[mItems.Count - 1];
        }
    }
}
