/*
 * Transfer client for Google Drive. It wraps a Google Drive handler built from the connector, an
 * OAuth user credential and the session pool. The static Create method resolves the credentials
 * from the connector asynchronously and then calls the constructor.
 */
using System;
using Google.Apis.Auth.OAuth2;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service
{
    public class GoogleDriveFileTransferClient : FileTransferClient
    {
        /// <summary>
        /// A null credential throws inside the base-constructor argument, before the handler is
        /// created.
        /// </summary>
        public GoogleDriveFileTransferClient(GoogleDriveDataConnector connector, UserCredential userCredential, IFileSessionPool fileSessionPool) : base(new GoogleDriveFileTransferHandler(connector, userCredential ?? throw new ArgumentNullException(nameof(userCredential)), fileSessionPool))
        {
        }

        public static async Task<GoogleDriveFileTransferClient> Create(GoogleDriveDataConnector connector, IFileSessionPool fileSessionPool, CancellationToken token)
        {
            if (connector == null)
                throw new ArgumentNullException(nameof(connector));

            // The connector is checked for null before this call, because the call dereferences
            // it.
            var credentials = await connector.ResolveCredentialsAsync(token);
            return new GoogleDriveFileTransferClient(connector, credentials, fileSessionPool);
        }
    }
}
