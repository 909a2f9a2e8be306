/*
 * Reads and writes persisted data: integers keyed by a state number, the last selected host
 * address, and expanded states keyed by uuid.
 */
namespace WindowsUI
{
    public interface IRegistryHelperManagedModel
    {
        /// <summary>
        /// Each read takes initialValue alongside the state key, and WriterPersistentInformation
        /// stores a value under that same key.
        /// </summary>
        int ReadPersistentInformation(int state, int initialValue);
        void WriterPersistentInformation(int state, int value);
        void WriteLastHostSelected(string ipAddress);
        string ReadLastHostSelected();
        bool ReadExpandedState(string uuid);
        void WriteExpandedState(string uuid, bool isExpanded);

    }
}
