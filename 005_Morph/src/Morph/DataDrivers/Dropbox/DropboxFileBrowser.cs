using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using File = Morph.CSContracts.FileBrowser.File;

namespace Morph.DataDrivers.Dropbox
{
	/// <summary>
	///     Represents a file browser for Dropbox.
	/// </summary>
	public class DropboxFileBrowser : FileBrowserBase
	{
		private readonly DropboxDataConnector dropboxDataConnector;
		private readonly IFileSessionPool fileSessionPool;

		/// <summary>
		///     Creates a file browser for Dropbox.
		/// </summary>
		/// <param name="connector">Connector object.</param>
		/// <param name="fileSessionPool">Pool to request a connection session from.</param>
		/// <param name="allowFiles">Whether allow item selection in file dialog.</param>
		public DropboxFileBrowser(DropboxDataConnector connector, IFileSessionPool fileSessionPool, bool allowFiles = true) : base(allowFiles)
		{
			this.dropboxDataConnector = connector ?? throw new ArgumentNullException("dropboxDataConnector");
			this.fileSessionPool = fileSessionPool;
			// Dropbox paths use forward slashes and are compared case-sensitively here.
			PathSeparator = "/";
			IgnoreCase = false;
		}

		/// <summary>
		/// The root is addressed by an empty path, which is what the Tag carries into Explore.
		/// </summary>
		public override Folder GetRootFolder() =>
			new Folder(this) { Tag = string.Empty, DisplayName = "The root of Dropbox", Name = string.Empty };

		/// <summary>
		/// Lists one folder level and adds subfolders and, when allowed, files to the given folder;
		/// with a null parent the listing is fetched but discarded.
		/// </summary>
		public override async Task BrowseOverride(Folder parentFolder, CancellationToken cancellationToken)
		{
			using (var dropbox = new DropboxDriver(dropboxDataConnector, fileSessionPool))
			{
				// A null parent or non-string Tag passes a null path to Explore.
				foreach (var item in await dropbox.Explore(parentFolder?.Tag as string, cancellationToken, false))
				{
					// Only items tagged "folder" become folders; any other tag is treated as a
					// file.
					if (item.Tag == "folder")
					{
						var folder = new Folder(this)
						{
							Tag = item.Path,
							Name = item.Name,
							DisplayName = item.Name,
							DateModified = item.LastModified ?? DateTime.MinValue
						};
						parentFolder?.Folders.Add(folder);
					}
					else if (AllowFiles)
					{
						var file = new File(this)
						{
							Tag = item.Path,
							Name = item.Name,
							DisplayName = item.Name,
							Size = item.Size,
							DateModified = item.LastModified ?? DateTime.MinValue
						};
						parentFolder?.Files.Add(file);
					}
				}
			}
		}

		/// <summary>
		///     Attempts to create an instance of DropboxFileBrowser class.
		/// </summary>
		/// <param name="connector">DropboxDataConnector instance.</param>
		/// <param name="fileSessionPool">Used to request a Dropbox connection session. This session
		/// can then be reused in a DropboxFileBrowser instance.</param>
		/// <param name="cancellationToken">Can be used to cancel long running tasks.</param>
		/// <returns>An intialized instance of the DropboxFileBrowser class.</returns>
		public static async Task<DropboxFileBrowser> CreateForDropboxActions(DropboxDataConnector connector, IFileSessionPool fileSessionPool, CancellationToken cancellationToken)
		{
			if (connector == null)
			{
				// Throwing an UI-friendly exception. The explicit check would be
				// better located in the constructor.
				throw new ArgumentNullException("Connector is not selected");
			}

			// Tests the connection first so a bad connector fails here rather than on the first
			// browse.
			using (var driver = new DropboxDriver(connector, fileSessionPool))
			{
				await driver.TestConnectionAsync(cancellationToken);
			}
			return new DropboxFileBrowser(connector, fileSessionPool);
		}
	}
}
