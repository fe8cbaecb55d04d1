using System;

namespace Syvidex.IO
{
	public delegate void EncryptionFilterHandler(object sender, EncryptionFilterEventArgs e);

	public class EncryptionFilterEventArgs : EventArgs
	{
	}
}
