namespace Morph.CSContracts.Capabilities;

/// <summary>
/// Describes a list of file/folder management capabilities that are supported by a remote file/folder server connector. 
/// </summary>
public enum FileManagerKnownCapability
{
	/// <summary>
	/// Denotes that remote files can be downloaded from the remote file/folder server
	/// </summary>
	DownloadFiles = 0,

	/// <summary>
	/// Denotes that remote files can be downloaded from the remote file/folder server via stream. Both methods must be supported if it's required to have 'Upload file' and 'Download file' commands supported via agents
	/// </summary>
	DownloadFilesViaStream = 1,

	/// <summary>
	/// Denotes that a local files can be uploaded to the remote file/folder server
	/// </summary>
	UploadFile = 2,

	/// <summary>
	/// Denotes that a local files can be uploaded to the remote file/folder server via stream. Both methods must be supported if it's required to have 'Upload file' and 'Download file' commands supported via agents
	/// </summary>
	UploadFileViaStream = 3,

	/// <summary>
	/// Denotes that remote files can be renamed on the remote file/folder server
	/// </summary>
	RenameFile = 4, 

	/// <summary>
	/// Denotes that remote files can be deleted on the remote file/folder server
	/// </summary>
	DeleteFile = 5,

	/// <summary>
	/// Denotes that remote files can be moved within the remote file/folder server
	/// </summary>
	MoveFile = 6,

	/// <summary>
	/// Denotes that only the list of remote files can be retrieved from the remote file/folder server
	/// </summary>
	ListFiles = 7,

	/// <summary>
	/// Denotes that only the list of remote folders can be retrieved from the remote file/folder server
	/// </summary>
	ListFolders = 8,

	/// <summary>
	/// Denotes that only the list of remote folders and files can be retrieved from the remote file/folder server
	/// </summary>
	ListFilesAndFolders = 15,
	

	/// <summary>
	/// Denotes that it's possible to check if a remote file exists on the remote file/folder server
	/// </summary>
	CheckIsRemoteFileExists = 16,
	
	/// <summary>
	/// Denotes that it's possible to create new folders on the remote file/folder server
	/// </summary>
	CreateFolder = 17,

	/// <summary>
	/// Denotes that it's possible to rename remote folders on the remote file/folder server
	/// </summary>
	RenameFolder = 18,

	/// <summary>
	/// Denotes that it's possible to delete remote folders on the remote file/folder server
	/// </summary>
	DeleteFolder = 19,

	/// <summary>
	/// Denotes that it's possible to move remote folders on the remote file/folder server
	/// </summary>
	MoveFolder = 20,

	/// <summary>
	/// Denotes that it's possible to copy remote folders on the remote file/folder server
	/// </summary>
	CopyFolder = 21,

	/// <summary>
	/// Denotes that it's possible to check if a remote folders exists on the remote file/folder server
	/// </summary>
	CheckIsRemoteFolderExists = 22,

	/// <summary>
	/// Database server folders only
	/// Denotes that the host is able to run custom specified Sql statements
	/// </summary>
	RunCustomSql = 23,

	/// <summary>
	/// A file system object can be directly open in OS explorer (GoTo file)
	/// </summary>
	CanBeOpenedInExplorer = 24,

	/// <summary>
	/// Users can navigate the "file system" structure of the remote file/folder server in a directory manner (e.g. "Up a level", "Drill down one level") 
	/// </summary>
	CanNavigateDirectoryStructure = 25,

	/// <summary>
	/// Denotes that it's possible to zip remote files on file/folder server
	/// </summary>
	ZipFiles = 26,

	/// <summary>
	/// Denotes that it's possible to zip remote folders on file/folder server
	/// </summary>
	ZipFolder = 27,

	/// <summary>
	/// Denotes that it's possible to unzip remote file on file/folder server
	/// </summary>
	UnzipFile = 28,

	/// <summary>
	/// Denotes that it's possible to copy all files and folders matching mask/tags
	/// </summary>
	CopyFolderMatching = 29,

	/// <summary>
	/// Denotes that it's possible to copy a list of files matching mask
	/// </summary>
	CopyListOfFilesMatching = 30,
}
