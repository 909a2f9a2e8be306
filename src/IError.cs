/*
 * Declares a single check, OK, that reports a state as a bool.
 */
namespace WindowsUI
{
    public interface IError
    {
        bool OK();
    }

}
