namespace WindowsUI
{
	/// <summary>
	/// Interface for SMTP options model.
	/// The concrete implementation of this interface is the class
	/// CRTSMTPOptionsWPFModel under CrossPlatforms\RTC\DialogsShared.
	/// The class is exposed to CLR through the SMTPOptionsManagedModel
	/// class under WindowsIG.
	/// </summary>
	public interface ISMTPOptionsWPFModelWrapper : ICalcValidationWrapper
	{
		/// <summary>
		/// Returns the type of encryption that should be used when using this smtp server.
		/// </summary>
		/// <returns>int representation of encryption type. 0 corresponds to EEncryptionType::NONE, 1 corresponds to EEncryptionType::STARTTLS, 2 corresponds to EEncryptionType::SSL</returns>
		int GetEncryptionType();

		/// <summary>
		/// Sets the type of encryption that should be used when using this smtp server.
		/// </summary>
		/// <param name="type">int representation of encryption type. 0 corresponds to EEncryptionType::NONE, 1 corresponds to EEncryptionType::STARTTLS, 2 corresponds to EEncryptionType::SSL</param>
		void SetEncryptionType(int type);

		/// <summary>
		/// Returns the type of authentication that should be used when using this smtp server
		/// </summary>
		/// <returns>int representation of authentication type. 0 corresponds to EAuthType::NONE, 1 coresponds to EAuthType::SMTP_AUTH_PLAIN, 2 corresponds to EAuthType::SMTP_AUTH_LOGIN, 3 correpsonds to EAuthType::SMTP_AUTH_CRAM_MD5</returns>
		int GetAuthenticationType();

		/// <summary>
		/// Sets the type of authentication that should be used when using this smtp serever.
		/// </summary>
		/// <param name="type">int representation of authentication type. 0 corresponds to EAuthType::NONE, 1 coresponds to EAuthType::SMTP_AUTH_PLAIN, 2 corresponds to EAuthType::SMTP_AUTH_LOGIN, 3 correpsonds to EAuthType::SMTP_AUTH_CRAM_MD5</param>
		void SetAuthenticationType(int type);

		/// <summary>
		/// Returns an SMTP-specific mask masks the entered password by showing
		/// the character from the password groups based on the length of the password.
		/// </summary>
		void GetPasswordMaskText(ref string passwordMask);
	};

}
