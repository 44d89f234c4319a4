/*
 * Lets a user browse an Azure blob container as a tree of folders and files through the shared
 * FileBrowserBase contract. Each browse call opens a short-lived AzureBlobStorageDriver and lists
 * the children of the folder whose Tag holds a blob path. The root has a null Tag, so the first
 * browse lists from the top. The factory method first runs a driver test against the given
 * partition and only then returns a browser. The connector and session pool are fixed at
 * construction; the partition may be null and then falls back to the connector's default.
 */
using System;
using System.IO;
using Azure;
using Azure.Storage.Blobs;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileTransfer.SessionPool;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.AzureBlobStorage;

public class AzureBlobStorageFileBrowser : FileBrowserBase
{
    private readonly AzureBlobStorageDataConnector connector;
    private readonly string partition;
    private readonly IFileSessionPool fileSessionPool;

    public AzureBlobStorageFileBrowser(AzureBlobStorageDataConnector connector, IFileSessionPool fileSessionPool, string partition, bool allowFiles = true) : base(allowFiles)
    {
        this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
        this.partition = partition;
        this.fileSessionPool = fileSessionPool ?? throw new ArgumentNullException(nameof(fileSessionPool));
        // Blob names use forward slashes and are case-sensitive, so the base class must split on
        // "/" and compare names exactly.
        PathSeparator = "/";
        IgnoreCase = false;
    }

    private string GetPartition()
    {
        // A null partition given at construction defers to the connector's default, so one
        // connector can serve browsers scoped to different partitions.
        return partition ?? connector.DefaultPartition;
    }

    public override Folder? GetRootFolder()
    {
        // The null Tag marks the root; BrowseOverride passes it to ListFilesAsync as a null path.
        return new Folder(this)
        {
            Tag = null,
            DisplayName = "Azure blob storage",
            Name = string.Empty
        };
    }

    public override async Task BrowseOverride(Folder? parentFolder, CancellationToken cancellationToken)
    {
        // A new driver is created and disposed for every browse call, so no listing state is kept
        // between calls.
        using var driver = new AzureBlobStorageDriver(connector, fileSessionPool, GetPartition());
        var items = await driver.ListFilesAsync(parentFolder?.Tag as string, cancellationToken, false);
        foreach (var item in items)
        {
            // Folders are always added, while files must pass both the AllowFiles switch and the
            // base-class extension filter.
            if (item.IsFolder)
            {
                var folder = new Folder(this)
                {
                    Tag = item.FolderInfo.Path,
                    Name = item.FolderInfo.Name,
                    DisplayName = item.FolderInfo.Name,
                    DateModified = item.FolderInfo.LastModified
                };
                // With a null parent the listing is still read, but nothing is attached to a tree.
                parentFolder?.Folders.Add(folder);
            }
            else if (AllowFiles && IsFileAllowed(item.FileInfo.Extension))
            {
                var file = new Morph.CSContracts.FileBrowser.File(this)
                {
                    Tag = item.FileInfo.Path,
                    Name = item.FileInfo.Name,
                    DisplayName = item.FileInfo.Name,
                    Size = item.FileInfo.FileSizeBytes,
                    DateModified = item.FileInfo.LastModified
                };
                parentFolder?.Files.Add(file);
            }
        }
    }

    public static async Task<AzureBlobStorageFileBrowser> CreateForAzureBlobStorageActions(
        AzureBlobStorageDataConnector connector,
        IFileSessionPool fileSessionPool,
        string partition,
        CancellationToken cancellationToken
    )
    {
        if (connector is null)
        {
            throw new ArgumentNullException(nameof(connector));
        }
        // This test driver uses the partition argument as given, without the default fallback that
        // GetPartition applies.
        using var driver = new AzureBlobStorageDriver(connector, fileSessionPool, partition);
        // Any failure from the test propagates, so no browser is returned for a connector that
        // cannot reach storage.
        await driver.Test(cancellationToken, true);
        return new AzureBlobStorageFileBrowser(connector, fileSessionPool, partition);
    }
}
