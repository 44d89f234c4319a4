/*
 * Opens an SFTP connection for an SSH connector. It builds the connection info, creates an
 * SftpClient whose operations time out after 30 seconds, connects, and returns an
 * SftpFileTransferSession holding the client and the connection info.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.Ssh;
using Renci.SshNet;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public static class SftpAuthentificationBroker
{
	public static async Task<SftpFileTransferSession> Connect(SshDataConnector sshDataConnector, CancellationToken cancellationToken)
	{
		var connectionInfo = SshConnectionBuilder.Build(sshDataConnector);
		var sftpClient = new SftpClient(connectionInfo.Connection);
		sftpClient.OperationTimeout = TimeSpan.FromSeconds(30);
		// A failed or cancelled connect disposes the client before the exception is rethrown, so
		// only a connected client ever reaches the session.
		try
		{
			await sftpClient.ConnectAsync(cancellationToken);
		}
		catch
		{
			sftpClient.Dispose();
			throw;
		}
        var session = new SftpFileTransferSession(sftpClient, connectionInfo);

        return session;
	}
}
