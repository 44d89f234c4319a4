/*
 * Runs SharePoint file and folder commands for the partial SharePointCommandDriver class. Every
 * file and folder command method first resolves a library name, from the command or from the
 * connector's default partition, then gets a transfer client for that library and passes it the
 * command's paths and names. The file-level commands take their file list from a local folder,
 * capped by TotalFilesLimit. Lower-level helpers call the site's REST API directly through the
 * shared integratorService and siteUrl: one checks connectivity, one fetches a form digest, and
 * the stream download and buffer upload go through GetFileByServerRelativeUrl and
 * GetFolderByServerRelativeUrl.
 */
using System.Dynamic;
using System.Net.Http.Headers;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Commands.Dataset;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.SharePoint.SharePointHelpers;
using Morph.FSContracts;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.SharePoint;

/// <summary>
///     Provide the functionality to execute a wide variety of SharePoint specific commands.
/// </summary>
public partial class SharePointCommandDriver : IDisposable
{
    /// <summary>
    ///     Executes the a download SharePoint command using the provided SharePointDataConnector.
    /// </summary>
    public async Task DownloadFilesAsync(SharePointCommandDownloadFiles command, Project project, Dataset dataset, CancellationToken cancellationToken)
    {
        // Resolving the library can throw InvalidOperationException, so a missing library fails
        // the command before any file is touched.
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);

        // The local folder is evaluated against the module's parameters and the action's first
        // input, so it can differ from one run to the next.
        var localFolderPath = command.LocalFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        var localFiles = CloudFilesHelper.GetLocalFilesToProcess(localFolderPath, command.TotalFilesLimit);
        // The cloud list is computed from the local listing under the same TotalFilesLimit, and
        // the full local list is also passed to every download call.
        var cloudFiles = CloudFilesHelper.GetCloudFilesToProcess(localFiles, command.TotalFilesLimit);

