namespace WindowsUI
{
    public interface IManagedSegmentsController : IManagedNativeResources
    {
        /// <summary>
        /// Inserts a segment into the windows based palette container before the segment indexed by index.
        /// </summary>
        void InsertSegmentAtIndex(int index, SegmentType type);

        /// <summary>
        /// Appends a segment into the windows based palette container at the end.
        /// </summary>
        void AppendSegment(SegmentType type);

        /// <summary>
        /// Removes a segment at the actual index.  If the segment is found, the segment is removed.
        /// </summary>
        void RemoveSegmentAtIndex(int index);
        /// <summary>
        /// Acts on whichever segment is current.
        /// </summary>
        void RemoveCurrentSegment();

        /// <summary>
        /// Goes to the specified target segment, making it visible.
        /// </summary>
        void GoToSegmentIndex(int index);

        /// <summary>
        /// Goes to the tab relative to the current tab, e.g. Tab - 1, Tab + 1, etc. If the argument is out of the tab
        /// index range, creates another start or end tab, so long as the argument is immediately around the
        /// range of tabs.
        /// </summary>
        void GoToSegmentRelativeCurrent(int delta);

        /// <summary>
        /// Notifications that current state changed.
        /// </summary>
        void OnCurrentSegmentIndexChanged();
        void OnCurrentButtonTypeChanged();

        /// <summary>
        /// Changes the segment type at a given position without moving the segment.
        /// </summary>
        void ChangeSegmentTypeAtIndex(int index, SegmentType type);

        void UpdateSelectionManager();

    }
}
