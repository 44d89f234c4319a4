using System;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;
using Xunit;

namespace Morph.Tests.Drivers;

// The remote List Files / List Folders commands pass every column their editors offer and their validation lets
// through (Date last accessed for files, any column for folders); a column the listing does not carry is empty.
public sealed class CloudFilesHelperTests
{
    [Fact]
    public void Columns_the_listing_does_not_carry_come_out_empty()
    {
        var listing = new ListCloudFilesResult();
        listing.Files.Add(new CloudFileInfo { Name = "a.csv", Path = "/in/a.csv" });
        listing.Folders.Add(new CloudFolderInfo { Name = "in", Path = "/in" });

        var files = CloudFilesHelper.ConvertCloudFilesListToFiledSet(listing,
            new FileColumnCollection { FileColumn.FileName, FileColumn.DateLastAccessed }, CancellationToken.None);
        var folders = CloudFilesHelper.ConvertCloudFoldersListToFiledSet(listing,
            new FolderColumnCollection { FolderColumn.FolderName, FolderColumn.DateCreated }, CancellationToken.None);

        Assert.Equal(2, files.Length);
        Assert.Equal(Morph.FSContracts.Cell.NewText("a.csv"), files[0][0]);
        Assert.Equal(1, files[1].Length);
        Assert.Equal(2, folders.Length);
        Assert.Equal(1, folders[1].Length);
    }
}
