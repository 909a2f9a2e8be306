using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsUI
{
    public interface IManagedSegmentedBarModel : IManagedNativeResources, IModelessBase
    {

        /// <summary>
        /// NoChangeSelectedSegmentIndex is a variable used to generate a difference changed event when
        /// a new segment is picked when the selected index doesn't change. 
        /// This variable is used only in the segemented bar UI context.
        /// But since our params are write only. We use this variable to let segmented UI know to update.
        /// When the segment index isn't changing, the index is set to NO CHANGE and then it is immediately
        /// set back to the real value.
        /// </summary>
        bool NoChangeSelectedSegmentIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Bar orientation.
        /// </summary>
        Orientation Orientation
        {
            get;
            set;
        }

        /// <summary>
        /// When the same index is picked again, NoChangeSelectedSegmentIndex is set first so that a
        /// change event still fires.
        /// </summary>
        int SelectedSegmentIndex
        {
            get;
            set;
        }

        // Summary: The segment options should be displayed as objects in WPF.
        List<TableNameEntryButtonBar> SelectSegmentOptions { get; }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        void OnPropertyChanged(string property);

        event PropertyChangedEventHandler PropertyChanged;
    }
}
