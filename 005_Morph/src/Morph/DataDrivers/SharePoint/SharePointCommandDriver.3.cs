using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.SharePoint.Dto;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Morph.DataDrivers.Util;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.SharePoint;

/// <summary>
/// Driver for executing SharePoint commands.
/// </summary>
public partial class SharePointCommandDriver : IDisposable
{
    /// <summary>
    /// Uploads local files to SharePoint folder.
    /// </summary>
    /// <param name="command">Command with remote folder path, list of local files, etc.</param>
    /// <param name="project">Project containing command.</param>
    /// <param name="dataset">Dataset that contains local file paths.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task UploadFiles(SharePointCommandUploadFiles command, Project project, Morph.FSContracts.Dataset dataset, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException("command");
        if (project == null) throw new ArgumentNullException("project");
        if (dataset == null) throw new ArgumentNullException("dataset");

        // The library name is resolved again for the transfer context below; both calls must
        // return the same library for the upload to target the client's library.
        var sc = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);

        // Duplicate paths in the dataset column are collapsed, so each file is uploaded once.
        var localFiles = FileListUtil.GetUniqueAbsoluteFilePathsFromDataset(dataset, command.FileListColumnName, project);

        var remoteFolder = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        // The fourth argument is passed as false on every call from this method.
        await sc.UploadListOfFilesAsync(CreateTransferContext(ResolveLibraryName(command)), localFiles, remoteFolder, false, cancellationToken);
    }

    /// <summary>
    /// List files in SharePoint folder.
    /// </summary>
    /// <param name="command">Command with remote folder path, list of colum,etc.</param>
    /// <param name="project">Project containing command.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task<Morph.FSContracts.Field[]> ListFiles(SharePointCommandListFiles command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException("command");
        if (project == null) throw new ArgumentNullException("project");

        var libraryName = ResolveLibraryName(command);

        var sc = await GetTransferClientAsync(libraryName, cancellationToken);

        var remoteFolder = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        var remoteFolderContents = await sc.ListFilesAsync(CreateTransferContext(libraryName), remoteFolder, cancellationToken);

        return CloudFilesHelper.ConvertCloudFilesListToFiledSet(remoteFolderContents, command.Columns, cancellationToken);
    }

    /// <summary>
    /// Download files from SharePoint folder.
    /// </summary>
    /// <param name="command">Command with remote file path, local file path, and file existence options.</param>
    /// <param name="project">Project containing command.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task DownloadFile(SharePointCommandDownloadFile command, Project project, CancellationToken cancellationToken)
    {
        if (command == null) throw new ArgumentNullException("command");
        if (project == null) throw new ArgumentNullException("project");

        var libraryName = ResolveLibraryName(command);

        var sc = await GetTransferClientAsync(libraryName, cancellationToken);

        // The extra false argument is passed here only; the folder path reads use the default
        // form.
        var remoteFilePath = command.RemoteFilePath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput, false);

        // The local folder is resolved to an absolute path against the project, so relative values
        // are taken from the project location.
        var localFolderPath = command.LocalFolderPath.GetAbsolutePathValue(project, command.Action.Module.Parameters, command.Action.FirstInput);

        var fileExistsOption = command.FileExistsOption;
        
        await sc.DownloadFileAsync(CreateTransferContext(libraryName), remoteFilePath, localFolderPath, fileExistsOption, cancellationToken);
    }

    public async Task SetExclusiveLockAsync(string fileUrl, CancellationToken cancellationToken)
    {
        if (String.IsNullOrWhiteSpace(fileUrl))
            throw new ArgumentNullException("File URL must be provided.");

        // The value returned here is sent as the Authorization header, so it must already be a
        // complete header value.
        var accessToken = await ReadSiteUrlAsync(cancellationToken);

        // The path is placed inside single quotes in the URL, so its quotes are doubled.
        var url = $"_api/web/GetFileByServerRelativeUrl('{SharePointUriHelper.EscapeODataStringLiteral(NormalizeSeparators(fileUrl))}')/CheckOut()";

        // A relative URL resolves against _sharePointUrl according to URI rules: without a
        // trailing slash, the last segment of the base is replaced.
        var targetUrl = new Uri(new Uri(_sharePointUrl), url).ToString();

        // Only the response headers are read; the call awaits completion and discards the result.
        await integratorService
               .PostRequest(targetUrl)
               .NoBody()
               .WithRequestHeaders(
               [
                   Tuple.Create("Authorization", (IEnumerable<string>)[accessToken]),
                   Tuple.Create("Accept", (IEnumerable<string>)["application/json;odata=verbose"]),
                   Tuple.Create("Content-Type", (IEnumerable<string>)["application/json;odata=verbose"])
               ]).ExecuteGetHeaders(cancellationToken);
    }

    /// <summary>
    /// Adds an empty file at the target path and starts an upload session for it
    /// </summary>
    /// <param name="targetPath">server relative path of the target file</param>
    /// <param name="overwrite">whether an existing file is overwritten</param>
    /// <param name="cancellationToken">cancellation token</param>
    /// <returns>upload session id and the starting offset</returns>
    private async Task<(Guid, long)> StartUploadSessionAsync(string targetPath, bool overwrite, CancellationToken cancellationToken)
    {
        var accessToken = await ReadSiteUrlAsync(cancellationToken);

        var (folderPath, fileName) = NixBasedPathUtil.SplitPath(targetPath);

        // The folder path and file name are normalized separately, after splitting, so each part
        // of the URL gets its own separator handling; the overwrite flag selects one of two
        // literal fragments placed into the URL.
        var addFileUrl = $"{StringResolver.Lookup(-1523465449)}{NormalizeSeparators(folderPath)}')"
            + $"{StringResolver.Lookup(-1523450654)}{(overwrite ? StringResolver.Lookup(-1523344565) : StringResolver.Lookup(-1523461955))}{StringResolver.Lookup(-1523344578)}"
            + $"{StringResolver.Lookup(-1523450689)}{NormalizeSeparators(fileName)}')";

        var addFileTarget = new Uri(new Uri(_sharePointUrl), addFileUrl).ToString();

        var addFileRequest = integratorService.PostRequest(addFileTarget);
        // Both requests carry an empty body with an explicit content type instead of no body, so
        // the POST still sends a content type header.
        var addFileBody = new StreamCommandObject(new MemoryStream(Array.Empty<byte>()), false);
        addFileBody.SetContentType(StringResolver.Lookup(-1523326337));

        // The add-file request is awaited before the session starts, because the start request
        // addresses the file by its server-relative path and needs it to exist.
        await addFileRequest
               .WithBody(addFileBody)
               .WithRequestHeaders([Tuple.Create("Authorization", (IEnumerable<string>)[accessToken])])
               .ExecuteGetJToken(cancellationToken);

        // The upload id is generated on the client and sent in the start request, so the caller
        // must reuse this same id for every later chunk of the session.
        var uploadId = Guid.NewGuid();

        var startUploadUrl = $"_api/web/GetFileByServerRelativeUrl('{SharePointUriHelper.EscapeODataStringLiteral(NormalizeSeparators(targetPath))}')"
            + $"{StringResolver.Lookup(-1523450710)}{uploadId}')";

        var startUploadTarget = new Uri(new Uri(_sharePointUrl), startUploadUrl).ToString();

        var startUploadRequest = integratorService.PostRequest(startUploadTarget);
        var startUploadBody = new StreamCommandObject(new MemoryStream(Array.Empty<byte>()), false);
        startUploadBody.SetContentType(StringResolver.Lookup(-1523326337));

        await startUploadRequest
               .WithBody(startUploadBody)
               .WithRequestHeaders([Tuple.Create("Authorization", (IEnumerable<string>)[accessToken])])
               .ExecuteGetJToken(cancellationToken);

        // A new session always starts at offset zero, because the file was just created empty by
        // the first request.
        return (uploadId, 0L);
    }

    public async Task<SharePointUserReference> GetUserInformation(int userId, CancellationToken cancellationToken)
    {
        var requestUri = $"{StringResolver.Lookup(-1523466066)}{userId}{StringResolver.Lookup(-1523466094)}";
        var targetUrl = new Uri(new Uri(_sharePointUrl), requestUri).ToString();

        // Unlike the lock and upload requests, this request sets no Authorization header here.
        var result = await integratorService.GetRequest(targetUrl).ExecuteGetJToken(cancellationToken);
        return new SharePointUserReference
        {
            Id = (int?)result[StringResolver.Lookup(-1523382343)] ??
            (int?)result.SelectToken(StringResolver.Lookup(-1523466133)),
            Title = (string)result[StringResolver.Lookup(-1523390135)] ??
            (string)result.SelectToken(StringResolver.Lookup(-1523466146)),
            LoginName = (string)result[StringResolver.Lookup(-1523466160)] ??
            (string)result.SelectToken(StringResolver.Lookup(-1523466176)),
            Email = (string)result[StringResolver.Lookup(-1523378501)] ??
            (string)result[StringResolver.Lookup(-1523466194)] ??
            (string)result.SelectToken(StringResolver.Lookup(-1523466206)) ??
            (string)result.SelectToken(StringResolver.Lookup(-1523466220))
        };
    }

    /// <summary>
    /// Uploads stream contents to the remote path in chunks
    /// </summary>
    /// <param name="stream">source stream</param>
    /// <param name="remotePath">server relative path of the target file</param>
    /// <param name="overwrite">whether an existing file is overwritten</param>
    /// <param name="cancellationToken">cancellation token</param>
    private async Task UploadStreamAsync(Stream stream, string remotePath, bool overwrite, CancellationToken cancellationToken)
    {
        // The chunk size is fixed at 4 MiB (4 * 1024 * 1024 = 4,194,304 bytes), so a 10 MiB stream
        // is sent as chunks of 4, 4 and 2 MiB.
        await UploadStreamChunkAsync(stream, remotePath, 4 * 1024 * 1024, overwrite, cancellationToken);
    }
}
