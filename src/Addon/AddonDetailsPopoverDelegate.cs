/*
 * Declares two callbacks: one takes an int action with a boolean flag, and the other takes no
 * arguments.
 */
namespace WindowsUI.Addon
{
    public interface AddonDetailsPopoverDelegate
    {
	void SetImportAction(int action, bool addRemaining);
	void OnPopoverDismissed();
    }
}
