/*
 * Lists the folders and files of an S3-compatible storage connector into the folder tree kept by
 * FileBrowserBase. The first BrowseOverride call opens a browsing session. It builds a command
 * context for the connector and base path, gets a browser client from the factory with the shared
 * session pool, and opens a session through that client. These three objects are then reused by
 * every later browse. Each browse fetches one folder's listing and appends child Folder and File
 * objects to the folder passed in.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.AmazonServices;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Morph.DataDrivers.FileTransfer.SessionPool;

/// <summary>
/// File browser over an S3-compatible storage connector. The browsing session is opened lazily.
/// </summary>
internal sealed class S3FileBrowser : FileBrowserBase
{
    private AmazonS3CompatibleDataConnector connector;
    private readonly IFileSessionPool sessionPool;
    /// <summary>
    /// Set only after all three session objects are assigned, so if opening throws partway it stays
    /// false and the next browse tries again.
    /// </summary>
    private bool isSessionOpen;
    private S3FileTransferCommandContext commandContext;
    private S3FilesBrowserClient browserClient;
    private FileBrowserSession session;
    private readonly string basePath = string.Empty;

    public S3FileBrowser(AmazonS3CompatibleDataConnector connector, IFileSessionPool sessionPool, string basePath, bool allowFiles = true, string[] allowedExtensions = null)
        : base(allowFiles, allowedExtensions)
    {
        // The same resource string is also used as the root folder's name and display name in
        // GetRootFolder.
        PathSeparator = ResourceStrings.ResolveString(548612952);
        this.connector = connector;
        this.sessionPool = sessionPool;
        this.basePath = basePath;
    }

    public override Folder GetRootFolder()
    {
        return new Folder(this)
        {
            DisplayName = ResourceStrings.ResolveString(548612952),
            Name = ResourceStrings.ResolveString(548612952)
        };
    }

    private async Task OpenSessionAsync()
    {
        if (isSessionOpen)
        {
            return;
        }

        // The session objects are created with CancellationToken.None, so cancelling a browse does
        // not cancel the opening of the session.
        commandContext = await AmazonCommandDriver.CreateCommandContextAsync(connector, basePath, CancellationToken.None);
        browserClient = FilesBrowserClientFactory.BuildFor(connector, sessionPool);
        session = await browserClient.OpenSession(commandContext, CancellationToken.None);
        isSessionOpen = true;
    }

    public override async Task BrowseOverride(Folder folder, CancellationToken cancellationToken)
    {
        if (!isSessionOpen)
        {
            await OpenSessionAsync();
        }

        // When files are not allowed, only folders are requested from the service, and the file
        // loop below is skipped too.
        var entityTypes = AllowFiles
            ? BrowseEntityTypes.Files | BrowseEntityTypes.Folders
            : BrowseEntityTypes.Folders;
        // Results are appended to the passed folder's collections without clearing them first, so
        // any entries already there remain.
        var result = await browserClient.BrowseFilesAsync(session, entityTypes, commandContext, folder.FullPath, cancellationToken);

        foreach (var folderInfo in result.Folders)
        {
            var subFolder = new Folder(this)
            {
                Name = folderInfo.Name,
                DateModified = folderInfo.LastModified
            };
            folder.Folders.Add(subFolder);
        }

        if (AllowFiles)
        {
            foreach (var fileInfo in result.Files)
            {
                // A file is kept only when the inherited IsFileAllowed accepts its extension.
                if (IsFileAllowed(fileInfo.Extension))
                {
                    var file = new File(this)
                    {
                        Name = fileInfo.Name,
                        DateModified = fileInfo.LastModified,
                        Size = fileInfo.FileSizeBytes
                    };
                    folder.Files.Add(file);
                }
            }
        }
    }
}
