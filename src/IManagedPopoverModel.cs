using System.ComponentModel;

using System;


namespace WindowsUI
{
    /// <summary>
    /// The popover's edge and title bar settings.
    /// </summary>
    public interface IManagedPopoverModel : IManagedNativeResources
    {
        PopoverEdge EdgeDirection { get; set; }
        Boolean ShowTitleBar { get; set; }

        /// <summary>
        /// Applies the script triggers configured for the popover.
        /// </summary>
        void SetScriptTriggers();

        // The data model which contains the calc string for validation.
        ICalcValidationWrapper CalcValidationModel { get;  }
        /// <summary>
        /// Bindings listen on this event for property changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
