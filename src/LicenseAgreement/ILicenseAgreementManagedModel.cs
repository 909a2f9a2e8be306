namespace WindowsUI.LicenseAgreement
{
    /// <summary>
    /// Supplies the path of the license agreement file.
    /// </summary>
    public interface ILicenseAgreementManagedModel
    {
	string GetLicenseAgreementPath();
    }
}
