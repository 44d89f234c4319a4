/*
 * Lists capability codes with explicit numbers that Capability uses as its identity and hash code.
 */
namespace Renmerix.DataDrivers.Capabilities
{
	/// <summary>
	/// Values skip 9 through 14, and renumbering a member changes Capability hashes. MoveFile,
	/// ListFolders, MoveFolder, CopyFolder and RunCustomSql have no predefined Capability field.
	/// </summary>
	public enum KnownCapability
	{
		DownloadFiles = 0,
		DownloadFilesViaStream = 1,
		UploadFile = 2,
		UploadFileViaStream = 3,
		RenameFile = 4,
		DeleteFile = 5,
		MoveFile = 6,
		ListFiles = 7,
		ListFolders = 8,
		ListFilesAndFolders = 15,
		CheckIsRemoteFileExists = 16,
		CreateFolder = 17,
		RenameFolder = 18,
		DeleteFolder = 19,
		MoveFolder = 20,
		CopyFolder = 21,
		CheckIsRemoteFolderExists = 22,
		RunCustomSql = 23,
		CanBeOpenedInExplorer = 24,
		CanNavigateDirectoryStructure = 25,
		ZipFiles = 26,
		ZipFolder = 27,
		UnzipFile = 28,
		CopyFolderMatching = 29,
		CopyListOfFilesMatching = 30,
	}
}
