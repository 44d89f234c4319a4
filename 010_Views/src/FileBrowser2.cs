using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.Handlers;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Concrete implementation of the FileBrowserBase class that uses the SharePoint APIs for retrieving
/// the set of top level files and folders.
/// </summary>
internal sealed class FileBrowser2 : FileBrowserBase
{

    private readonly SharePointDataConnector sharePointConnector;
    private readonly IFileSessionPool fileSessionPool;
    private readonly string dataConnectionName;
    private bool isInitialized;
    private SharePointFilesBrowserClient fileTransferBrowserClient;
    private FileBrowserSession browserSession;

    /// <summary>
    /// Constructor for FileBrowser2
    /// </summary>
    /// <param name="allowFiles">
    /// A value indicating whether the browser should display and allow file selection.
    /// </param>
    /// <param name="allowedFileExtensions">
    /// An optional array of file extensions that should be allowed.  If not null and the 
    /// allowFiles parameter is true then the selection will be restricted to these types.
    /// </param>
    public FileBrowser2(SharePointDataConnector sharePointConnector,
                                IFileSessionPool fileSessionPool,
                                string dataConnectionName,
                                bool allowFiles = true,
                                string[] allowedFileExtensions = null)
        : base(allowFiles, allowedFileExtensions)
    {
        if (null == sharePointConnector)
        {
            throw new ArgumentNullException("sharePointConnector");
        }
        StringUtil.EnsureNonEmptyStringArgument(dataConnectionName, "dataConnectionName");

        // Set before any folder is built, so full paths join with "/" and match the root path.
        this.PathSeparator = "/";
        this.sharePointConnector = sharePointConnector;
        this.fileSessionPool = fileSessionPool;
        this.dataConnectionName = dataConnectionName;
    }


    /// <summary>
    /// Gets the Root folder for browsing - for SharePoint this is the path separator "/".
    /// </summary>
    public override Folder GetRootFolder()
    {
        // The root's name is "/", which becomes the path sent when listing the top level.
        return new Folder(this) { DisplayName = "/", Name = "/" };
    }


    /// <summary>
    /// Builds the handler, browser client and session on the first browse only, and reuses them for
    /// every later folder on this browser.
    /// </summary>
    private async Task Initialize()
    {
        if (this.isInitialized)
        {
            return;
        }
        var handler = await SharePointFileTransferHandler.Create(this.sharePointConnector,
                                                                 this.fileSessionPool,
                                                                 this.dataConnectionName,
                                                                 CancellationToken.None);
        this.fileTransferBrowserClient = FilesBrowserClientFactory.BuildFor(handler);
        this.browserSession = await this.fileTransferBrowserClient.OpenSession(this.dataConnectionName, CancellationToken.None);
        // The flag is set only after the session opens, so if handler creation or OpenSession
        // throws, the next browse tries again from the start.
        this.isInitialized = true;
    }

    /// <summary>
    /// Browse the file system by fetching information asynchronously from SharePoint.
    /// </summary>
    /// <param name="BrowseFolder">The folder to browse</param>
    /// <param name="browseToken">Cancellation token</param>
    /// <returns>a Task</returns>
    public async override Task BrowseOverride(Folder BrowseFolder, CancellationToken browseToken)
    {
        await this.Initialize();

        // Folders are always listed so the tree can be navigated; files are also requested only
        // when this browser allows file selection.
        var entityTypesToRetrieve = BrowseEntityTypes.Folders;
        if (this.AllowFiles)
        {
            entityTypesToRetrieve |= BrowseEntityTypes.Files;
        }
        var path = BrowseFolder.FullPath;
        var result = await this.fileTransferBrowserClient.BrowseFilesAsync(this.browserSession, entityTypesToRetrieve, this.dataConnectionName, path, browseToken);
        browseToken.ThrowIfCancellationRequested();

        foreach (var item in result.Folders)
        {
            var fb = new Folder(this) { Name = item.Name, DateModified = item.LastModified };
            BrowseFolder.Folders.Add(fb);
        }
        // Files are added only when selection is allowed, matching the entity types that were
        // requested.
        if (this.AllowFiles)
        {
            foreach (var item in result.Files)
            {
                // Only files whose extension passes the base class filter are shown.
                if (this.IsFileAllowed(item.Extension))
                {
                    var f = new File(this) { Name = item.Name, DateModified = item.LastModified, Size = item.FileSizeBytes };
                    BrowseFolder.Files.Add(f);
                }
            }
        }
    }
}
