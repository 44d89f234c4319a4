/// <summary>
/// Fourteen file and folder operations: transfer, delete, create, rename, zip, unzip, copy.
/// </summary>
enum DropAction
{
	DownloadFiles,
	UploadFiles,
	DeleteFiles,
	DeleteFolder,
	CreateFolder,
	RenameFile,
	RenameFolder,
	ZipFiles,
	ZipFolder,
	Unzip,
	CopyFolder,
	CopyListOfFiles,
	DownloadFolder,
	UploadFolder
}
