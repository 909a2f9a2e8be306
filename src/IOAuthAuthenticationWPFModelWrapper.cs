using System.Runtime;

namespace WindowsUI
{
	/// <summary>
	/// Interface for a OAuthAuthentication WPF panel model wrapper.
	/// The concrete implementation of this interface is the class
	/// OAuthAuthenticationWPFPanelModel under CrossPlatforms\RTC\DialogsShared.
	/// The class is exposed to CLR through the OAuthAuthenticationManagedModel
	/// class under WindowsIG.
	/// </summary>
	public interface IOAuthAuthenticationWPFModelWrapper : ICalcValidationWrapper
	{
		/// <summary>
		///  Returns the right string resource index for the OAuth provider selected by the user.
		///  Impl:EOAuthProvider.cs::EOAuthProvider() for the definition of the is enum.
		/// </summary>
		int GetOauthProvider();

		/// <summary>
		///  Sets the right string resource index for the OAuth provider.
		///  Impl:EOAuthProvider.cs::EOAuthProvider() for the definition of the is enum.
		/// </summary>
		void SetOauthProvider(int provider);

		/// <summary>
		/// Returns an OAuth-specific mask masks the entered password by showing
		/// the character from the password groups based on the length of the password.
		/// </summary>
		void GetPasswordMaskText(ref string passwordMask);
	};
}
