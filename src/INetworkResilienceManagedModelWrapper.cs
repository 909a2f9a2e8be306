/*
 * Operations for reconnecting, reauthenticating, reporting a result, fetching a dead-file name
 * through an out parameter, and checking whether to abort.
 */
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WindowsUI
{
	public interface INetworkResilienceManagedModelWrapper
	{
		bool AttemptReconnect(bool terminateOnFailure);
		bool AttemptReauthenticateIfNeeded();
		void SetResult(bool value);
		void GetDeadFileName(out string name);
		bool ShouldAbort();
	}
}
