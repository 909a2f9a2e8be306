/*
 * Declares a setter for a clear-tag flag and a getter that returns a server string through an out
 * parameter.
 */
namespace WindowsUI
{
    public interface IClearTagSetter
    {
        void SetClearTag(bool val);
        void GetServer(out string dest);
    }
}
