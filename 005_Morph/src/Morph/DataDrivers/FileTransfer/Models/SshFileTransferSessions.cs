using Morph.DataDrivers.Ssh;
using Renci.SshNet;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>
/// An SFTP connection; the connection settings (which may hold key material) are disposed with it.
/// A connection that dropped counts as expired.
/// </summary>
public class SftpFileTransferSession(SftpClient client, SshConnectionInfo connectionInfo) : FileTransferSession(client)
{
	public override bool IsExpired => base.IsExpired || !client.IsConnected;

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing)
		{
			connectionInfo?.Dispose();
		}
	}
}

/// <summary>
/// An SCP connection; the connection settings are disposed with it. A connection that dropped counts as expired.
/// </summary>
public class ScpFileTransferSession(ScpClient client, SshConnectionInfo connectionInfo) : FileTransferSession(client)
{
	public override bool IsExpired => base.IsExpired || !client.IsConnected;

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
		if (disposing)
		{
			connectionInfo?.Dispose();
		}
	}
}
