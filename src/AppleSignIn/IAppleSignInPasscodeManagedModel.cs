/*
 * Declares passcode and email getters and setters, an email format check and a send call that
 * returns an int. It also has queries for label and title strings, a first-time flag and an int
 * failure count.
 */
using System;

namespace WindowsUI.AppleSignIn
{
    public interface IAppleSignInPasscodeManagedModel
	{
	string GetPasscodeLabelString();
	string GetPasscode();
	void SetPasscode(String passcode);
	bool CheckEmailFormat(String email);
	int SendEmail(String email);
	string GetEmail();
	void SetEmail(String email);
	bool GetIsFirstTime();
	int GetMailFailedTimes();
	string GetLastErrorLabelString();
	string GetDialogTitleString();
	}
}
