/*
 * Lists an SFTP location for the file browser. Each BrowseOverride call asks the client for the
 * folder's full path within the shared session and fills that folder's Folders and Files
 * collections from the answer. The root folder's name and display name are the same resource
 * string that serves as the path separator.
 */
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using System.Threading;
using System.Threading.Tasks;
using File = Morph.CSContracts.FileBrowser.File;

internal sealed class SftpFileBrowser : FileBrowserBase
{
    private readonly SftpFilesBrowserClient _client;
    private readonly FileBrowserSession _session;

    public SftpFileBrowser(SftpFilesBrowserClient client, FileBrowserSession session, bool allowFiles = true, string[] extensions = null)
        : base(allowFiles, extensions)
    {
        PathSeparator = ResourceStrings.GetString(548612952);
        IgnoreCase = false;
        _client = client;
        _session = session;
    }

    public override Folder GetRootFolder()
    {
        return new Folder(this)
        {
            DisplayName = ResourceStrings.GetString(548612952),
            Name = ResourceStrings.GetString(548612952)
        };
    }

    public override async Task BrowseOverride(Folder folder, CancellationToken cancellationToken)
    {
        string path = folder.FullPath;
        FilesBrowsingResult result = await _client.BrowseFilesAsync(_session, new BrowseSftpFilesContext(path), cancellationToken);
        // Subfolders are always added, whatever extensions are allowed; only the name and modified
        // date are copied.
        foreach (CloudFolderInfo cloudFolder in result.Folders)
        {
            var subFolder = new Folder(this)
            {
                Name = cloudFolder.Name,
                DateModified = cloudFolder.LastModified
            };
            folder.Folders.Add(subFolder);
        }
        // Files appear only when the browser allows files and the extension passes IsFileAllowed,
        // so a folder can end up listing subfolders alone.
        if (AllowFiles)
        {
            foreach (CloudFileInfo cloudFile in result.Files)
            {
                if (IsFileAllowed(cloudFile.Extension))
                {
                    var file = new File(this)
                    {
                        Name = cloudFile.Name,
                        DateModified = cloudFile.LastModified,
                        Size = cloudFile.FileSizeBytes
                    };
                    folder.Files.Add(file);
                }
            }
        }
    }
}
