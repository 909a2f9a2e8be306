/*
 * Extends ICalcValidationWrapper with title bar and direction settings, a script trigger call and
 * a close call; the direction travels as an int.
 */
namespace WindowsUI
{
    public interface IWPFPopoverSetupModelWrapper: ICalcValidationWrapper
    {
    void CloseWindow();
    void SetScriptTriggers();

    bool GetShowTitleBar();
    void SetShowTitleBar(bool show);
    int GetPopoverDirection();
    void SetPopoverDirection(int direction);
    }
}
