using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.Sdk.Model;

namespace Morph.Server.Sdk.Client
{
    /// <summary>
    /// Moves whole files between the local disk and a space of a server, over the client's streaming calls.
    /// </summary>
    public class DataTransferUtility
    {
        private readonly IMorphServerApiClient apiClient;
        private readonly ApiSession apiSession;
        private readonly string spaceName;

        public DataTransferUtility(IMorphServerApiClient apiClient, ApiSession apiSession, string spaceName)
        {
            this.apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            this.apiSession = apiSession ?? throw new ArgumentNullException(nameof(apiSession));
            this.spaceName = spaceName;
        }

        /// <summary>The space is the one the session was opened for.</summary>
        public DataTransferUtility(IMorphServerApiClient apiClient, ApiSession apiSession)
            : this(apiClient, apiSession, apiSession?.SpaceName)
        {
        }

        /// <summary>
        /// Downloads a space file into a local file, replacing it when it exists. The client's streaming call has
        /// no compressed form, so <paramref name="compressionEnabled"/> does not change what is transferred.
        /// </summary>
        public async Task SpaceDownloadFileIntoFileAsync(string remoteFilePath, string targetLocalFilePath, CancellationToken cancellationToken, bool compressionEnabled = false)
        {
            if (string.IsNullOrEmpty(remoteFilePath))
                throw new ArgumentException("Remote file path is empty", nameof(remoteFilePath));
            if (string.IsNullOrEmpty(targetLocalFilePath))
                throw new ArgumentException("Local file path is empty", nameof(targetLocalFilePath));

            using (var data = await apiClient.SpaceOpenStreamingDataAsync(apiSession, spaceName, remoteFilePath, cancellationToken).ConfigureAwait(false))
            using (var target = new FileStream(targetLocalFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await data.Stream.CopyToAsync(target, 81920, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uploads a local file into a space folder under its own name, replacing a file of that name. The client's
        /// upload has no compressed form, so <paramref name="compressionEnabled"/> does not change what is transferred.
        /// </summary>
        public Task SpaceUploadFileAsync(string localFilePath, string serverFolder, CancellationToken cancellationToken, bool compressionEnabled = false)
        {
            return SpaceUploadFileAsync(localFilePath, serverFolder, Path.GetFileName(localFilePath), cancellationToken, overwriteExistingFile: true);
        }

        /// <summary>
        /// Uploads a local file into a space folder under the given name; an existing file is replaced only when
        /// <paramref name="overwriteExistingFile"/> is set.
        /// </summary>
        public async Task SpaceUploadFileAsync(string localFilePath, string serverFolder, string destFileName, CancellationToken cancellationToken, bool overwriteExistingFile)
        {
            if (!File.Exists(localFilePath))
                throw new FileNotFoundException("File not found", localFilePath);

            var request = new SpaceUploadContiniousStreamRequest
            {
                ServerFolder = serverFolder,
                FileName = destFileName,
                OverwriteExistingFile = overwriteExistingFile
            };
            await apiClient.SpaceUploadPushDataStreamAsync(apiSession, spaceName, request, async (stream, token) =>
            {
                using (var source = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    await source.CopyToAsync(stream, 81920, token).ConfigureAwait(false);
                }
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
