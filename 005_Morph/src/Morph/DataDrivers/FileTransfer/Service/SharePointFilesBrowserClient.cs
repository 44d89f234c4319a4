/*
 * Opens and browses SharePoint document library sessions through one file transfer handler. Each
 * operation first turns the library name into a command context, checked by
 * StringUtil.EnsureNonEmptyStringArgument. OpenSession asks the handler for a pooled or new
 * session and wraps it. BrowseFilesAsync lists entries at a path inside an already opened session
 * and labels the result with the library name.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.FileTransfer.Service
{
	public class SharePointFilesBrowserClient : FilesBrowserClientBase
	{
		#region Constructor

		public SharePointFilesBrowserClient(FileTransferHandlerBase fileTransferHandler) 
			: base(fileTransferHandler)
		{ }

		#endregion

		#region Operations

		public async Task<FileBrowserSession> OpenSession(string documentLibraryName, CancellationToken cancellationToken)
		{
			var session = await FileTransferHandler.GetOrOpenSession(CreateCommandContext(documentLibraryName), cancellationToken);
			return new FileBrowserSession(FileTransferHandler, session);
		}

		public async Task<SharePointFilesBrowsingResult> BrowseFilesAsync(FileBrowserSession session, BrowseEntityTypes entityTypes, string documentLibraryName, string path, CancellationToken cancellationToken)
		{
			// The context is built before the path check, so a bad library name is reported ahead
			// of a null path.
			var commandContext = CreateCommandContext(documentLibraryName);
			if (path == null)
			{
				throw new ArgumentNullException(nameof(path));
			}
			var filesResult = await _ListFilesAsync(session, commandContext, entityTypes, path, cancellationToken);
			return new SharePointFilesBrowsingResult(documentLibraryName, filesResult);
		}

		#endregion

		#region Helpers

		private static SharePointFileTransferCommandContext CreateCommandContext(string driveName)
		{
			StringUtil.EnsureNonEmptyStringArgument(driveName, nameof(driveName));
			return new SharePointFileTransferCommandContext(driveName);
		}

		#endregion
	}
}
