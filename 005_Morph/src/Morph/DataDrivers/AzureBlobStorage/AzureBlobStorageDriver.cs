/*
 * Wraps one Azure Blob Storage connection. The constructor picks one of two modes: an account-wide
 * BlobServiceClient with interactive MSAL credentials, or a resolver built from a SAS URL that
 * fixes the container and may fix a single blob. All blob access then goes through the
 * IBlobContainerClientResolver chosen there. The containerName decided in the constructor is the
 * container for the direct methods (listing, test, read, write, delete, copy), which call the
 * Azure SDK themselves. When the SAS is blob-scoped, single-blob paths first pass through
 * CoerceBlobPathToScope. The command methods instead resolve a container per command, evaluate the
 * command's path settings and hand the work to a fresh AzureBlobStorageTransferClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;

namespace Morph.DataDrivers.AzureBlobStorage
{
    public class AzureBlobStorageDriver : IDisposable
    {
        /// <summary>
        /// Read by every authentication switch. It supplies the account name, SAS URL, default
        /// partition and hierarchical-namespace flag.
        /// </summary>
        private readonly AzureBlobStorageDataConnector connector;
        /// <summary>
        /// The container used by the direct methods. In MSAL mode it is the argument, or
        /// DefaultPartition when the argument is blank. In SAS mode it is the argument, or the
        /// container named by the SAS URL. Command methods ignore it and resolve their own
        /// container.
        /// </summary>
        private readonly string containerName;
        /// <summary>
        /// Null in SAS mode. Only the InteractiveMsal branches of Test and ListContainersAsync
        /// dereference it.
        /// </summary>
        private readonly BlobServiceClient blobServiceClient;
        /// <summary>
        /// Not null-checked here. It is passed as-is to every AzureBlobStorageTransferClient the
        /// command methods create.
        /// </summary>
        private readonly IFileSessionPool fileSessionPool;
        /// <summary>
        /// Source of every container and blob client. Its Scope, ScopedContainerName and
        /// ScopedBlobName drive the SAS-specific branches throughout the class.
        /// </summary>
        private readonly IBlobContainerClientResolver blobContainerClientResolver;

        /// <summary>
        /// Throws ArgumentNullException for a null connector and ArgumentException when the
        /// selected mode lacks its required setting. Any other authentication type raises
        /// UnsupportedEnumValueException, so a constructed instance always has a resolver.
        /// </summary>
        public AzureBlobStorageDriver(AzureBlobStorageDataConnector connector, IFileSessionPool fileSessionPool, string containerName)
        {
            this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
            this.fileSessionPool = fileSessionPool;
            // A blank or whitespace-only argument falls back to the connector's default partition.
            // This value is consumed only by the MSAL branch; the SAS branch makes its own choice.
            var actualContainerName = string.IsNullOrWhiteSpace(containerName) ? connector.DefaultPartition : containerName;
            switch (connector.AuthenticationType)
            {
                case AzureBlobStorageAuthenticationType.InteractiveMsal: {
                    if (string.IsNullOrWhiteSpace(connector.AccountName))
                        throw new ArgumentException("Account name is not specified.", nameof(connector));
                    var authenticator = AzureBlobStorageAuthenticator.BuildFrom(connector);
                    blobServiceClient = new BlobServiceClient(new Uri("https://" + connector.AccountName + ".blob.core.windows.net"), new AzureBlobStorageMsalCredential(authenticator));
                    // The resolver shares the service client, so every container and blob client
                    // it hands out uses the same credential.
                    blobContainerClientResolver = new MsalContainerClientResolver(blobServiceClient);
                    this.containerName = actualContainerName;
                    break;
                }
                case AzureBlobStorageAuthenticationType.ContainerSas: {
                    if (string.IsNullOrWhiteSpace(connector.SasUrl))
                        throw new ArgumentException("SAS URL is missing.", nameof(connector));
                    // There is no service client in SAS mode. Every use of blobServiceClient must
                    // stay inside an InteractiveMsal branch, as Test and ListContainersAsync do.
                    blobServiceClient = null;
                    // The resolver parses the SAS URL once. Its scope and scoped names are what
                    // the later SAS branches consult.
                    var sasResolver = new SasClientResolver(connector.SasUrl);
                    // An explicit containerName takes precedence over the container in the SAS
                    // URL. Only a blank argument falls back to the scoped container.
                    this.containerName = string.IsNullOrWhiteSpace(containerName) ? sasResolver.ScopedContainerName : containerName;
                    blobContainerClientResolver = sasResolver;
                    break;
                }
                default:
                    throw new UnsupportedEnumValueException(connector.AuthenticationType);
            }
        }

        // ───────────────────────────────────────────────────────────────────
        // LIST FILES
        // ───────────────────────────────────────────────────────────────────

        public async Task<List<AzureBlobStorageItem>> ListFilesAsync(string path, CancellationToken cancellationToken, bool recursive = false)
        {
            // The path is normalised once here. addPrefix normalises its candidates the same way,
            // so comparing a prefix with the requested path compares like with like.
            path = NixBasedPathUtil.PreparePath(path, true, false, true);

            // SAS scoped to a single blob: listing isn't meaningful. Return the blob itself if the requested path covers it.
            if (blobContainerClientResolver.Scope == SasScope.Blob)
            {
                var scopedBlob = blobContainerClientResolver.ScopedBlobName;
                if (string.IsNullOrEmpty(path) || scopedBlob.StartsWith(path, StringComparison.OrdinalIgnoreCase))
                {
                    var blob = blobContainerClientResolver.GetBlobClient(blobContainerClientResolver.ScopedContainerName, scopedBlob);
                    // A properties request is made so the returned item carries real size and
                    // timestamps. It throws RequestFailedException if the blob is missing or
                    // unreadable.
                    var props = await blob.GetPropertiesAsync(conditions: null, cancellationToken: cancellationToken);
                    return new List<AzureBlobStorageItem> { AzureBlobStorageItem.FromBlobProperties(scopedBlob, props.Value) };
                }
                return new List<AzureBlobStorageItem>();
            }

            // Container-scoped SAS and MSAL mode both list the container chosen in the
            // constructor.
            var resolvedContainerClient = blobContainerClientResolver.GetContainerClient(containerName);
            var items = new List<AzureBlobStorageItem>();
            // The case-insensitive set deduplicates folders. Recursive mode re-derives the same
            // folder for every blob beneath it.
            var seenPrefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // A prefix equal to the requested path itself is dropped, so listing "a/" never
            // reports "a/" as its own child.
            void addPrefix(string candidate)
            {
                candidate = NixBasedPathUtil.PreparePath(candidate, true, false, true);
                if (string.Equals(candidate, path, StringComparison.OrdinalIgnoreCase))
                    return;
                if (seenPrefixes.Add(candidate))
                    items.Add(AzureBlobStorageItem.FromPrefix(candidate));
            }

            // The "/" delimiter makes the service return direct blobs plus one prefix entry per
            // immediate subfolder. Nothing deeper than one level is returned.
            if (!recursive)
            {
                await foreach (var hierarchyItem in resolvedContainerClient.GetBlobsByHierarchyAsync(traits: BlobTraits.None, states: BlobStates.None, prefix: path, delimiter: "/", cancellationToken: cancellationToken))
                {
                    if (hierarchyItem.IsPrefix)
                        addPrefix(hierarchyItem.Prefix);
                    else if (hierarchyItem.IsBlob)
                        items.Add(AzureBlobStorageItem.FromBlobItem(hierarchyItem.Blob));
                }
            }
            else
            {
                // A flat listing returns every blob under the prefix. Folders are therefore
                // synthesised from the blob names below.
                await foreach (var blobItem in resolvedContainerClient.GetBlobsAsync(traits: BlobTraits.None, states: BlobStates.None, prefix: path, cancellationToken: cancellationToken))
                {
                    // The separator search starts after the requested prefix, so folders at or
                    // above it are not re-added. Example: path "a/" and blob "a/b/c.txt" give
                    // offset 2; the first '/' is at index 3, adding "a/b/", and no further '/'
                    // follows. With an empty path, both "a/" and "a/b/" are added.
                    var effectiveOffset = string.IsNullOrEmpty(path) ? 0 : path.Length;
                    var relativeName = blobItem.Name;

                    // Emit synthetic intermediate directories so recursive listings still surface folders.
                    var sep = relativeName.IndexOf('/', effectiveOffset);
                    // Each '/' adds the folder ending at it. Intermediate folders therefore appear
                    // before the blob that implies them.
                    while (sep >= 0)
                    {
                        addPrefix(relativeName.Substring(0, sep + 1));
                        sep = relativeName.IndexOf('/', sep + 1);
                    }
                    items.Add(AzureBlobStorageItem.FromBlobItem(blobItem));
                }
            }

            // Items come in enumeration order, with folders and blobs interleaved. No sorting is
            // applied.
            return items;
        }

        // ───────────────────────────────────────────────────────────────────
        // TEST CONNECTION
        // ───────────────────────────────────────────────────────────────────

        public async Task Test(CancellationToken token, bool forFileBrowser = false)
        {
            switch (connector.AuthenticationType)
            {
                case AzureBlobStorageAuthenticationType.InteractiveMsal: {
                    // DefaultPartition and containerName are collected, and may be the same name
                    // when the constructor fell back. Each container in the account removes its
                    // match ignoring case. Example: default "raw", containerName "out", account
                    // holding only "raw" leaves "out", and the exception names it.
                    var containerFound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    if (!string.IsNullOrWhiteSpace(connector.DefaultPartition))
                        containerFound.Add(connector.DefaultPartition);
                    if (!string.IsNullOrWhiteSpace(containerName))
                        containerFound.Add(containerName);

                    await foreach (BlobContainerItem container in blobServiceClient.GetBlobContainersAsync(cancellationToken: token))
                    {
                        containerFound.Remove(container.Name);
                    }

                    // Thrown only after the whole account listing has been enumerated, so every
                    // missing name is reported together.
                    if (containerFound.Any())
                        throw new Exception("Container was not found: " + string.Join(", ", containerFound));
                    break;
                }
                case AzureBlobStorageAuthenticationType.ContainerSas: {
                    var scopedContainerName = blobContainerClientResolver.ScopedContainerName;
                    // Permissions come from the "sp" query parameter. If it is absent the string
                    // is empty and none of the letter checks below match.
                    var sas = SasClientResolver.ParseQuery(new Uri(connector.SasUrl).Query);
                    var permissions = sas.TryGetValue("sp", out var p) ? p : string.Empty;

                    // A blob-scoped SAS is probed only with a properties read on the scoped blob.
                    // Without 'r' in the permissions it throws.
                    if (blobContainerClientResolver.Scope == SasScope.Blob)
                    {
                        if (permissions.Contains('r'))
                        {
                            var blobName = blobContainerClientResolver.ScopedBlobName;
                            var blobClient = blobContainerClientResolver.GetBlobClient(scopedContainerName, blobName);
                            await blobClient.GetPropertiesAsync(conditions: null, cancellationToken: token);
                        }
                        else
                        {
                            throw new InvalidOperationException("The provided SAS URL is scoped to a single blob and does not grant any recognized permission.");
                        }
                        break;
                    }

                    // The test blob name carries a random GUID in "N" format (32 hex digits). The
                    // probes below therefore target a blob that does not exist, and existing data
                    // is not touched.
                    var containerClient = blobContainerClientResolver.GetContainerClient(scopedContainerName);
                    var testBlobName = "morph_container_connectiontest_" + Guid.NewGuid().ToString("N");
                    var testBlobClient = containerClient.GetBlobClient(testBlobName);

                    try
                    {
                        // The first matching letter wins, in the order l, r, d, w, c.
                        // forFileBrowser forces the list probe regardless of permissions. Example:
                        // sp "rw" leads to a properties read on the test blob, which is expected
                        // to answer 404.
                        if (permissions.Contains('l') || forFileBrowser)
                        {
                            // The loop breaks on the first item, so only the first page is
                            // requested. An empty container ends the loop without error.
                            await foreach (var item in containerClient.GetBlobsAsync(cancellationToken: token))
                            {
                                break;
                            }
                        }
                        else if (permissions.Contains('r'))
                        {
                            // Existence check only — file may not exist yet, so ignore absence.
                            await testBlobClient.GetPropertiesAsync(conditions: null, cancellationToken: token).ConfigureAwait(false);
                        }
                        else if (permissions.Contains('d'))
                        {
                            // Deleting the absent test blob is expected to yield 404, which the
                            // second catch treats as success.
                            await testBlobClient.DeleteAsync(conditions: null, cancellationToken: token).ConfigureAwait(false);
                        }
                        else if (permissions.Contains('w'))
                        {
                            // Setting metadata on the absent test blob is likewise expected to
                            // fail with 404, proving write access was authorised.
                            await testBlobClient.SetMetadataAsync(metadata: new Dictionary<string, string> { { "source", "morph" } }, conditions: null, cancellationToken: token).ConfigureAwait(false);
                        }
                        else if (permissions.Contains('c'))
                        {
                            // Snapshotting the absent test blob is also expected to end in a 404
                            // that is accepted below.
                            await testBlobClient.CreateSnapshotAsync(cancellationToken: token).ConfigureAwait(false);
                        }
                    }
                    catch (RequestFailedException ex) when (ex.Status == 403)
                    {
                        if (forFileBrowser)
                            throw new InvalidOperationException("The provided SAS URL permissions are not sufficient to list files. Please generate a SAS token with at least the 'list' permission.");
                        else
                            throw new InvalidOperationException("The provided SAS URL permissions are not sufficient to perform file operations. Please generate a SAS token with at least the 'read, write, delete, or list' permissions to restrict access to operations you intend to perform. Specifically, for file operations like reading, writing, deleting, or listing files, the SAS token must include the relevant permissions.");
                    }
                    catch (RequestFailedException ex) when ((ex.Status == 404 && ex.ErrorCode != BlobErrorCode.ContainerNotFound.ToString()) || ex.Status == 412 || ex.Status == 409)
                    {
                        // Blob not found or precondition failed; these are acceptable for a basic check.
                        // Since we're testing connectivity, these specific errors can be considered as part of successful validation.
                    }
                    break;
                }
                default:
                    throw new UnsupportedEnumValueException(connector.AuthenticationType);
            }
        }

        // ───────────────────────────────────────────────────────────────────
        // HIERARCHICAL NAMESPACE DETECTION
        // ───────────────────────────────────────────────────────────────────

        /// <summary>
        /// Returns whether the storage account behind this connector is configured as having Data Lake Gen2 / hierarchical namespace enabled,
        /// as set by the connector's <see cref="AzureBlobStorageDataConnector.UseHierarchicalNamespace"/> flag.
        /// </summary>
        public Task<bool> HasHierarchicalNamespace(CancellationToken cancellationToken)
        {
            // No request is made. The result mirrors the connector setting and completes
            // synchronously.
            return Task.FromResult(connector.UseHierarchicalNamespace);
        }

        // ───────────────────────────────────────────────────────────────────
        // FILE READ
        // ───────────────────────────────────────────────────────────────────

        /// <summary>
        /// Downloads a remote file into the specified stream.
        /// </summary>
        public async Task<Tuple<string, long?>> DownloadFileToStream(string remoteSourceFile, Stream destinationStream, CancellationToken cancellationToken)
        {
            // Requires a non-null path. The caller keeps ownership of destinationStream, which is
            // neither disposed nor repositioned here.
            if (remoteSourceFile is null) throw new ArgumentNullException(nameof(remoteSourceFile));

            // Under a blob-scoped SAS the requested path is replaced by the scoped blob path or
            // rejected. Other scopes use the path unchanged in the constructor's container.
            var blobPath = blobContainerClientResolver.Scope == SasScope.Blob ? CoerceBlobPathToScope(remoteSourceFile) : remoteSourceFile;
            var response = await blobContainerClientResolver.GetBlobClient(containerName, blobPath).DownloadAsync(cancellationToken);
            // Disposing the download info releases the network content stream after the copy
            // finishes.
            using var downloadInfo = response.Value;
            // Content is copied with a 64 KiB buffer (0x10000 = 65536 bytes), honouring
            // cancellation.
            await response.Value.Content.CopyToAsync(destinationStream, bufferSize: 0x10000, cancellationToken);
            // The returned name comes from the requested path, not the coerced one. Example:
            // "in/data.csv" yields the file name "data.csv" after sanitising. The length is the
            // service's content length and may be null.
            return new Tuple<string, long?>(ContractsUtil.SanitizeNameForFileSystem(NixBasedPathUtil.GetFileNameWithExtension(remoteSourceFile), null), response.Value.ContentLength);
        }

        /// <summary>
        /// Under a blob-scoped SAS, a path that matches neither the scoped blob nor its file name
        /// throws instead of returning false.
        /// </summary>
        public async Task<bool> CheckFileExists(string remoteFilePath, CancellationToken cancellationToken)
        {
            if (remoteFilePath is null) throw new ArgumentNullException(nameof(remoteFilePath));
            var blobPath = blobContainerClientResolver.Scope == SasScope.Blob ? CoerceBlobPathToScope(remoteFilePath) : remoteFilePath;
            var response = await blobContainerClientResolver.GetBlobClient(containerName, blobPath).ExistsAsync(cancellationToken);
            return response.Value;
        }

        // ───────────────────────────────────────────────────────────────────
        // FILE WRITE
        // ───────────────────────────────────────────────────────────────────

        public async Task UploadStream(Stream sourceStream, string destinationPath, bool overwriteIfExists, CancellationToken cancellationToken)
        {
            if (sourceStream is null) throw new ArgumentNullException(nameof(sourceStream));
            if (destinationPath is null) throw new ArgumentNullException(nameof(destinationPath));

            var blobPath = blobContainerClientResolver.Scope == SasScope.Blob ? CoerceBlobPathToScope(destinationPath) : destinationPath;
            await blobContainerClientResolver
                .GetBlobClient(containerName, blobPath)
                .UploadAsync(sourceStream, overwrite: overwriteIfExists, cancellationToken: cancellationToken);
        }

        // ───────────────────────────────────────────────────────────────────
        // BLOB DELETE
        // ───────────────────────────────────────────────────────────────────

        public async Task DeleteBlob(string remoteBlobPath, CancellationToken cancellationToken)
        {
            // DeleteIfExists makes a missing blob a silent no-op rather than an error.
            if (remoteBlobPath is null) throw new ArgumentNullException(nameof(remoteBlobPath));
            var blobPath = blobContainerClientResolver.Scope == SasScope.Blob ? CoerceBlobPathToScope(remoteBlobPath) : remoteBlobPath;
            await blobContainerClientResolver
                .GetBlobClient(containerName, blobPath)
                .DeleteIfExistsAsync(cancellationToken: cancellationToken);
        }

        // ───────────────────────────────────────────────────────────────────
        // FOLDER EXISTS CHECK
        // ───────────────────────────────────────────────────────────────────

        /// <summary>
        /// Virtual folders don't really exist apart from blobs that are nested under them.
        /// For blob storage with non-existent hierarchical namespace, there's no way to check if a folder exists
        /// we can only check if a blob exists and determine the folder status from there.
        /// </summary>
        public async Task<bool> CheckFolderExists(string remoteFolderPath, CancellationToken cancellationToken)
        {
            if (remoteFolderPath is null) throw new ArgumentNullException(nameof(remoteFolderPath));

            var blobClient = blobContainerClientResolver.GetBlobClient(containerName, remoteFolderPath);

            if ((await blobClient.ExistsAsync(cancellationToken)).Value)
            {
                var properties = await blobClient.GetPropertiesAsync(conditions: null, cancellationToken);
                // Both conditions must hold. An empty blob that still carries a hash is not
                // treated as a folder.
                return properties != null && properties.Value.ContentLength == 0 && (properties.Value.ContentHash == null || properties.Value.ContentHash.Length == 0);
            }

            return false;
        }

        // ───────────────────────────────────────────────────────────────────
        // CREATE FOLDER
        // ───────────────────────────────────────────────────────────────────

        /// <summary>
        /// Creates a folder at the specified remote folder path.
        ///
        /// Only supported when hierarchical namespace is enabled: an empty temporary blob is uploaded under the
        /// folder path, which makes the storage service create the directory, and the blob is then deleted.
        /// </summary>
        public async Task CreateFolder(string newFolderPath, CancellationToken cancellationToken)
        {
            if (newFolderPath is null) throw new ArgumentNullException(nameof(newFolderPath));

            if (!connector.UseHierarchicalNamespace)
                throw new InvalidOperationException("Creating folders is supported only when hierarchical namespace is enabled.");

            var containerClient = blobContainerClientResolver.GetContainerClient(containerName);
            // The random suffix keeps the placeholder from colliding with an existing blob under
            // the new folder.
            var placeholderBlobPath = NixBasedPathUtil.Combine(newFolderPath, $"morph_create_folder_{Guid.NewGuid():N}");
            var blobClient = containerClient.GetBlobClient(placeholderBlobPath);
            // Stream.Null uploads zero bytes. overwrite true means a rare name clash replaces
            // rather than fails.
            await blobClient.UploadAsync(System.IO.Stream.Null, overwrite: true, cancellationToken: cancellationToken);
            // If this delete is cancelled or fails, the empty placeholder blob remains under the
            // folder.
            await blobClient.DeleteIfExistsAsync(cancellationToken: cancellationToken);
        }

        // ───────────────────────────────────────────────────────────────────
        // COPY FILE
        // ───────────────────────────────────────────────────────────────────
        
        public async Task CopyFile(string filePath, string destinationFolderPath, CancellationToken cancellationToken)
        {
            if (filePath is null) throw new ArgumentNullException(nameof(filePath));
            if (destinationFolderPath is null) throw new ArgumentNullException(nameof(destinationFolderPath));

            // Blob naming convention: the file's own name is preserved in the copy, joined onto the
            // destination folder path.
            var destinationBlobPath = NixBasedPathUtil.Combine(destinationFolderPath, NixBasedPathUtil.GetFileNameWithExtension(filePath));

            // Normalize both paths.
            filePath = NixBasedPathUtil.PreparePath(filePath, false, false, false);
            destinationBlobPath = NixBasedPathUtil.PreparePath(destinationBlobPath, false, false, false);

            // Paths are used as given here; the blob-scope coercion applied by the other
            // single-blob methods is not applied.
            var sourceBlobClient = blobContainerClientResolver.GetBlobClient(containerName, filePath);
            var destinationBlobClient = blobContainerClientResolver.GetBlobClient(containerName, destinationBlobPath);

            // Blob copy is server-to-server (a "copy blob from URL" operation), so no content is downloaded
            // and re-uploaded through Morph — the storage service does the whole copy itself.
            var copyOperation = await destinationBlobClient.StartCopyFromUriAsync(sourceBlobClient.Uri, cancellationToken: cancellationToken);

            // A blob copy is asynchronous on the service side even within the same account: StartCopyFromUri
            // returns once the copy has been *queued*, and the destination blob stays in a 'pending' copy
            // state until the service finishes transferring the data. Waiting for completion here means the
            // copy command only ever succeeds for a finished copy — a caller relying on the step succeeding
            // can immediately use the destination file downstream.
            await copyOperation.WaitForCompletionAsync(cancellationToken);
        }

        // ───────────────────────────────────────────────────────────────────
        // RENAME / MOVE BLOB
        // ───────────────────────────────────────────────────────────────────

        public async Task Unused_RenameBlobAsync(string oldPath, string newPath, CancellationToken cancellationToken)
        {
            if (oldPath == null) throw new ArgumentNullException(nameof(oldPath));
            if (newPath == null) throw new ArgumentNullException(nameof(newPath));

            var container = blobContainerClientResolver.GetContainerClient(containerName);
            var oldBlob = container.GetBlobClient(oldPath);
            var newBlob = container.GetBlobClient(newPath);

            // Rename = server-side copy followed by delete of the original
            var copyOperation = await newBlob.StartCopyFromUriAsync(oldBlob.Uri, cancellationToken: cancellationToken);

            // Wait for copy to complete before deleting
            var copyResponse = await copyOperation.WaitForCompletionAsync(cancellationToken);
            if (copyResponse.GetRawResponse().IsError)
                throw new Exception("Blob copy failed: " + copyResponse.GetRawResponse().ReasonPhrase);

            await oldBlob.DeleteIfExistsAsync(cancellationToken: cancellationToken);
        }

        public void Dispose()
        {
        }

        // ───────────────────────────────────────────────────────────────────
        // CONTAINERS
        // ───────────────────────────────────────────────────────────────────

        /// <summary>
        /// Returns the list of container names available in the configured Azure Blob Storage account.
        /// </summary>
        public async Task<List<string>> ListContainersAsync(CancellationToken token)
        {
            switch (connector.AuthenticationType)
            {
                case AzureBlobStorageAuthenticationType.InteractiveMsal: {
                    var pageable = blobServiceClient.GetBlobContainersAsync(cancellationToken: token);
                    var containerList = new List<string>();
                    await foreach (var container in pageable)
                        containerList.Add(container.Name);
                    return containerList;
                }
                case AzureBlobStorageAuthenticationType.ContainerSas: {
                    // The scoped container is the only one we know about for sure from the SAS URL.
                    var scoped = blobContainerClientResolver.ScopedContainerName;
                    // A SAS URL from which no container could be derived is rejected, so callers
                    // never receive a blank name.
                    if (string.IsNullOrWhiteSpace(scoped))
                        throw new InvalidOperationException("Could not determine the container scoped by the provided SAS URL.");
                    return new List<string> { scoped };
                }
                default:
                    throw new UnsupportedEnumValueException(connector.AuthenticationType);
            }
        }

        // ───────────────────────────────────────────────────────────────────
        // COMMANDS
        // ───────────────────────────────────────────────────────────────────

        private Task<AzureBlobStorageTransferCommandContext> AzureBlobStorageCommandContext(AzureBlobStorageCommandBase command, CancellationToken cancellationToken, ParameterCollection operationParameters = null)
        {
            // The container setting is evaluated against operationParameters when given, otherwise
            // against the module's parameters, with the action's first input. Among the command
            // methods only CopyFolderAsync supplies operationParameters.
            var actualContainerName = command.Container.GetTextValue(operationParameters ?? command.Action.Module.Parameters, command.Action.FirstInput, false);

            switch (connector.AuthenticationType)
            {
                case AzureBlobStorageAuthenticationType.InteractiveMsal: {
                    // Choosing the default container without a configured default partition fails
                    // here with a specific message, rather than with the generic one below.
                    if (command.UseDefaultContainer && string.IsNullOrWhiteSpace(connector.DefaultPartition))
                    {
                        throw new InvalidOperationException("You chose to use the default container, but no default partition is configured");
                    }

                    // Precedence example: command "logs" with UseDefaultContainer off gives
                    // "logs". Command "" with default "raw" gives "raw". UseDefaultContainer on
                    // always gives "raw".
                    if (string.IsNullOrWhiteSpace(actualContainerName) || command.UseDefaultContainer)
                    {
                        actualContainerName = connector.DefaultPartition;
                    }

                    // Reached only when neither the command nor the connector names a container.
                    if (string.IsNullOrWhiteSpace(actualContainerName))
                        throw new InvalidOperationException("No container name or default partition was specified.");

                    return Task.FromResult(new AzureBlobStorageTransferCommandContext(actualContainerName));
                }
                case AzureBlobStorageAuthenticationType.ContainerSas: {
                    // The SAS URL fixes the container; a command-level container that conflicts with it is rejected.
                    var scopedContainerName = blobContainerClientResolver.ScopedContainerName;
                    // A conflict needs all three conditions. Example: scoped "data" accepts a
                    // command value of "DATA" or blank. It rejects "other" unless
                    // UseDefaultContainer is on, in which case "other" is ignored.
                    if (!command.UseDefaultContainer
                        && !string.IsNullOrWhiteSpace(actualContainerName)
                        && !string.Equals(actualContainerName, scopedContainerName, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException("The command's container setting conflicts with the container '" + scopedContainerName + "' fixed by the SAS URL. Remove the container override or disable 'Use partition specified at model level'.");
                    }

                    // SAS commands always run against the scoped container, whatever the command's
                    // setting.
                    return Task.FromResult(new AzureBlobStorageTransferCommandContext(scopedContainerName));
                }
                default:
                    throw new UnsupportedEnumValueException(connector.AuthenticationType);
            }
        }

        /// <summary>
        /// When a SAS URL is scoped to a specific blob, any incoming blob path must be reduced to that blob.
        /// Returns the actual blob path to use for single-blob operations.
        /// </summary>
        private string CoerceBlobPathToScope(string requestedBlobPath)
        {
            var scopedBlob = blobContainerClientResolver.ScopedBlobName;

            // A blank request maps straight to the scoped blob.
            if (string.IsNullOrWhiteSpace(requestedBlobPath))
                return scopedBlob;

            // Normalised before comparison so formatting differences do not cause a mismatch with
            // the scoped name.
            var normalized = NixBasedPathUtil.PreparePath(requestedBlobPath, false, false, false);
            if (string.Equals(normalized, scopedBlob, StringComparison.OrdinalIgnoreCase))
                return scopedBlob;

            // Accept a terminal-filename match: Morph upstream commands (e.g. CopyFile) combine the source
            // file name into a destination path, which would otherwise miss the exact scoped blob path.
            var normalizedTail = NixBasedPathUtil.GetFileNameWithExtension(normalized);
            var scopedTail = NixBasedPathUtil.GetFileNameWithExtension(scopedBlob);
            // Example: scoped "in/report.csv". A request for "out/report.csv" matches by file name
            // and returns "in/report.csv", so the operation acts on the scoped blob rather than on
            // "out/". A request for "in/other.csv" throws.
            if (string.Equals(normalizedTail, scopedTail, StringComparison.OrdinalIgnoreCase))
                return scopedBlob;

            throw new InvalidOperationException($"The SAS URL is scoped to container '{blobContainerClientResolver.ScopedContainerName}' and blob '{scopedBlob}', but the command targets '{normalized}'. Use a container-scoped or account-scoped SAS URL, or update the command paths to match the SAS-scoped blob.");
        }

        /// <summary>
        /// Parameters, project and command are required. The local folder is resolved to an
        /// absolute path through the project, and the remote file path is evaluated as text.
        /// </summary>
        public async Task<Field[]> DownloadFileAsync(AzureBlobStorageCommandDownloadFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var localFilePath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, input, false);

            await client.DownloadFileAsync(commandContext, remoteFilePath, localFilePath, command.FileExistsOption, cancellationToken);
            // The input dataset passes through unchanged. With no input or no dataset an empty
            // field array is returned.
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// The local file path is made absolute through the project. The file-exists option is
        /// passed through to the transfer client.
        /// </summary>
        public async Task<Field[]> UploadFileAsync(AzureBlobStorageCommandUploadFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var localFilePath = command.LocalFilePath.GetAbsolutePathValue(project, parameters, input);
            var remoteFilePath = command.RemoteFolderPath.GetTextValue(parameters, input, false);

            await client.UploadFileAsync(commandContext, localFilePath, remoteFilePath, command.FileExistsOption, false, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Resolves the local folder through the project and passes the command's folder-exists
        /// option to the transfer client.
        /// </summary>
        public async Task<Field[]> DownloadFolderAsync(AzureBlobStorageCommandDownloadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input, false);

            await client.DownloadFolderAsync(commandContext, localFolderPath, remoteFolderPath, command.DownloadFolderExistsOption, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Follows the same pattern as the other command methods. It resolves the container,
        /// evaluates the paths and delegates to the transfer client with the command's
        /// upload-folder-exists option.
        /// </summary>
        public async Task<Field[]> UploadFolderAsync(AzureBlobStorageCommandUploadFolder command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input, false);

            await client.UploadFolderAsync(commandContext, localFolderPath, remoteFolderPath, command.UploadFolderExistsOption, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Returns fields built from the listing and the command's columns, not the input's fields.
        /// IncludeSubfolders decides whether the client lists recursively.
        /// </summary>
        public async Task<Field[]> ListFilesAsync(AzureBlobStorageCommandListFiles command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset, false);
            var includeSubfolders = command.IncludeSubfolders;
            var cloudFilesResult = await client.ListFilesAsync(commandContext, remoteFolderPath, cancellationToken, includeSubfolders);

            return CloudFilesHelper.ConvertCloudFilesListToFiledSet(cloudFilesResult, command.Columns, cancellationToken);
        }

        /// <summary>
        /// The command's file-not-found option decides how a missing blob is handled by the
        /// transfer client.
        /// </summary>
        public async Task<Field[]> DeleteFileAsync(AzureBlobStorageCommandDeleteFile command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var remoteFilePath = command.RemoteFilePath.GetTextValue(parameters, input, false);

            await client.DeleteFileAsync(commandContext, remoteFilePath, command.FileNotFoundOption, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Input is required because the blob paths are read from the dataset column named by
        /// FileListColumnName.
        /// </summary>
        public async Task<Field[]> DownloadFilesAsync(AzureBlobStorageCommandDownloadFiles command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (input is null) throw new ArgumentNullException(nameof(input));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, parameters, input);
            var blobFilePaths = FileListUtil.GetUniqueFilePathsFromDataset(input.Dataset, command.FileListColumnName);

            await client.DownloadListOfFilesAsync(commandContext, blobFilePaths, localFolderPath, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Local paths are read from the dataset column and made absolute against the project
        /// before upload.
        /// </summary>
        public async Task<Field[]> UploadFilesAsync(AzureBlobStorageCommandUploadFiles command, Project project, ParameterCollection parameters, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (input is null) throw new ArgumentNullException(nameof(input));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);

            var localFilePaths = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(input.Dataset, command.FileListColumnName, project);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, input, false);

            // Options for overwrite are not implemented yet
            await client.UploadListOfFilesAsync(commandContext, localFilePaths, remoteFolderPath, false, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Takes no parameter collection. The blob paths come only from the input dataset's named
        /// column.
        /// </summary>
        public async Task<Field[]> DeleteFilesAsync(AzureBlobStorageCommandDeleteFiles command, Project project, MetaDataset input, CancellationToken cancellationToken)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (project is null) throw new ArgumentNullException(nameof(project));
            if (input is null) throw new ArgumentNullException(nameof(input));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var blobFilePaths = FileListUtil.GetUniqueFilePathsFromDataset(input.Dataset, command.FileListColumnName);

            await client.DeleteListOfFiles(commandContext, blobFilePaths, command.FileNotFoundOption, cancellationToken);
            return input?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// Returns a field set built from the folder listing and the command's columns, not the
        /// input's fields.
        /// </summary>
        public async Task<Field[]> ListFoldersAsync(AzureBlobStorageCommandListFolders command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));
            if (parameters is null) throw new ArgumentNullException(nameof(parameters));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var remoteFolderPath = command.RemoteFolderPath.GetTextValue(parameters, metaDataset, false);
            var cloudFilesResult = await client.ListFoldersAsync(commandContext, remoteFolderPath, cancellationToken);

            return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(cloudFilesResult, command.Columns, cancellationToken);
        }

        /// <summary>
        /// The folder path is the parent path and folder name joined. Creation goes through the
        /// transfer client with the command's folder-exists option, not through CreateFolder on
        /// this class.
        /// </summary>
        public async Task<Field[]> CreateFolderAsync(AzureBlobStorageCommandCreateFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var parentFolder = command.ParentFolderPath.GetTextValue(parameters, metaDataset, false);
            var folderName = command.FolderName.GetTextValue(parameters, metaDataset, false);
            var folderPath = NixBasedPathUtil.Combine(parentFolder, folderName);

            await client.CreateFolderAsync(commandContext, folderPath, command.FolderExistsOption, cancellationToken);
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// The only command that passes its parameters into container resolution. Its container
        /// setting is therefore evaluated against them rather than the module's parameters.
        /// </summary>
        public async Task<Field[]> CopyFolderAsync(AzureBlobStorageCommandCopyFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken, parameters);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var destinationFolderPath = command.DestinationPath.GetTextValue(parameters, metaDataset, false);
            var sourceFolderPath = command.FolderPath.GetTextValue(parameters, metaDataset, false);

            await client.CopyFolderAsync(commandContext, sourceFolderPath, destinationFolderPath, command.CopyFolderExistsOption, cancellationToken);
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }

        /// <summary>
        /// The command's folder-not-found option decides how the transfer client handles a missing
        /// folder.
        /// </summary>
        public async Task<Field[]> DeleteFolderAsync(AzureBlobStorageCommandDeleteFolder command, ParameterCollection parameters, CancellationToken cancellationToken, MetaDataset metaDataset = null)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));

            var commandContext = await AzureBlobStorageCommandContext(command, cancellationToken);
            var client = new AzureBlobStorageTransferClient(connector, fileSessionPool);
            var folderPath = command.FolderPath.GetTextValue(parameters, metaDataset, false);

            await client.DeleteFolderAsync(commandContext, folderPath, command.FolderNotFoundOption, cancellationToken);
            return metaDataset?.Dataset?.Fields ?? Array.Empty<Field>();
        }
    }
}
