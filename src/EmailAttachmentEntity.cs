/*
 * Holds one attachment entry as an immutable pair: an integer index and a display string that
 * combines the filename and its size. The constructor sets both values once, and get-only
 * properties expose them.
 */
#pragma warning disable UnusedAutoPropertyAccessor.Global

namespace WindowsUI
{
	using System;
	using System.Runtime.ExceptionServices;
	using System.Security.Cryptography.X509Certificates;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Automation.Provider;
	using System.Windows.Controls;
	using System.Windows.Interop;
	using System.Runtime.Versioning;

	using System.Windows.Threading;

	public class EmailAttachmentEntity
	{
		// constructor
		public EmailAttachmentEntity(
					int index,
					String nameWithSize)
		{
			mIndex = index;
			mFilenameWithSize = nameWithSize;
		}

		// Accessors
		public int mIndex { get; }
		public string mFilenameWithSize { get; }
	}
}
#pragma warning restore UnusedAutoPropertyAccessor.Global
