/*
 * Declares six parameterless queries: two return strings and four return boolean flags.
 */
namespace WindowsUI.About
{
    public interface IAboutManagedModel
    {
	string GetMainText();
	string GetClipboardText();
	bool IsDarkMode();
	bool ShowReleaseNotes();
	bool ShowAcknowledgements();
	bool ShowLicenseAgreement();
    }
}
