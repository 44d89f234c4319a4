/*
 * Adapts a Google Drive location to the file-transfer service base by supplying a command context
 * and a transfer client. Shared-drive settings come from the location's partition when one exists,
 * and otherwise from the connector. The client is built only after credentials are resolved
 * asynchronously with the base's cancellation, and it shares the base's session pool.
 */
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

namespace Morph.DataDrivers.FileManager.Adapters;

public class GoogleDriveAdapter : FileTransferServiceBasedAdapter
    {
        private readonly GoogleDriveLocation location;
        private readonly GoogleDriveDataConnector googleDriveConnector;

        public GoogleDriveAdapter(FileTask task,
            GoogleDriveDataConnector googleDriveDataConnector,
            IFileSessionPool fileSessionPool,
            GoogleDriveLocation location
        ) : base(task, location, fileSessionPool)
        {
            this.location = location;
            this.googleDriveConnector = googleDriveDataConnector;
        }

        /// <summary>
        /// The partition overrides the connector defaults. A partition named "Team" gives (true,
        /// "Team"). A partition with a null or empty name turns shared drive off, even when the
        /// connector enables it.
        /// </summary>
        private (bool useSharedDrive, string sharedDriveName) DetermineSharedDriveSettings()
        {
            if (location.Partition==null)
                return (googleDriveConnector.UseSharedDrive, googleDriveConnector.SharedDriveName);

            var sharedDriveName = location.Partition.Name;
            if (string.IsNullOrEmpty(sharedDriveName)==false)
                return (true, sharedDriveName);
            return (false, null);
        }

        protected override Task<FileTransferCommandContextBase> CreateFileTransferContext()
        {
            var settings = DetermineSharedDriveSettings();
            return Task.FromResult<FileTransferCommandContextBase>(
                new GoogleDriveFileTransferCommandContext(settings)
                );
        }

        protected override async Task<FileTransferClient> CreateFileTransferClientAsync()
        {
            // Credentials are resolved before the client exists, so a failure here means no client
            // is built.
            UserCredential credential = await googleDriveConnector.ResolveCredentialsAsync(Cancellation);
            return new GoogleDriveFileTransferClient(googleDriveConnector, credential, FileSessionPool);
        }
    }
