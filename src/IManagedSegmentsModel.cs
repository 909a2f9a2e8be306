/*
 * Exposes a segment list's state to a bound UI: the available types, current type and index,
 * count, and whether add, remove and previous/next moves are possible.
 */
using System.Collections.Generic;

// This import enables the event handling.
using System.ComponentModel;

namespace WindowsUI
{
    public interface IManagedSegmentsModel : IManagedNativeResources
    {
        List<SegmentTypeListItemModel> AvailableTypes { get; }
        string NavigatorText { get; }
        SegmentType CurrentType { get; set; }
        int Count { get; }
        int CurrentIndex { get; set; }
        bool CanAddObject { get; }
        bool CanRemoveObject { get; }
        bool HasPreviousNextObject { get; }
        /// <summary>
        /// Declaring PropertyChanged lets a WPF binding observe these properties for changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
