using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.OneDrive;
using File = Morph.CSContracts.FileBrowser.File;

/// <summary>
/// File browser over a OneDrive connector: each folder level is listed through OneDriveDriver.Explore;
/// a folder's Tag carries its path in the drive, the root an empty path.
/// </summary>
internal sealed class OneDriveFileBrowser : FileBrowserBase
{
    private readonly OneDriveDataConnector connector;
    private readonly IFileSessionPool fileSessionPool;

    public OneDriveFileBrowser(OneDriveDataConnector connector, IFileSessionPool fileSessionPool, bool allowFiles = true)
        : base(allowFiles)
    {
        this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
        this.fileSessionPool = fileSessionPool;
        PathSeparator = "/";
    }

    public override Folder GetRootFolder() =>
        new Folder(this) { Tag = string.Empty, DisplayName = "OneDrive", Name = string.Empty };

    public override async Task BrowseOverride(Folder parentFolder, CancellationToken cancellationToken)
    {
        using (var driver = new OneDriveDriver(connector, fileSessionPool))
        {
            foreach (var item in await driver.Explore(parentFolder?.Tag as string, cancellationToken))
            {
                if (item.IsFolder)
                {
                    parentFolder?.Folders.Add(new Folder(this)
                    {
                        Tag = item.FullPath,
                        Name = item.Name,
                        DisplayName = item.Name,
                        DateModified = item.LastModified ?? DateTime.MinValue
                    });
                }
                else if (item.IsFile && AllowFiles)
                {
                    parentFolder?.Files.Add(new File(this)
                    {
                        Tag = item.FullPath,
                        Name = item.Name,
                        DisplayName = item.Name,
                        Size = item.Size,
                        DateModified = item.LastModified ?? DateTime.MinValue
                    });
                }
            }
        }
    }
}
