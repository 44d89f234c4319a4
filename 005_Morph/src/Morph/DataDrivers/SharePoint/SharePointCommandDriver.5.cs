/*
 * Carries out SharePoint file commands and the Microsoft Graph HTTP helpers behind them. Each
 * command method checks its arguments, turns the command into a connection id, awaits a transfer
 * client for that id and resolves its path values from the action's module parameters and first
 * input. It then hands the work to the client, passing the command's conflict options through
 * unchanged. The private helpers build Graph URLs from `_graphApiUrl` and call
 * `integratorService`. They treat a 404 `ApiException` as a normal "missing" result in some
 * places, and they upload a stream in chunks through an upload session.
 */
using System.Collections;
using System.Net;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Datasets;
using Morph.CSContracts.Datatypes;
using Morph.CSContracts.MetaData;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Http;
using Morph.DataDrivers.Http.Model;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.SharePoint.Dto;
using Morph.DataDrivers.SharePoint.Internal;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.SharePoint;

public partial class SharePointCommandDriver : IDisposable
{
    /// <summary>
    /// Renames in place: the new path keeps the old folder's parent and swaps only the last
    /// segment, so "/Docs/Old" with new name "New" targets "/Docs/New".
    /// </summary>
    public async Task RenameFolder(
        SharePointCommandRenameFolder renameFolder,
        CancellationToken cancellationToken = default)
    {
        // Checked before any member access, so a null command fails with `ArgumentNullException`
        // rather than a null dereference.
        if (renameFolder is null)
            throw new ArgumentNullException(nameof(renameFolder));

        var connectionId = ResolveLibraryName(renameFolder);
        // The client is looked up per call from the resolved connection id, and every transfer
        // context below is built from the same id.
        var fileTransferClient = await GetTransferClientAsync(connectionId, cancellationToken);
        
        // Both values may depend on module parameters or the action's first input, so they are
        // resolved at run time rather than read as literals.
        var folderPath = renameFolder.FolderPath.GetTextValue(renameFolder.Action.Module.Parameters, renameFolder.Action!.FirstInput);
        var newName = renameFolder.NewName.GetTextValue(renameFolder.Action.Module.Parameters, renameFolder.Action!.FirstInput);
        var newFolderPath = NixBasedPathUtil.Combine(NixBasedPathUtil.GetParentFolderPath(folderPath), newName);
        
        // What happens when the source is missing or the target name is taken is left to the
        // client, driven by the two options.
        await fileTransferClient.RenameFolderAsync(
            CreateTransferContext(connectionId),
            folderPath,
            newFolderPath,
            renameFolder.FolderNotFoundOption,
            renameFolder.FolderExistsOption,
            cancellationToken);
    }

    public async Task DeleteFile(
        SharePointCommandDeleteFile deleteFile,
        Project? project,
        CancellationToken cancellationToken = default)
    {
        if (deleteFile is null)
            throw new ArgumentNullException(nameof(deleteFile));
        // A null project is rejected even here, so every command method in this class needs a
        // project except `RenameFolder`.
        if (project is null)
            throw new ArgumentNullException(nameof(project));
        var connectionId = ResolveLibraryName(deleteFile);
        var fileTransferClient = await GetTransferClientAsync(connectionId, cancellationToken);
        var remoteFilePath = deleteFile.RemoteFilePath.GetTextValue(deleteFile.Action.Module.Parameters, deleteFile.Action!.FirstInput);
        await fileTransferClient.DeleteFileAsync(
            CreateTransferContext(connectionId),
            remoteFilePath,
            deleteFile.FileNotFoundOption,
            cancellationToken);
    }

    public async Task UploadFile(
        SharePointCommandUploadFile uploadFile,
        Project? project,
        CancellationToken cancellationToken = default)
    {
        if (uploadFile is null)
            throw new ArgumentNullException(nameof(uploadFile));
        if (project is null)
            throw new ArgumentNullException(nameof(project));
        var connectionId = ResolveLibraryName(uploadFile);
        var fileTransferClient = await GetTransferClientAsync(connectionId, cancellationToken);
        var remoteFolderPath = uploadFile.RemoteFolderPath.GetTextValue(uploadFile.Action.Module.Parameters, uploadFile.Action!.FirstInput);

        // The local path is made absolute against the project, while the remote folder stays as
        // resolved text.
        var localFilePath = uploadFile.LocalFilePath.GetAbsolutePathValue(
            project,
            uploadFile.Action.Module.Parameters,
            uploadFile.Action!.FirstInput);

        // Passes `true` for the flag that `UploadFolder` sets to `false` for each of its files.
        await fileTransferClient.UploadFileAsync(
            CreateTransferContext(connectionId),
            localFilePath,
            remoteFolderPath,
            uploadFile.FileExistsOption,
            true,
            cancellationToken);
    }

