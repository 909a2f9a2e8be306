/*
 * Declares get and set method pairs for a host's address, name and unsigned mode value.
 */
namespace WindowsUI
{
    public interface IFMAddEditHostManagedModel
    {
        string GetHostAddress();
        void SetHostAddress(string hostAddress);
        string GetHostName();
        void SetHostName(string hostName);
        uint GetMode();
        void SetMode(uint mode);
    }
}
