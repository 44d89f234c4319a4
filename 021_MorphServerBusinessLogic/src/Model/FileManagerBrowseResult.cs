using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

using System;
using System.Collections.Generic;

namespace Morph.Server.BusinessLogic.Model;

/// <summary>
/// Results of the file manager browsing in the file space
/// </summary>
public class FileManagerBrowseResult
{
    /// <summary>
    /// Space name
    /// </summary>
    public string SpaceName { get; }

    /// <summary>
    /// Capabilities page can use to conditionally adjust its state: e.g. turn on/off buttons 
    /// </summary>
    public ISet<FileManagerCapability> Capabilities { get; }

    /// <summary>
    /// Navigation hierarchy chain breakdown
    /// </summary>
    public List<NavigationChainItem> NavigationChain { get; }

    /// <summary>
    /// Folders presented at the given location
    /// </summary>
    public List<CloudFolderInfo> Folders { get; }

    /// <summary>
    /// Files presented at the given location
    /// </summary>
    public List<CloudFileInfo> Files { get; }

    /// <summary>
    /// Initialize <see cref="FileManagerBrowseResult"/> instance
    /// </summary>
    /// <param name="serverSpace">Space we're basing on</param>
    /// <param name="capabilities">Capabilities of the connector we're working on given page</param>
    /// <param name="listResult">List files request: folders and files AND query path</param>
    /// <param name="navigationChain">Navigation breadcrumb</param>
    /// <exception cref="ArgumentNullException"></exception>
    public FileManagerBrowseResult(
            IServerSpace serverSpace,
            ISet<FileManagerCapability> capabilities,
            ListCloudFilesResult listResult,
            List<NavigationChainItem> navigationChain)
    {
        // Each argument is checked before any assignment, so a null argument never leaves a
        // half-built instance.
        if (serverSpace == null)
        {
            throw new ArgumentNullException(nameof(serverSpace));
        }
        if (capabilities == null)
        {
            throw new ArgumentNullException(nameof(capabilities));
        }
        if (listResult == null)
        {
            throw new ArgumentNullException(nameof(listResult));
        }
        if (navigationChain == null)
        {
            throw new ArgumentNullException(nameof(navigationChain));
        }

        // Only the space name is copied out of serverSpace; the space object itself is not kept.
        SpaceName = serverSpace.Name;
        // The capabilities set and navigation chain are stored by reference. Later changes by the
        // caller will show up in this result.
        Capabilities = capabilities;
        NavigationChain = navigationChain;
        // Folders and Files are taken straight from the list result without null checks, so they
        // may be null if listResult holds null.
        Folders = listResult.Folders;
        Files = listResult.Files;
    }
}