    public async Task UploadFolder(
        SharePointCommandUploadFolder uploadFolder,
        Project? project,
        CancellationToken cancellationToken = default)
    {
        if (uploadFolder is null)
            throw new ArgumentNullException(nameof(uploadFolder));
        if (project is null)
            throw new ArgumentNullException(nameof(project));
        
        var connectionId = ResolveLibraryName(uploadFolder);
        var fileTransferClient = await GetTransferClientAsync(connectionId, cancellationToken);

        var remoteFolderPath = uploadFolder.RemoteFolderPath.GetTextValue(uploadFolder.Action.Module.Parameters, uploadFolder.Action!.FirstInput);
        var localFolderPath = uploadFolder.LocalFolderPath.GetAbsolutePathValue(project, uploadFolder.Action.Module.Parameters, uploadFolder.Action!.FirstInput);
        // The parent is used as the base for relative paths so the uploaded folder's own name is
        // recreated remotely.
        var localFolderParentPath = NixBasedPathUtil.GetParentFolderPath(localFolderPath)!;

        // A null pattern matches every file, and `Recursive` decides whether subfolders are
        // searched.
        var filePaths = uploadFolder.WildcardPattern is null 
            ? Directory.EnumerateFiles(localFolderPath, "*.*", uploadFolder.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly) 
            : Directory.EnumerateFiles(localFolderPath, uploadFolder.WildcardPattern, uploadFolder.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        
        // Files are uploaded one at a time. An exception stops the loop, and files already sent
        // stay uploaded.
        foreach (var filePath in filePaths)
        {
            // Example: local folder "C:/data/reports" and file "C:/data/reports/sub/a.csv" give
            // the relative path "reports/sub/a.csv", whose parent is "reports/sub". With remote
            // "/Shared" the combined target is "/Shared/reports/sub".
            var fileRemoteFolderPath = NixBasedPathUtil.GetParentFolderPath(NixBasedPathUtil.GetRelativePath(filePath, localFolderParentPath));
            // Converting the platform separator to '/' keeps remote paths in forward-slash form
            // when running on Windows.
            var fileRemoteFolderPathCombined = NixBasedPathUtil.Combine(remoteFolderPath, fileRemoteFolderPath)!
                .Replace(Path.DirectorySeparatorChar, '/');
            
            await fileTransferClient.UploadFileAsync(
                CreateTransferContext(connectionId),
                filePath,
                fileRemoteFolderPathCombined,
                uploadFolder.FileExistsOption,
                false,
                cancellationToken);
        }
    }

    /// <summary>
    /// `isFile` selects which Graph path form is probed. Null, empty or whitespace input throws
    /// before any request is made.
    /// </summary>
    public async Task<bool> CheckFolderExists(string? folderPath, bool isFile, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(folderPath))
            throw new ArgumentNullException(nameof(folderPath));
        var endpoint = isFile
            ? "/drive/items/root:/" + NormalizeSeparators(folderPath) + ":?select=name"
            : "/drive/root:/" + NormalizeSeparators(folderPath) + ":?select=name";
        var requestUrl = new Uri(new Uri(_graphApiUrl), endpoint).ToString();
        try
        {
            // Only the headers are read. Any completed request counts as existing.
            await integratorService.GetRequest(requestUrl).ExecuteGetHeaders(cancellationToken);
            return true;
        }
        catch (ApiException ex) when (ex.Code == (int)HttpStatusCode.NotFound)
        {
            // A 404 maps to `false`; every other API error still propagates to the caller.
            return false;
        }
    }

