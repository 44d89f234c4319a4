/*
 * Carries out SCP downloads and uploads for one SSH connector, using the ScpClient held by the
 * session in the handler context. Sessions come from ScpAuthenticationBroker, which opens a new
 * connection on each call. When the connector disables pooling, the broker is called directly.
 * Otherwise the base class's session pool is asked for a session, keyed by the connector's id and
 * auth version, with the broker call as the factory for new sessions. Remote file and folder paths
 * are prepared and combined by NixBasedPathUtil.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Renci.SshNet;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Handlers;

public class ScpFileTransferHandler : FileTransferHandlerBase, ICanDownloadFileStreamAsync, ICanUploadFileStreamAsync
{
    private readonly SshDataConnector m_sshDataConnector;

    public ScpFileTransferHandler(SshDataConnector sshDataConnector, IFileSessionPool fileSessionPool)
        : base(fileSessionPool) {
        m_sshDataConnector = sshDataConnector ?? throw new ArgumentNullException(nameof(sshDataConnector));
    }

    public SshDataConnector SshDataConnector => m_sshDataConnector;

    /// <summary>
    /// The handler keeps no client of its own; each transfer takes the ScpClient from the session
    /// already attached to the context.
    /// </summary>
    private ScpClient CheckAndReturnSession(FileTransferHandlerContext context) {
        return context.Session.GetSession<ScpClient>();
    }

    public async Task<Tuple<string, long?>> DownloadFileAsync(FileTransferHandlerContext handlerContext, string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken) {
        if (handlerContext == null) {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        // The blocking SCP download runs on a pool thread. If cancellation was requested, any
        // failure from the transfer is rethrown as OperationCanceledException.
        return await Task.Run(() => {
            try {
                CheckAndReturnSession(handlerContext)
                    .Download(remoteSourceFile, destinationStream);

                // The name returned is the second item of SplitPath on the remote path; the length
                // is always null.
                return Tuple.Create(NixBasedPathUtil.SplitPath(remoteSourceFile).Item2, (long?)null);
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested) {
                throw new OperationCanceledException(cancellationToken);
            }
        }, cancellationToken);
    }
 
    public Task UploadFileAsync(FileTransferHandlerContext handlerContext, Stream sourceStream, string destinationPath, CancellationToken cancellationToken, bool overwriteIfExists) {
        if (handlerContext == null) {
            throw new ArgumentNullException(nameof(handlerContext));
        }

        // The upload runs synchronously on the caller's thread, and a completed task is returned
        // once it finishes. Failures after a cancellation request surface as
        // OperationCanceledException.
        try {
            CheckAndReturnSession(handlerContext)
                .Upload(sourceStream, destinationPath);

            return Task.FromResult(0);
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested) {
            throw new OperationCanceledException(cancellationToken);
        }
    }

    /// <summary>
    /// The command context is ignored, so every call opens a fresh connection. The method serves
    /// both as the unpooled path and as the pool's factory.
    /// </summary>
    private async Task<FileTransferSession> GetOrCreateSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken) {
        return await ScpAuthenticationBroker.Connect(SshDataConnector, cancellationToken);
    }

    public override async Task<FileTransferSession> GetOrOpenSession(FileTransferCommandContextBase commandContext, CancellationToken cancellationToken) {
        // With pooling off, no session is reused, and each call connects anew.
        if (SshDataConnector.DisableSessionPool) {
            return await GetOrCreateSession(commandContext, cancellationToken);
        } else {
            return await SessionPool.GetOrOpenSession(SshDataConnector.Id.ToString(StringResolver.Lookup(-1523347950)), SshDataConnector.AuthVersion, StringResolver.Lookup(-1523405344), commandContext, GetOrCreateSession, cancellationToken);
        }
    }

    public override string PrepareRemoteFilePath(string input) {
        return NixBasedPathUtil.PreparePath(input);
    }

    public override string PrepareRemoteFolderPath(string input) {
        return NixBasedPathUtil.PreparePath(input);
    }

    public override string PathCombine(string folder, string file) {
        return NixBasedPathUtil.Combine(folder, file);
    }
}
