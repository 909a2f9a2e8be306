/*
 * Declares the model for pasting a value from a field's index. Values are fetched in ranges, and
 * the model handles resort-language and by-value options.
 */
namespace WindowsUI
{
    public interface IInsertFromIndexManagedModel
    {
        int GetNumberOfIndexes();
        /// <summary>
        /// from and to bound the slice of index values returned, within the total from
        /// GetNumberOfIndexes.
        /// </summary>
        void GetListOfIndexes(out string[] indexValues, int from, int to);
        void GetListOfLanguages(out string[] languages, out int selectedIndex);
        void GetActiveFieldInfo(out bool hasActiveText, out bool isReadOnly);
        void GetIndexInfo(out bool indexByValue, out bool isTextField, out bool isIndexable, out bool hasIndex, out bool hasOtherIndex);
        bool SetIndexByValue(bool byValue);
        bool SetResortLanguage(int langIndex);
        bool PasteIndexItem(int selectedIndex);
    }
}
