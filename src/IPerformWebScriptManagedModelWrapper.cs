namespace WindowsUI
{
    public interface IPerformWebScriptManagedModelWrapper : ICalcValidationWrapper
    {
        /// <summary>
        /// The row is a parameter position.
        /// </summary>
        void AddFcnParameter(int row);
        void RemoveFcnParameter(int row);
        int GetNumberOfParameters();
        /// <summary>
        /// Moves the listed parameters to sit before beforeIndex.
        /// </summary>
        void ReorderParamsBefore(int[] paramIndices, int beforeIndex);
        /// <returns>The id of the script step we're creating.</returns>
        int GetScriptStepID();
    }
}
