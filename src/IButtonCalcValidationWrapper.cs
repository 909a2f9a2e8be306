using System.ComponentModel;

namespace WindowsUI
{
    /// <summary>
    /// Cross-platform Interface C# class to wrap internal model for ButtonCalcValidationModel
    /// </summary>
    public interface IButtonCalcValidationWrapper : ICalcValidationWrapper
    {
        /// <summary>
        /// Lets WPF bindings observe the button's calc validation state.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
