/*
 * Builds SSH connection info from the connector, opens an ScpClient with it, and returns the
 * connected client wrapped with that connection info in an ScpFileTransferSession.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.Ssh;
using Renci.SshNet;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public static class ScpAuthenticationBroker
{
	public static async Task<FileTransferSession> Connect(SshDataConnector sshDataConnector, CancellationToken cancellationToken)
	{
		var connectionInfo = SshConnectionBuilder.Build(sshDataConnector);
		var sftpClient = new ScpClient(connectionInfo.Connection);
		// If connecting fails or is cancelled, the client is disposed before the exception is
		// rethrown, so a failed attempt leaves no client behind.
		try
		{
			await sftpClient.ConnectAsync(cancellationToken);
		}
		catch
		{
			sftpClient.Dispose();
			throw;
		}
		var session = new ScpFileTransferSession(sftpClient, connectionInfo);

		return session;
	}
}
