/*
 * Runs SharePoint folder and file operations for the command driver by building REST calls against
 * the site URL or delegating to a transfer client. Each mutating REST call first obtains a digest
 * value and sends it as the X-RequestDigest header on a body-less POST, reading only the response
 * headers. Folder commands resolve their path fields from the action's module parameters and first
 * input, then hand the result to a SharePointFileTransferClient. Enumeration confirms the folder
 * lies under the library root, fetches items and files separately, and merges them with one shared
 * user lookup.
 */
using Morph.CSContracts.Commands;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.FileTransfer.Dto;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.RestApi;
using Morph.DataDrivers.RestApi.ApiFormat;
using Morph.DataDrivers.RestApi.Model;
using Morph.DataDrivers.RestApi.Static;
using Morph.DataDrivers.SharePoint.Dto;
using Newtonsoft.Json.Linq;
using SemanticInterfaceMerging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.SharePoint
{
	#region --- SharePoint Command Driver ---
	public partial class SharePointCommandDriver : IDisposable
	{
		async Task SendRequestNoBodyAsync(string folderPath, string fileName, CancellationToken token)
		{
			// The value returned here is sent only as the X-RequestDigest header; it is not used
			// to build the URL.
			var digest = await ReadSiteUrlAsync(token);

			var relativeUrl = $"{StringResolver.Lookup(-1523465309)}{NormalizeSeparators(folderPath)}{StringResolver.Lookup(-1523333419)}{StringResolver.Lookup(-1523465521)}{NormalizeSeparators(fileName)}{StringResolver.Lookup(-1523465547)}";
			// The relative URL is resolved against the siteUrl field, so its leading part decides
			// whether it appends to the site path or replaces it.
			var url = new Uri(new Uri(siteUrl), relativeUrl).ToString();

			// Only headers are awaited; a non-success status surfaces as whatever the integrator
			// service throws, and this method does not handle it.
			await integratorService.PostRequest(url)
				.NoBody()
				.WithRequestHeaders([Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", [digest])])
				.ExecuteGetHeaders(token);
		}

		#region --- Process Operations ---

		public async Task CopyFolder(SharePointCommandCopyFolder sharePointCommandCopyFolder, CancellationToken token)
		{
			if (sharePointCommandCopyFolder == null) { throw new ArgumentNullException(nameof(sharePointCommandCopyFolder)); }

			// The resolved library name is passed as the client's site argument. A new client is
			// created for each command.
			SharePointFileTransferClient client = await GetTransferClientAsync(ResolveLibraryName(sharePointCommandCopyFolder), token);

			// Both paths are resolved against the same module parameters and first input, so a
			// placeholder means the same thing in the source and the destination.
			var resolvedFolderPath = sharePointCommandCopyFolder.FolderPath.GetTextValue(
				sharePointCommandCopyFolder.Action.Module.Parameters, sharePointCommandCopyFolder.Action.FirstInput);

			var resolvedDestinationPath = sharePointCommandCopyFolder.DestinationPath.GetTextValue(
				sharePointCommandCopyFolder.Action.Module.Parameters, sharePointCommandCopyFolder.Action.FirstInput);

			await client.CopyFolderAsync(CreateTransferContext(ResolveLibraryName(sharePointCommandCopyFolder)), resolvedFolderPath, resolvedDestinationPath, sharePointCommandCopyFolder.CopyFolderExistsOption, token);
		} 

		public async Task CreateFolder(SharePointCommandCreateFolder sharePointCommandCreateFolder, CancellationToken token)
		{
			if (sharePointCommandCreateFolder == null) { throw new ArgumentNullException(nameof(sharePointCommandCreateFolder)); }

			SharePointFileTransferClient client = await GetTransferClientAsync(ResolveLibraryName(sharePointCommandCreateFolder), token);

			var resolvedParentFolderPath = sharePointCommandCreateFolder.ParentFolderPath.GetTextValue(
				sharePointCommandCreateFolder.Action.Module.Parameters, sharePointCommandCreateFolder.Action.FirstInput);

			var resolvedFolderName = sharePointCommandCreateFolder.FolderName.GetTextValue(
				sharePointCommandCreateFolder.Action.Module.Parameters, sharePointCommandCreateFolder.Action.FirstInput);

			// The parent path and the name are joined with forward slashes. For example,
			// "Shared/Reports" and "2024" give a remote path such as "Shared/Reports/2024".
			var remoteFolderPath = NixBasedPathUtil.Combine(resolvedParentFolderPath, resolvedFolderName);

			await client.CreateFolderAsync(CreateTransferContext(ResolveLibraryName(sharePointCommandCreateFolder)), remoteFolderPath, sharePointCommandCreateFolder.FolderExistsOption, token);
		}

		/// <summary>
		/// Async Create client.
		/// </summary>
		/// <param name="siteUrl">Site absolute URL</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>SharePointFileTransferClient</returns>
		async Task<SharePointFileTransferClient> GetTransferClientAsync(
			string siteUrl, CancellationToken cancellationToken)
		{
			// Awaited directly, so any failure during client creation reaches the calling command
			// unchanged.
			return await SharePointFileTransferClient.Create(dataConnector, sessionPool, siteUrl, cancellationToken);
		}

		#endregion

		async Task<SharePointItem[]> EnumerateSharePointItemsAsync(
			string libraryTitle,
			string folderPath,
			CancellationToken token)
		{
			if (string.IsNullOrWhiteSpace(libraryTitle)) { throw new ArgumentNullException(nameof(libraryTitle)); }
			if (string.IsNullOrWhiteSpace(folderPath)) { throw new ArgumentNullException(nameof(folderPath)); }

			var rootServerRelativeLibraryUrl = await ResolveLibraryRootServerRelativeUrlByTitleAsync(libraryTitle, token);

			var preparedFolderPath = NixBasedPathUtil.PreparePath(folderPath, false, true, false);
			var preparedLibraryRoot = NixBasedPathUtil.PreparePath(rootServerRelativeLibraryUrl, false, true, false);
			// A path counts as inside the library only if it equals the root or starts with the
			// root plus "/". With root "/sites/a/Docs", "/sites/a/Docs/Sub" passes but
			// "/sites/a/DocsOld" fails. TrimEnd avoids a double slash when the root already ends
			// in "/".
			if (!preparedFolderPath.Equals(preparedLibraryRoot, StringComparison.OrdinalIgnoreCase) &&
				!preparedFolderPath.StartsWith(preparedLibraryRoot.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException(
					$"Resolved >folderPath< '{preparedFolderPath}' is outside library '{libraryTitle}' root '{preparedLibraryRoot}'.");
			}

			var folderItemsUrl = BuildRequestUrl(preparedFolderPath, StringResolver.Lookup(-1523450127));
			var folderFilesUrl = BuildRequestUrl(preparedFolderPath, StringResolver.Lookup(-1523349241));

			// The two requests run one after the other, not in parallel.
			var folderItems = await GetRawItemsAsync(folderItemsUrl, token);

			var folderFiles = await GetRawItemsAsync(folderFilesUrl, token);

			// Entries whose FileSystemObjectType is "Folder" are dropped from the item list, and
			// the file list is kept in full.
			var sourceItems = folderItems.Where(a =>
					!string.Equals((string)a["FileSystemObjectType"], "Folder", StringComparison.OrdinalIgnoreCase))
				.ToArray();
			var allItems = sourceItems.Concat(folderFiles).ToArray();
			// One lookup covers the users of both lists, so shared user references are resolved
			// once.
			var usersLookup = await GetUserReferencesByIdAsync(allItems, token);

			// The flag tells MapItem whether the entry came from the file list. Sorting is by
			// FileSystemObjectType descending, then by a case-insensitive name, so ties stay in a
			// stable order.
			return sourceItems.Select(a => MapItem(a, false, usersLookup))
				.Concat(folderFiles.Select(a => MapItem(a, true, usersLookup)))
				.OrderByDescending(a => a.FileSystemObjectType)
				.ThenBy(a => a.Name, StringComparer.OrdinalIgnoreCase)
				.ToArray();
		}

		async Task EnsureFileExistsAsync(string siteRelativePath, string fileName, bool isFolder, CancellationToken token)
		{
			if (string.IsNullOrWhiteSpace(siteRelativePath)) { throw new ArgumentNullException(StringResolver.Lookup(-1523450195)); }
			if (string.IsNullOrWhiteSpace(fileName)) { throw new ArgumentNullException(StringResolver.Lookup(-1523450229)); }

			var digest = await ReadSiteUrlAsync(token);

			// The flag is written into the URL as 1 or 0 instead of true or false.
			var isFolderFlag = isFolder ? 1 : 0;
			var relativeUrl = $"{StringResolver.Lookup(-1523465309)}{NormalizeSeparators(siteRelativePath)}{StringResolver.Lookup(-1523333419)}{StringResolver.Lookup(-1523450247)}{NormalizeSeparators(fileName)}{StringResolver.Lookup(-1523450272)}{isFolderFlag}{StringResolver.Lookup(-1523337911)}";
			var url = new Uri(new Uri(siteUrl), relativeUrl).ToString();

			try
			{
				// Only an ApiException with code 404 is translated into FileNotFoundException,
				// with the site-relative path appended to the message. Every other error
				// propagates unchanged.
				await integratorService.PostRequest(url)
					.NoBody()
					.WithRequestHeaders([Tuple.Create<string, IEnumerable<string>>("X-RequestDigest", [digest])])
					.ExecuteGetHeaders(token);
			}
			catch (ApiException ex) when (ex.Code == 404)
			{
				throw new FileNotFoundException(StringResolver.Lookup(-1523450285) + siteRelativePath);
			}
		}
	}
	#endregion
}
