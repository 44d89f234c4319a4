/*
 * Moves a SharePoint folder's files, and recursively those of its subfolders, to another
 * server-relative folder, creating the destination path first.
 */
using Microsoft.SharePoint.Client;
using Morph.CSContracts.Util;
using System;
using System.Linq;

namespace Morph.DataDrivers.SharePoint.ClientContextHelpers
{
	public static class FolderExtensions
	{
		public static void MoveFilesTo(this Folder folder, string folderUrl)
		{
			folderUrl = NixBasedPathUtil.PreparePath(folderUrl, false, true, false);
			var clientc = (ClientContext)folder.Context;
			if (!clientc.Web.IsPropertyAvailable("ServerRelativeUrl"))
			{
				clientc.Load(clientc.Web, x => x.ServerRelativeUrl);
			}

			clientc.Load(folder, x => x.Files, x => x.ServerRelativeUrl, x => x.Folders);
			// One round trip loads the folder, plus the web's ServerRelativeUrl if it is not
			// loaded yet. The web prefix is then stripped for EnsureFolder: for example, web
			// /sites/a and target /sites/a/docs/x give /docs/x.
			clientc.ExecuteQuery();

			// Create a sub folder if it doesn't exist [recursively]
			EnsureFolder(clientc.Web.RootFolder, clientc.Web.ServerRelativeUrl == "/" ? folderUrl : folderUrl.Replace(clientc.Web.ServerRelativeUrl, string.Empty));

			foreach (var file in folder.Files)
			{
				var destPath = file.ServerRelativeUrl.Replace(folder.ServerRelativeUrl, folderUrl);
				file.MoveTo(destPath, MoveOperations.Overwrite);
			}

			// Sends all queued moves at once; each subfolder is then handled by its own call,
			// which ensures its own destination.
			clientc.ExecuteQuery();
			foreach (var subFolders in folder.Folders)
			{
				var destPath = subFolders.ServerRelativeUrl.Replace(folder.ServerRelativeUrl, folderUrl);
				subFolders.MoveFilesTo(destPath);
			}
		}

		public static Folder EnsureFolder(Folder parentFolder, string folderUrl)
		{
			var context = parentFolder.Context;
			// Empty segments are dropped, and a path with no segments makes splits[0] throw. For
			// a/b/c, folder a is added under the parent and b/c recurses under it, returning c.
			string[] splits = folderUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			string top = splits[0];
			var newFolder = parentFolder.Folders.Add(top);
			context.Load(newFolder);
			context.ExecuteQuery();

			if (splits.Length > 1)
			{
				string remaining = string.Join("/", splits, 1, splits.Length - 1);
				return EnsureFolder(newFolder, remaining);
			}

			return newFolder;
		}
	}
}
