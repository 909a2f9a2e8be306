namespace WindowsUI
{
    /// <summary>
    /// The interface for the managed part of the button inspector controller.
    /// 
    /// The design-time model contains the UI (observable) properties, 
    /// which notify the UI about a change in the property through the PropertyChanged event.
    /// 
    /// The controller is responsible for manipulating the data model.
    /// 
    /// The ButtonModel fills an anonymous struct specific to the data controlled by
    /// the ButtonController.  To retrieve the specific type, we must ask the ButtonModel.
    /// The ButtonController is designed this way because different tabs will use different
    /// data, some of which should be shared among tabs. 
    /// </summary>
    /// <remarks>
    /// The ButtonController can be asked for other information about certain properties,
    /// for instance, which glyphs are valid for the selected button.
    ///
    /// Conceptually, the ButtonInspector is a sort of multi-way converter.
    /// 
    /// One of the functions that we expose to the WPF client is the method by which the client
    /// can ask an object which wishes to serve as a Drag and Drop UIElement whether the data in
    /// the IDataObject instance is useful to the object.
    /// 
    /// The button inspector controller will always have a single glyph property.   The property is
    /// a keyed collection of available glyphs, each glyph consisting of a small label (used as a key)
    /// and a list of BitmapFrame objects.   The idea being that a particular glyph theme has different
    /// sizes, represented by a BitmapFrame object.
    /// 
    /// The BitmapFrame object is a curious thing.   One thing that it contains seems to be the native
    /// icon for when the UAC elevates the process's priviledges.
    /// </remarks>
    public interface IManagedButtonController : IManagedNativeResources
    {
        // Commands

        bool AddCustomGlyph();
        /// <summary>
        /// The index is a position in the custom glyph list.
        /// </summary>
        void RemoveCustomGlyph(int index);

        /// <summary>
        /// These calls push the view's edits into the native model.
        /// </summary>
        void UpdateButtonAction();
        void UpdatePerformScript();
        void UpdateScriptParameter();
    }

}
