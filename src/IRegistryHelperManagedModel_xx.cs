/*
 * Declares persisted storage: int values per state with a fallback initial value, the last
 * selected host, and per-uuid expanded flags.
 */
namespace WindowsUI
{
    public interface IRegistryHelperManagedModel_xx
    {
        int ReadPersistentInformation(int state, int initialValue);
        void WriterPersistentInformation(int state, int value);
        void WriteLastHostSelected(string ipAddress);
        string ReadLastHostSelected();
        bool ReadExpandedState(string uuid);
        void WriteExpandedState(string uuid, bool isExpanded);
    }
}
