using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.DataDrivers.FileManager;

/// <summary>
/// Defines helpers to construct FileTasks conveniently with chainable calls.
/// </summary>
public class FileTaskBuilder : IFileTaskBuilder
{
	readonly FileManagerEngine engine;

	/// <summary>
	/// When a task is built, these tags will be associated with the task.
	/// </summary>
	readonly Dictionary<string, Func<FileTask, object>> tagBuilders = new();

	bool throwOnErrors;

	/// <summary>
	/// Initializes a new instance of the FileTaskBuilder class with the specified file manager engine.
	/// </summary>
	/// <param name="engine">The file manager engine instance to be used by the task builder. Cannot be null.</param>
	public FileTaskBuilder(FileManagerEngine engine)
	{
		this.engine = engine;
	}

	/// <summary>
	/// Sets up a function to construct and associate a tag with a given Task and name.
	/// </summary>
	/// <remarks>
	/// The tag is registered for any task created with this builder. However, tag values
	/// will be assigned for each task that is built.
	/// </remarks>
	public FileTaskBuilder WithTagBuilder<TTag>(Func<FileTask, TTag> tagBuilder, string optionalTagName)
	{
		// Dictionary.Add throws when the same tag key is registered twice on one builder.
		tagBuilders.Add(TagCollection.GetTagKey<TTag>(optionalTagName), task => tagBuilder(task));
		return this;
	}

