using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.FileTransfer.Models;

/// <summary>The files and folders a files browser found in one folder.</summary>
public class FilesBrowsingResult
{
	/// <summary>A null listing is kept as it is (no files, no folders).</summary>
	public FilesBrowsingResult(ListCloudFilesResult listResult)
	{
		ListResult = listResult;
	}

	public ListCloudFilesResult ListResult { get; }

	public string Path => ListResult?.Path;

	public List<CloudFileInfo> Files => ListResult?.Files ?? new List<CloudFileInfo>();

	public List<CloudFolderInfo> Folders => ListResult?.Folders ?? new List<CloudFolderInfo>();
}

/// <summary>A folder of an S3 bucket as a files browser found it.</summary>
public class S3FilesBrowsingResult : FilesBrowsingResult
{
	public S3FilesBrowsingResult(string bucketName, ListCloudFilesResult result)
		: base(result)
	{
		BucketName = bucketName;
	}

	public string BucketName { get; }
}

/// <summary>A folder of a SharePoint document library as a files browser found it.</summary>
public class SharePointFilesBrowsingResult : FilesBrowsingResult
{
	public SharePointFilesBrowsingResult(string documentLibraryName, ListCloudFilesResult result)
		: base(result)
	{
		DocumentLibraryName = documentLibraryName;
	}

	public string DocumentLibraryName { get; }
}
