/*
 * Declares an annotation getter and setter, field display name toggles, and an Initialize and
 * Close pair. Close takes a save flag, and DoesAnnotationExceedMax checks a length that the caller
 * passes in.
 */
namespace WindowsUI.AdvancedOption
{
    public interface IAdvancedOptionManagedModel
	{
	string GetTitle();
	string GetAnnotation();
	void SetAnnotation(string annotation);
	bool IsFieldDisplayNamesEnabled();
	void EnableFieldDisplayNames(bool enable);
	bool SpecifyFieldDisplayNames();
	bool Initialize();
	bool Close(bool save);
	bool GetIsFromMenu();
	bool DoesAnnotationExceedMax(int len);
	}
}
