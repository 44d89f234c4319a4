/*
 * Runs the SharePoint transfer commands and reads a library's root folder. For each command, the
 * methods resolve a library name from the command and obtain a transfer client for that name. They
 * then build a transfer context for the same name and resolve the local and remote paths before
 * handing off to the client. Both paths are resolved from the action's module parameters and its
 * first input, and the local path is also made absolute against the project. GetLibraryRootAsync
 * instead sends a GET through the integrator service and checks the returned JSON before
 * extracting the root folder.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.FileTransfer;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SharePoint.Dto;
using Morph.DataDrivers.SharePoint.Util;
using Morph.DataDrivers.Util;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.SharePoint
{
    /// <summary>
    /// Driver for SharePoint commands
    /// </summary>
    public partial class SharePointCommandDriver : IDisposable
    {
        /// <summary>
        /// Transfer files to SharePoint
        /// </summary>
        public async Task UploadFoldersAsync(
            SharePointCommandUploadFolder genericCommand,
            Project project,
            CancellationToken cancellationToken = default)
        {
            // The client and the transfer context are both built from the library name resolved
            // from this command, so the upload goes to the library the client was obtained for.
            var client = await GetTransferClientAsync(ResolveLibraryName(genericCommand), cancellationToken);
            // The local path is made absolute against the project, while the remote path is kept
            // as plain text. The code assumes the action has a first input, and the
            // existing-folder option is passed through to the client unchanged.
            await client.UploadFolderAsync(
                    CreateTransferContext(ResolveLibraryName(genericCommand)),
                    genericCommand.LocalFolderPath.GetAbsolutePathValue(
                        project,
                        genericCommand.Action.Module.Parameters,
                        genericCommand.Action.FirstInput!),
                    genericCommand.RemoteFolderPath.GetTextValue(
                        genericCommand.Action.Module.Parameters,
                        genericCommand.Action.FirstInput!),
                    uploadOption: genericCommand.UploadFolderExistsOption,
                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Download files from SharePoint to the disk
        /// </summary>
        public async Task DownloadFoldersAsync(
            SharePointCommandDownloadFolder genericCommand,
            Project project,
            CancellationToken cancellationToken = default)
        {
            // These argument checks run before a client is requested, so a null command or project
            // fails before any connection work starts.
            ArgumentNullException.ThrowIfNull(genericCommand);
            ArgumentNullException.ThrowIfNull(project);

            // The download mirrors the upload: the same library name drives both the client and
            // the context. The named arguments make the local path the destination.
            var client = await GetTransferClientAsync(ResolveLibraryName(genericCommand), cancellationToken);
            await client.DownloadFolderAsync(
                    CreateTransferContext(ResolveLibraryName(genericCommand)),
                    localPath: genericCommand.LocalFolderPath.GetAbsolutePathValue(
                        project,
                        genericCommand.Action.Module.Parameters,
                        genericCommand.Action.FirstInput!),
                    genericCommand.RemoteFolderPath.GetTextValue(
                        genericCommand.Action.Module.Parameters,
                        genericCommand.Action.FirstInput!),
                    downloadOption: genericCommand.DownloadFolderExistsOption,
                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Download files listed in given column from SharePoint to disk
        /// </summary>
        public async Task DownloadFilesAsync(
            SharePointCommandDownloadFiles genericCommand,
            Project project,
            Dataset dataset,
            CancellationToken cancellationToken = default)
        {
            // The dataset is checked as well, because the file list is read from it further down.
            ArgumentNullException.ThrowIfNull(genericCommand);
            ArgumentNullException.ThrowIfNull(project);
            ArgumentNullException.ThrowIfNull(dataset);

            // The library name is resolved once here and reused for both the client and the
            // context.
            var connectionId = ResolveLibraryName(genericCommand);
            var client = await GetTransferClientAsync(connectionId, cancellationToken);
            var site = CreateTransferContext(connectionId);
            var localPath = genericCommand.LocalFolderPath.GetAbsolutePathValue(
                project,
                genericCommand.Action.Module.Parameters,
                genericCommand.Action.FirstInput!);
            
            // The file paths come from the dataset column that the command names, and the helper
            // builds the list that the client will fetch.
            var filePaths = FileListUtil.GetUniqueFilePathsFromDataset(dataset, genericCommand.FileListColumnName);
            
            // Every listed file is downloaded into the single local folder resolved above.
            await client.DownloadListOfFilesAsync(site, filePaths, localPath, cancellationToken);
        }

        /// <summary>
        /// Reads the root folder of the given library.
        /// </summary>
        private async Task<string> GetLibraryRootAsync(string libraryName, CancellationToken cancellationToken)
        {
            // These two name/value pairs are appended to the request URL as its query string by
            // BuildQueryString below.
            var query = new List<(string, string)>
            {
                (StringResolver.Lookup(-1523362091), StringResolver.Lookup(-1523450394)),
                (StringResolver.Lookup(-1523362264), StringResolver.Lookup(-1523450443))
            };
            // Separators in the library name are replaced before the name is placed between two
            // fixed pieces of the relative address.
            var relativeUrl = StringResolver.Lookup(-1523450462) + NormalizeSeparators(libraryName) + StringResolver.Lookup(-1523333419);
            // The relative address is resolved against siteUrl using the standard Uri combination
            // rules, and the query string is then appended to the result.
            var url = new StringBuilder(new Uri(new Uri(siteUrl), relativeUrl).ToString() ?? string.Empty);
            QueryArgs.BuildQueryString(url, query.ToArray());

            var response = await integratorService.GetRequest(url.ToString()).ExecuteGetJToken(cancellationToken);

            // A missing or null field reads as 0 here, so only a value of exactly 1 lets the
            // request continue; anything else throws and names the library.
            if (((int?)response[StringResolver.Lookup(-1523433010)]).GetValueOrDefault() != 1)
                throw new InvalidOperationException(StringResolver.Lookup(-1523336489) + libraryName + StringResolver.Lookup(-1523450496));

            // A missing or null flag reads as false and lets the request pass; only an explicit
            // true throws.
            if (((bool?)response[StringResolver.Lookup(-1523380551)]).GetValueOrDefault())
                throw new InvalidOperationException(StringResolver.Lookup(-1523450529) + libraryName + StringResolver.Lookup(-1523450556));

            // If the token path is missing or null, the method throws instead of returning null,
            // so callers always receive a string.
            return (string?)response.SelectToken(StringResolver.Lookup(-1523450573))
                ?? throw new InvalidOperationException(StringResolver.Lookup(-1523450610));
        }
    }
}