    /// <summary>
    /// Sends a bodiless POST to the children endpoint of the given path. The site URL, content type
    /// and conflict behavior "fail" travel as request headers.
    /// </summary>
    private async Task CreateFolderWithHttp(string? fullFolderPath,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(fullFolderPath))
            throw new ArgumentNullException(nameof(fullFolderPath));
        var siteUrl = await ReadSiteUrlAsync(cancellationToken);
        var endpointUrl = $"/drive/root:/{NormalizeSeparators(fullFolderPath)}:/children";
        var requestUrl = new Uri(new Uri(_graphApiUrl), endpointUrl).ToString();
        await integratorService.PostRequest(requestUrl)
            .NoBody()
            .WithRequestHeaders(
                Tuple.Create("name", new [] { siteUrl }.AsEnumerable()),
                Tuple.Create("Content-Type", new [] { "application/json" }.AsEnumerable()),
                Tuple.Create("@microsoft.graph.conflictBehavior", new [] { "fail" }.AsEnumerable())
            )
            .ExecuteGetHeaders(cancellationToken);
    }

    private async Task<Dictionary<int, SharePointUserReference>> ReadUserReferences(
        IEnumerable<JToken> driveEntities,
        CancellationToken cancellationToken)
    {
        var userReferencesMap = new Dictionary<int, SharePointUserReference>();
        // `Distinct` collapses repeated ids, so each user is fetched at most once even if many
        // entities share it.
        var accessKeys = EnumerateIntegers(driveEntities).Distinct().ToArray();
        foreach (var accessKey in accessKeys)
        {
            // Cancellation is checked between lookups, so a long list can be stopped part way
            // through.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A user that returns 404 is skipped and left out of the map, so callers must
                // expect missing keys.
                userReferencesMap[accessKey] = await GetUserReferenceAsync(accessKey, cancellationToken);
            }
            catch (ApiException ex) when (ex.Code == (int)HttpStatusCode.NotFound)
            {
            }
        }

        return userReferencesMap;
    }

    /// <summary>
    /// Reads one chunk ahead so that the last non-empty chunk goes to the finish call and all
    /// earlier chunks go out as fragments. Example with chunk size 4 and a 10-byte stream:
    /// fragments at offsets 0 and 4, then finish with 2 bytes at offset 8.
    /// </summary>
    private async Task UploadFileContentHttp(
        Stream stream,
        string targetFolderPath,
        bool overwrite,
        int chunkSizeInBytes,
        CancellationToken cancellationToken)
    {
        var (uploadSessionFileId, uploadSessionBytesSuccessfullyUploaded) = await StartUploadSessionAsync(
            targetFolderPath,
            overwrite,
            cancellationToken);

        var buffer = new byte[chunkSizeInBytes];
        var bytesRead = await ReadStreamChunkAsync(stream, buffer, 0, chunkSizeInBytes, cancellationToken);
        // An empty stream still finishes the session with zero bytes, so an empty file is created.
        if (bytesRead <= 0)
        {
            await FinishUploadSessionAsync(
                uploadSessionFileId,
                uploadSessionBytesSuccessfullyUploaded,
                targetFolderPath,
                Array.Empty<byte>(),
                0,
                cancellationToken);
            return;
        }

        while (true)
        {
            // A fresh buffer is needed because the current one is still pending upload until this
            // read shows whether it is the last.
            var nextBuffer = new byte[chunkSizeInBytes];
            var nextBufferReadCount = await ReadStreamChunkAsync(stream, nextBuffer, 0, chunkSizeInBytes, cancellationToken);

            if (nextBufferReadCount <= 0)
            {
                await FinishUploadSessionAsync(
                    uploadSessionFileId,
                    uploadSessionBytesSuccessfullyUploaded,
                    targetFolderPath,
                    buffer.Length == bytesRead
                        ? buffer
                        : buffer.AsSpan(0, bytesRead).ToArray(),
                    bytesRead,
                    cancellationToken);
                break;
            }

            await UploadFragmentAsync(
                uploadSessionFileId,
                uploadSessionBytesSuccessfullyUploaded,
                buffer,
                bytesRead,
                targetFolderPath,
                cancellationToken);

            // The offset advances by the bytes actually read, so a short read in the middle of the
            // stream still keeps the next fragment's offset correct.
            uploadSessionBytesSuccessfullyUploaded += bytesRead;
            buffer = nextBuffer;
            bytesRead = nextBufferReadCount;
        }
    }
}
