using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WindowsUI
{
    /// <summary>
    /// ButtonModel is the data model holding the UI data and depends upon the ButtonInspector's 
    /// core native data model, ModelObject.  In WPF, we need to declare an event called
    /// PropertyChanged, which is part of an interface defined by WPF known as 
    /// System.ComponentModel.INotifyPropertyChanged.   The interface has just the change
    /// notification event.  We can add the other bell's and whistles that the native API offers.
    /// </summary>
    /// <remarks>
    /// This interface declares the generic part of the interface.   ButtonController will
    /// declare other interface methods.
    /// </remarks>
    public interface IManagedButtonModel : IManagedNativeResources, IModelessBase
    {
        /// <summary>
        /// The lists the view offers for the action and script option choices.
        /// </summary>
        System.Collections.Generic.List<StepActionTypeListItemModel> AvailableStepActionTypes { get;  }
        System.Collections.Generic.List<ScriptOptionTypeListItemModel> AvailableScriptOptionTypes { get; }
        bool ShowActionOption { get; set; }

        StepActionType ActionType { get; set; }
        ScriptOptionType ScriptOption { get; set; }
        BorderType BorderStyle { get; set; }
        /// <summary>
        /// GlyphPosition uses the enum defined in this library.
        /// </summary>
        GlyphPosition GlyphPosition { get; set; }
        
        /// <summary>
        /// Section and index together locate a glyph, and SetGlyphIndexPath sets both at once.
        /// </summary>
        int GlyphSection { get; }
        int GlyphIndex { get;  }

        void SetGlyphIndexPath(int section, int index);


        string LabelText { get; set; }

        /// <summary>
        /// Derived flags, so they are read-only.
        /// </summary>
        bool ButtonHasLabel { get; }
        bool ButtonHasGlyph { get; }

        int GlyphSize { get; set; }

        bool IsRealButton { get; }
        bool IsPopoverButton { get; }

        bool HasHandoverCursor { get; set; }

        bool HasAction { get; }
        bool HasPerformScript { get; }

        string ScriptStepLabel { get; }
        string ScriptParameter { get; }
        /// <summary>
        /// The same parameter text in escaped form.
        /// </summary>
        string EscapedScriptParameter { get; }   // Used by historical XML import code
        string ActionScriptToolTip { get; }

        string ActionSingleScriptToolTip { get; }
        string ScriptFileName { get; }


        /// <summary>
        /// The calc text is passed by ref, so the model can rewrite it.
        /// </summary>
        bool SpecifyScriptParameter(ref string calcString);

        ObservableCollection<GlyphWrapper> CustomGlyphs { get;  }
         
        /// <summary>
        /// Default glyphs are indexed below this count.
        /// </summary>
        int NumberOfDefaultGlyphs { get;  }
        GlyphWrapper DefaultGlyphAtIndex(int index);

        GlyphWrapper GlyphImageAtIndex(int index);

        int GlyphCount { get; }
        string DefaultString { get; }

	    string CustomString { get; }

        // Composition Model
        IButtonCalcValidationWrapper CalcValidationModel { get;  }

        /// <summary>
        /// WPF bindings listen on this event for property changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }

}