	/// <summary>
	/// Sets the value indicating whether an exception is thrown upon errors during task execution.
	/// </summary>
	/// <param name="throwOnErrors">True to throw exceptions on errors; false to suppress exceptions.</param>
	/// <returns>The current instance of <see cref="FileTaskBuilder"/> to allow for method chaining.</returns>
	public FileTaskBuilder ThrowOnErrors(bool throwOnErrors)
	{
		this.throwOnErrors = throwOnErrors;
		return this;
	}

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to upload a set of files or folders to the underlying file managed system. Returns the task underlying
	/// a task that may be used to monitor the progress of the upload operation. The actual upload is managed on a thread and can be canceled with Task
	/// cancellation operations. If this method is called multiple times to start multiple background threads, note that those will be managed by the
	/// in-memory <see cref="FileManagerEngine"/> concurrently, with separate background threads and individual progress Tasks.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the file upload. </param>
	/// <param name="sourceFilePaths">List of source paths (full paths) on the local machine (or optionally a remote resource).</param>
	/// <param name="onUploadedFileExists">What to do when a given file exists on the target.</param>
	/// <param name="token">Standard CancellationToken to support task cancellation or throwing when cancellation (e.g. timeout) is requested.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask UploadFiles(ILocation location, string[] sourceFilePaths, OnUploadedFileExists onUploadedFileExists, CancellationToken token) =>
		engine.UploadFilesCore(location, sourceFilePaths, onUploadedFileExists, BuildStartContext(FileTaskKind.UploadFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to upload a uploaded file (with its full stream)
	/// to the underlying file managed system. Returns the task directly to monitor the progress of the upload operation.
	/// The actual upload is managed on a thread and can be canceled with Task
	/// cancellation operations. If this method is called multiple times to start multiple background threads, note that those will be managed by the
	/// in-memory <see cref="FileManagerEngine"/> concurrently, with separate background threads and individual progress Tasks.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the file upload. </param>
	/// <param name="sourceFileStream">Stream with the contents of the file to upload.</param>
	/// <param name="sourceFileName">Name of the uploaded file as it will be uploaded to the target file manager.</param>
	/// <param name="onUploadedFileExists">What to do when a given file exists on the target.</param>
	/// <param name="token">Standard CancellationToken to support task cancellation or throwing when cancellation (e.g. timeout) is requested.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask UploadFileStream(ILocation location, Stream sourceFileStream, string sourceFileName, OnUploadedFileExists onUploadedFileExists, CancellationToken token) =>
		engine.UploadFileStreamCore(location, sourceFileStream, sourceFileName, onUploadedFileExists,
			BuildStartContext(FileTaskKind.UploadFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to rename a file on the underlying file managed system.
	/// Returns the task directly to monitor the progress of the rename operation.
	/// </summary>
	public FileTask RenameFile(ILocation location, string oldFileName, string newFileName, CancellationToken token) =>
		engine.RenameFileCore(location, oldFileName, newFileName, BuildStartContext(FileTaskKind.RenameFile), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to rename a folder on the underlying file managed system.
	/// </summary>
	public FileTask RenameFolder(ILocation location, string oldFolderName, string newFolderName, CancellationToken token) =>
		engine.RenameFolderCore(location, oldFolderName, newFolderName,
			BuildStartContext(FileTaskKind.RenameFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to create a new folder in the underlying file managed system.
	/// </summary>
	public FileTask CreateFolder(ILocation location, string folderName, CancellationToken token) =>
		engine.CreateFolderCore(location, folderName, BuildStartContext(FileTaskKind.CreateFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to delete a folder in the underlying file managed system.
	/// </summary>
	public FileTask DeleteFolder(ILocation location, string folderName, CancellationToken token) =>
		engine.DeleteFolderCore(location, folderName, BuildStartContext(FileTaskKind.DeleteFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to download one or multiple files from the underlying file managed system.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the file download. </param>
	/// <param name="remoteFileNames">List of remote file names (full path) in the original system to copy from.</param>
	/// <param name="localDestinationFolder">place to copy the remote files in (full path).</param>
	/// <param name="onConflict">What to do when a file with the exact same name would be overwritten in the target location. Defaults to <see cref="OnDownloadedFileExists.Ask"/></param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask DownloadFiles(ILocation location, string[] remoteFileNames, string localDestinationFolder, OnDownloadedFileExists onConflict = OnDownloadedFileExists.Ask, CancellationToken token = default) =>
		engine.DownloadFilesCore(location, remoteFileNames, localDestinationFolder, onConflict, BuildStartContext(FileTaskKind.DownloadFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to stream download a single file from the underlying file managed system.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the file download. </param>
	/// <param name="remoteFileName">Remote file name (full path) in the original system to copy from.</param>
	/// <param name="targetStream">Target file stream. The file manager will stream the contents of the remote file into this stream.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask DownloadFileStream(ILocation location, string remoteFileName, Stream targetStream, CancellationToken token) =>
		engine.DownloadFileStreamCore(location, remoteFileName, targetStream,
			BuildStartContext(FileTaskKind.DownloadFileStream), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to delete a single file or files from the underlying file managed system. If a deleted file is not found,
	/// the task will indicate whether to consider that a delete error or not using the <paramref name="onDeletedFileNotFound"/> enumerator.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the file deletion. </param>
	/// <param name="remoteFileNames">List of remote file names (full path) in the original system to delete.</param>
	/// <param name="onDeletedFileNotFound">Whether to consider a non-existent file a failure or not.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask DeleteFiles(ILocation location, string[] remoteFileNames, OnDeletedFileNotFound onDeletedFileNotFound, CancellationToken token) =>
		engine.DeleteFilesCore(location, remoteFileNames, onDeletedFileNotFound,
			BuildStartContext(FileTaskKind.DeleteFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to zip (compress) a group of files from the underlying file managed system into a new zip file hosted
	/// on the same storage layer.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the files. </param>
	/// <param name="fileNames">List of remote file names (full path) in the original system to zip.</param>
	/// <param name="resultingArchiveName">Name of the zip file to create in the same storage layer as the original source files.</param>
	/// <param name="collisionResolution">When zipping a file with the same relative path as an existing entry in the archive, behavior to resolve the conflict.
	/// Defaults to zip both versions in the archive with unique names.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask ZipFiles(ILocation location, string[] fileNames, string resultingArchiveName, ZipFileCollisionResolution collisionResolution = ZipFileCollisionResolution.Rename, CancellationToken token = default) =>
		engine.ZipFilesCore(location, fileNames, resultingArchiveName, collisionResolution,
			BuildStartContext(FileTaskKind.ZipFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to zip (compress) a folder from the underlying file managed system into a new zip file hosted
	/// on the same storage layer.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the folder. </param>
	/// <param name="sourceFolder">Remote folder (full path) in the original system to zip.</param>
	/// <param name="resultingArchiveName">Name of the zip file to create in the same storage layer as the original source files.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask ZipFolder(ILocation location, string sourceFolder, string resultingArchiveName, CancellationToken token = default) =>
		engine.ZipFolderCore(location, sourceFolder, resultingArchiveName,
			BuildStartContext(FileTaskKind.ZipFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to unzip (decompress) a file from the underlying file managed system into a specified folder.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the archive.</param>
	/// <param name="sourceArchiveName">Zip file name/path to uncompress.</param>
	/// <param name="targetFolder">Existing folder name to uncompress things into.</param>
	/// <param name="collisionOption">How to resolve file or folder conflicts inside the zipped archive and the target location.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask UnzipFile(ILocation location, string sourceArchiveName, string targetFolder, FileExistsOptionWithRename collisionOption, CancellationToken token = default) =>
		engine.UnzipFileCore(location, sourceArchiveName, targetFolder, collisionOption,
			BuildStartContext(FileTaskKind.UnzipFile), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to copy a folder within the supported file storage systems. Returns immediately without awaiting the task.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the copy. If the location supports
	/// copying between folders (see <see cref="ILocation.SupportsFileCopy"/>) than the copy will be done directly by the underlying service. </param>
	/// <param name="destinationFolderLocation">The destination for the copy. Note that the destination may or may not be within the same system as the origin <paramref name="location"/>.</param>
	/// <param name="folderName">Full path of the folder to copy.</param>
	/// <param name="collisionOption">By default, copying a file when a file at the destination location already exists is an error condition unless this option is set.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask CopyFolder(ILocation location, ILocation destinationFolderLocation, string folderName, OnCopiedFileExists collisionOption, CancellationToken token = default) =>
		engine.CopyFolderCore(location, destinationFolderLocation, folderName, collisionOption,
			BuildStartContext(FileTaskKind.CopyFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to copy a list of files within the supported file storage systems.
	/// Returns the task directly to monitor the progress of the copy operation.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the copy. If the location supports
	/// copying between folders (see <see cref="ILocation.SupportsFileCopy"/>) than the copy will be done directly by the underlying service.</param>
	/// <param name="destinationLocation">The destination root folder for the copied files. Note that the destination may or may not be within the same system as the origin <paramref name="location"/>.</param>
	/// <param name="sourceFilePaths">List of full paths to the service to copy as a batch operation.</param>
	/// <param name="collisionOption">By default, copying a file when a file at the destination location already exists is an error condition unless this option is set.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask CopyListOfFiles(ILocation location, ILocation destinationLocation, string[] sourceFilePaths, OnCopiedFileExists collisionOption, CancellationToken token = default) =>
		engine.CopyListOfFilesCore(location, destinationLocation, sourceFilePaths, collisionOption,
			BuildStartContext(FileTaskKind.CopyListOfFiles), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to upload a local folder into an underlying file management system. The folder is uploaded with its full hierarchy.
	///
	/// The conflict resolution will be resolved by <paramref name="onUploadedFolderExists"/>, which will default to <see cref="OnUploadedFolderExists.Overwrite"/>. Other options here
	/// include cancelling the task or asking for user input for each file that is in conflict.
	/// </summary>
	public FileTask UploadFolder(ILocation location, string sourceFolderPath, OnUploadedFolderExists onUploadedFolderExists = OnUploadedFolderExists.Overwrite, CancellationToken token = default) =>
		engine.UploadFolderCore(location, sourceFolderPath, onUploadedFolderExists,
			BuildStartContext(FileTaskKind.UploadFolder), token);

	/// <summary>
	/// Creates a background task (<see cref="FileTask"/>) to download a remote folder from an underlying file management system. The folder is downloaded with its
	/// full hierarchy.
	/// </summary>
	/// <param name="location">File location. The location determines which underlying service is used to process the folder download. </param>
	/// <param name="sourceFolderName">Full original name on the remote system. Should not include any server information, URL, user name, password or related, should just be the name the remote would identify it as.</param>
	/// <param name="localDestinationFolder">The folder to copy the source folder contents into.</param>
	/// <param name="onConflict">The conflict resolution will be resolved by this option, which will default to <see cref="OnDownloadedFolderExists.Overwrite"/>.
	/// Other options include cancelling the task or asking for user input for each file that is in conflict.</param>
	/// <param name="token">Standard <see cref="CancellationToken"/> to cancel the running task if needed.</param>
	/// <returns>Running background task that can be monitored.</returns>
	public FileTask DownloadFolder(ILocation location, string sourceFolderName, string localDestinationFolder, OnDownloadedFolderExists onConflict = OnDownloadedFolderExists.Overwrite, CancellationToken token = default) =>
		engine.DownloadFolderCore(location, sourceFolderName, localDestinationFolder, onConflict,
			BuildStartContext(FileTaskKind.DownloadFolder), token);

	/// <summary>
	/// Every context gets its own copy of the tagBuilders dictionary, so tag builders added later do not reach
	/// contexts built earlier; throwOnErrors is copied at build time.
	/// </summary>
	FileTaskStartContext BuildStartContext(FileTaskKind kind) => new(new Dictionary<string, Func<FileTask, object>>(tagBuilders), kind) { ThrowOnErrors = throwOnErrors };
}
