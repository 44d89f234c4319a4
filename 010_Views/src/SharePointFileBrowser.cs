/*
 * Folder browser over SharePoint sites. The root is a fixed folder, and browsing a folder lists
 * the sub-sites under its full path as child folders.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.SharePoint;

internal sealed class SharePointFileBrowser : FileBrowserBase
{
    private readonly SharePointDataConnector _sharePointDataConnector;
    private readonly IFileSessionPool _fileSessionPool;

    public SharePointFileBrowser(SharePointDataConnector sharePointDataConnector, IFileSessionPool fileSessionPool)
        : base(false, null)
    {
        // The connector is required, while the session pool is stored without a null check and
        // handed to each command driver.
        _sharePointDataConnector = sharePointDataConnector ?? throw new ArgumentNullException(nameof(sharePointDataConnector));
        _fileSessionPool = fileSessionPool;
        PathSeparator = "<unreadable>";
    }

    public override Folder GetRootFolder()
    {
        return new Folder(this) { DisplayName = "<unreadable>", Name = "<unreadable>" };
    }

    /// <summary>
    /// Creates a new command driver for each browse call and disposes it afterwards. Each
    /// (displayName, name) pair from ExploreSubSites becomes one child folder, and the token is
    /// passed through to ExploreSubSites.
    /// </summary>
    public override async Task BrowseOverride(Folder folder, CancellationToken token)
    {
        using (var commandDriver = new SharePointCommandDriver(_sharePointDataConnector, _fileSessionPool))
        {
            var subSites = await commandDriver.ExploreSubSites(folder.FullPath, token);
            foreach (var (displayName, name) in subSites)
            {
                folder.Folders.Add(new Folder(this) { DisplayName = displayName, Name = name });
            }
        }
    }
}
