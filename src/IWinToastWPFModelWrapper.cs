/*
 * Reads notification fields as strings plus a float delay, and reads button details per Int16
 * position. HasNotificationInfoButtonLabel is the bool query paired with each position's label and
 * foreground flag.
 */
using System;

namespace WindowsUI
{
    public interface IWinToastWPFModelWrapper
    {
    /// <summary>
    /// Takes a name and an action string.
    /// </summary>
    void ActivateHandle(string name, string action);
    float GetNotificationInfoDelay();
    string GetNotificationInfoAction();
    string GetNotificationInfoName();
    string GetNotificationInfoTitle();
    string GetNotificationInfoBody();
    bool HasNotificationInfoButtonLabel(Int16 pos);
    string GetNotificationInfoButtonLabel(Int16 pos);
  	bool GetNotificationInfoButtonFgnd(Int16 pos);
    }
}
