/*
 * Declares label strings, license key extraction from a certificate path, status flags and action
 * calls. Key checks come in plain, upgrade and certificate forms, and GetLicenseKeyLength returns
 * an int length.
 */
namespace WindowsUI.LicenseStatus
{
    public interface ILicenseStatusManagedModel
	{
	string GetProductStatusStr();
	string GetTrialPeriodStr();
	string GetLicenseStatusStr();
	string GetContinueStr();
	string GetQuitStr();
	string GetBrowseFilterStr();

	string GetLicenseKeyFromCertificate(string licenseCertPath);
	string GetPriorVersionLicenseKeyFromCertificate(string licenseCertPath);
	int GetLicenseKeyLength();

	bool IsExpired();
	bool IsTrialStarted();
	bool IsSuspended();
	bool IsMaintenanceExpired();

	void DoBuyNow();
	void StartTrial();
	void OpenLicenseEntryDlg();
	void OpenLicenseEntryUpgradeDlg(string licenseKey);
	bool UserProvideValidLicense();
	bool IsValidLicenseKeyProvided(string licenseKey);
	/// <summary>
	/// Takes the original key and the upgrade key together.
	/// </summary>
	bool IsValidUpgradeLicenseKeyProvided(string originalLicenseKey, string upgradeLicenseKey);
	bool IsLicenseKeyUpgradeKey(string licenseKey);
	bool IsValidLicenseCertificateProvided(string licenseCertPath);
	/// <summary>
	/// Passes a single bool validity into the model.
	/// </summary>
	void SetMonitoredLicenseKeyStatus(bool isValid);
	}
}
