/*
 * Browses a folder tree stored in a server space through an IServerConnection. The root folder
 * shows the connection's space name. Each BrowseOverride call requests one folder's listing using
 * the connection's API session, the space name and the folder's full path, then turns the returned
 * entries into Folder and File items of this browser.
 */
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.MorphServer;

// File browser that browses files on a server
internal sealed class ServerFileBrowser: FileBrowserBase
{
    private readonly IServerConnection _connection;

    public ServerFileBrowser(IServerConnection connection, bool AllowFiles = true, string[] AllowedExtensions = null)
        : base(AllowFiles, AllowedExtensions)
    {
        _connection = connection;            
    }

    public override Folder GetRootFolder()
    {
        return new Folder(this) 
        { 
            DisplayName = this._connection.SpaceName
        };
    }

    /// <summary>
    /// Lists one folder level: subfolders are always added, files only when files are allowed and
    /// their extension passes the filter.
    /// </summary>
    public override async Task BrowseOverride(Folder folder, CancellationToken cancellationToken)
    {
        string folderPath = folder.FullPath;

        // The caller's cancellation token is passed to the server request.
        var info = await _connection.ApiClient.SpaceBrowseAsync(
           _connection.ApiSession,
           _connection.SpaceName,
           folderPath,
           cancellationToken);

        // Items are added to the folder's existing collections; nothing here clears them first.
        foreach (var subFolder in info.Folders)
        {
            Folder folderItem = new Folder(this)
            {
                Name = subFolder.Name,
                DateModified = subFolder.LastModified,
                IsHidden = subFolder.IsHidden,
            };

            folder.Folders.Add(folderItem);
        }

        if (AllowFiles)
        {
            foreach (var file in info.Files)
            {
                // IsFileAllowed comes from the base class, which received the allowed extensions
                // in the constructor.
                if (IsFileAllowed(file.Extension))
                {
                    File fileItem = new File(this)
                    {
                        Name = file.Name,
                        DateModified = file.LastModified,
                        Size = file.FileSizeBytes,
                        IsHidden = file.IsHidden,
                    };

                    folder.Files.Add(fileItem);
                }
            }
        }
    }
}