        foreach (var cloudFile in cloudFiles)
        {
            // Cancellation is checked between files, so a cancel stops before the next file and
            // leaves earlier downloads done.
            cancellationToken.ThrowIfCancellationRequested();
            await fileTransferClient.DownloadCloudFileAsync(command.RemoteFolderPath.Id, cloudFile.FileName, localFiles, project, dataset, cancellationToken);
        }
    }

    public async Task UploadFilesAsync(SharePointCommandUploadFiles command, Project project, Dataset dataset, CancellationToken cancellationToken)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        var localFolderPath = command.LocalFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        var localFiles = CloudFilesHelper.GetLocalFilesToProcess(localFolderPath, command.TotalFilesLimit);

        foreach (var localFile in localFiles)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A stream over each local file is opened and disposed at the end of each
            // iteration.
            await using var fileStream = File.OpenRead(Path.Combine(localFolderPath, localFile.FileName));

            // Each file is sent to the folder given by RemoteFolderPath.Id under its local file
            // name.
            await fileTransferClient.UploadCloudFileAsync(command.RemoteFolderPath.Id, localFile.FileName, fileStream, project, dataset, cancellationToken);
        }
    }

    public async Task DeleteFilesAsync(SharePointCommandDeleteFiles command, Project project, Dataset dataset, CancellationToken cancellationToken)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);

        var localFolderPath = command.LocalFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        // The names to delete come from the local folder listing, not from the remote folder, so
        // the remote deletions are named after local files, up to TotalFilesLimit.
        var localFiles = CloudFilesHelper.GetLocalFilesToProcess(localFolderPath, command.TotalFilesLimit);

        foreach (var localFile in localFiles)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await fileTransferClient.DeleteCloudFileAsync(command.RemoteFolderPath.Id, localFile.FileName, project, dataset, cancellationToken);
        }
    }

    public async Task<Field[]> ListFoldersAsync
        (SharePointCommandListFolders command, Project project, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        // The check comes first because the command is dereferenced next to resolve the library.
        if (command == null)
        {
            throw new ArgumentNullException(nameof(command));
        }

        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);

        // Unlike the file commands, which use RemoteFolderPath.Id, this evaluates RemoteFolderPath
        // as a text parameter to get the path to list.
        var currentFolderPath = command.RemoteFolderPath.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);

        // The library name is resolved again here to build the transfer context for the listing
        // call.
        var folders = await fileTransferClient
            .ListFoldersAsync(CreateTransferContext(ResolveLibraryName(command)), currentFolderPath, cancellationToken);

        // Each folder is mapped to a field row according to the command's Columns.
        return CloudFilesHelper.ConvertCloudFoldersListToFiledSet(folders, command.Columns, cancellationToken);
    }

    public async Task CreateFolderAsync(SharePointCommandCreateFolder command, Project project, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        // Folder commands pass the path Id directly, without evaluating it against module
        // parameters.
        await fileTransferClient.CreateFolderAsync(command.FolderPath.Id, cancellationToken);
    }

    public async Task RenameFolderAsync(SharePointCommandRenameFolder command, Project project, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        await fileTransferClient.RenameFolderAsync(command.FolderPath.Id, command.NewFolderName, cancellationToken);
    }

    public async Task CopyFolderAsync(SharePointCommandCopyFolder command, Project project, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        // The client is bound to one resolved library, so the source and target ids are both used
        // within that library.
        await fileTransferClient.CopyFolderAsync(command.SourceFolderPath.Id, command.TargetFolderPath.Id, cancellationToken);
    }

    public async Task DeleteFolderAsync(SharePointCommandDeleteFolder command, Project project, CancellationToken cancellationToken, MetaDataset metaDataset = null)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        await fileTransferClient.DeleteFolderAsync(command.FolderPath.Id, cancellationToken);
    }

    public async Task DownloadFolderAsync(SharePointCommandDownloadFolder command, Project project, CancellationToken cancellationToken)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);
        var resFolderPath = command.RemoteFolderPath;
        var parentFolderPath = GetParentFolder(command.RemoteFolderPath.Path);

        // The entity is fetched by id and converted to a dynamic object so that extra members can
        // be attached before the recursive walk.
        var resFolder = (await fileTransferClient.GetEntityByPathAsync(resFolderPath.Id, cancellationToken)).ToObject<dynamic>();
        // ParentDirectory is set to an anonymous object that carries only a Path.
        resFolder.ParentDirectory = new { Path = parentFolderPath };
        InitGroupsforFolder(resFolder);
        await fileTransferClient.DownloadCloudFolderRecursivelyAsync(resFolder, [], command.LocalFolderPath, project, cancellationToken);
    }


    public async Task UploadFolderAsync(SharePointCommandUploadFolder command, Project project, CancellationToken cancellationToken)
    {
        var fileTransferClient = await GetTransferClientAsync(ResolveLibraryName(command), cancellationToken);

        // The upload starts from the remote folder id and the local folder path, with an empty
        // collection as the recursion's starting value.
        await fileTransferClient.UploadCloudFolderRecursivelyAsync(command.RemoteFolderPath.Id, [], command.LocalFolderPath, project, cancellationToken);
    }


    /// <summary>
    ///     Return the Library argument of the command.
    /// </summary>
    private string ResolveLibraryName(SharePointCommandBase command)
    {
        string library;
        // With UseDefaultLibrary set, the connector's DefaultPartition is used and the command's
        // Library parameter is ignored.
        if (command.Action.UseDefaultLibrary)
        {
            if (string.IsNullOrWhiteSpace(dataConnector.DefaultPartition))
                throw new InvalidOperationException("No SharePoint library is specified. \nPlease provide a particular library name or change default one using connection editor.");

            library = dataConnector.DefaultPartition;
        }
        else
        {
            library = command.Action.Library.GetTextValue(command.Action.Module.Parameters, command.Action.FirstInput);
        }

        // This second check covers the explicit branch, where the parameter can evaluate to blank
        // text; in the default branch a blank value was already rejected.
        if (string.IsNullOrWhiteSpace(library))
        {
            throw new InvalidOperationException("No SharePoint library is specified. \nPlease provide a valid library name.");
        }

        return library;
    }

    public void Dispose()
    {
        // The null-conditional call makes Dispose do nothing when the field is null.
        aixp?.Dispose();
    }

    /// <summary>
    ///     Tests the data source connection. Execution fails may an error occurs.
    /// </summary>
    /// <exception cref="System.Exception"></exception>
    public async Task TestConnectionAsync(CancellationToken token)
    {
        // The path is joined to siteUrl by plain concatenation, unlike the other requests, which
        // go through NormalizeUrl.
        var result = await integratorService.GetRequest(siteUrl + "/_api/site").ExecuteGetJToken(token);
        // Title is read by key first, with a token path as the fallback; the null-conditionals let
        // a null response reach the check below.
        var title = result?["Title"] ?? result?.SelectToken("Title");
        // A null token casts to a null string, so a missing Title and an empty one both fail the
        // test.
        if (string.IsNullOrEmpty((string)title))
        {
            throw new InvalidOperationException("Failed to get a valid response from SharePoint.");
        }
    }

    private async Task<string> ReadSiteUrlAsync(CancellationToken cancellationToken)
    {
        // The API path is appended to siteUrl, so any path in siteUrl is kept; for example a
        // site URL with a /sites/team path resolves to /sites/team/_api/contextinfo.
        var url = new Uri(SharePointUriHelper.NormalizeUrl(siteUrl, "/_api/contextinfo")).ToString();
        // The contextinfo endpoint is called with an empty POST body, and its FormDigestValue is
        // what write requests send as X-RequestDigest.
        var result = await integratorService.PostRequest(url).NoBody().ExecuteGetJToken(cancellationToken);

        string formDigestValue = (string)result.SelectToken("FormDigestValue");

        if (string.IsNullOrEmpty(formDigestValue))
        {
            throw new InvalidOperationException("Unable to extract FormDigestValue from SharePoint.");
        }

        return formDigestValue;
    }

    /// <summary>
    ///     Downloads a file from the specified library into the given stream using SharePoint REST API.
    /// </summary>
    /// <param name="relativeFilePath">Relative filepath on the library.</param>
    /// <param name="cancellationToken"></param>
    /// <param name="destination">Stream the file bytes are copied into.</param>
    /// <returns>The file name and the number of bytes copied.</returns>
    private async Task<Tuple<string, long?>> DownloadFileToStreamAsync
        (string relativeFilePath, CancellationToken cancellationToken, Stream destination)
    {
        if (string.IsNullOrWhiteSpace(relativeFilePath))
        {
            // Whitespace-only paths are also rejected, and they raise ArgumentNullException rather
            // than ArgumentException.
            throw new ArgumentNullException(nameof(relativeFilePath));
        }

        // The file name is the last non-blank segment, so a trailing slash is ignored:
        // 'Docs/a/report.csv/' gives 'report.csv'.
        var fileName = relativeFilePath.Split('/').LastOrDefault(part => !string.IsNullOrWhiteSpace(part));

        // Separators are normalized and quotes doubled before the path is embedded in the quoted
        // URL argument.
        var path = "/_api/web/GetFileByServerRelativeUrl('" + SharePointUriHelper.EscapeODataStringLiteral(NormalizeSeparators(relativeFilePath)) + "')/$value";
        var url = new Uri(SharePointUriHelper.NormalizeUrl(siteUrl, path)).ToString();

        long? length = null;
        // The response stream is disposed as soon as copying ends, while the destination stream is
        // left open for the caller.
        await using (var source = await integratorService.GetRequest(url).ExecuteGetStream(cancellationToken))
        {
            length = await StreamExtensions.CopyToStreamAsync(source, destination, cancellationToken);
        }

        // A path such as '///' passes the blank check but has no non-blank segment, so the name
        // falls back to an empty string.
        return Tuple.Create(fileName ?? string.Empty, length);
    }


    private async Task UploadFileAsync
        (CancellationToken cancellationToken, string relativeFilePath, Guid fileDiscriminant, long fileSizeInBytes, byte[] fileBuffer, int fileActualSize)
    {
        // A fresh form digest is fetched on every call, which adds one extra request per upload.
        var formDigestValue = await ReadSiteUrlAsync(cancellationToken);

        // Here relativeFilePath names the target folder, not the file. The stored name is built
        // from the discriminant and the size, so a 1024-byte file gets url='----{guid}-1024', and
        // overwrite=true replaces an existing file with that name.
        string url = $"/_api/web/GetFolderByServerRelativeUrl('{SharePointUriHelper.EscapeODataStringLiteral(NormalizeSeparators(relativeFilePath))}')/Files/add(url='----{fileDiscriminant}-{fileSizeInBytes}',overwrite=true)?$expand=ListItemAllFields";
        url = new Uri(SharePointUriHelper.NormalizeUrl(siteUrl, url)).ToString();

        // Only the first fileActualSize bytes of the buffer are sent, and any buffer bytes beyond
        // that count are left out; the stream is read-only.
        using var fileBufferStream = new MemoryStream(fileBuffer, 0, fileActualSize, false);
        var content = new StreamCommandObject(fileBufferStream, false);
        content.SetContentType("application/octet-stream");
        // The digest goes in the X-RequestDigest header, and the call is awaited only for
        // completion, with the returned headers discarded.
        await integratorService.PostRequest(url)
            .WithBody(content)
            .WithRequestHeaders(new SingleItemList<Tuple<string, IEnumerable<string>>>(Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", new SingleItemList<string>(formDigestValue))))
            .ExecuteGetHeaders(cancellationToken);
    }
}
