/*
 * Connects the UI to the file manager engine: the start methods turn a dialog's choices into
 * engine file tasks, and the event handlers reflect those tasks' lifecycle back into the main
 * screen. Each start method creates a CancellationTokenSource and registers a tag builder that
 * wraps the new FileTask in a FileTransferJob holding the dialog, a status view, the source and
 * the operation kind. It then passes the same token to the engine call. The handlers read that job
 * back from the task tag, switch to the UI thread through the dispatcher, and update cards, the
 * operation count and location listings. The static engine field is the one piece of shared state,
 * and UI work through it needs SetEngine to have been called first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.FileManager.Progress;

internal static class FileOperationService
{

	/// <summary>
	/// Main screen host used to reach the UI. It is null until SetEngine runs, and only
	/// OnTaskAppeared checks for that before using it.
	/// </summary>
	private static Views.MainScreenHost engine;

	/// <summary>
	/// Runs once, on first use of the class. The handlers are attached only after InitializeAsync
	/// finishes without fault. If it faults, a warning is logged and no handler is attached, so no
	/// task events reach the UI for the rest of the process.
	/// </summary>
	static FileOperationService()
	{
		// TaskScheduler.Default runs this continuation on the thread pool, not the UI thread, so
		// the subscriptions below cannot touch UI objects directly.
		FileManagerEngineProvider.InitializeAsync().ContinueWith(delegate(Task r)
		{
			if (r.IsFaulted)
			{
				Loggers.App.Warning(r.Exception, ResourceStrings.ResolveString(548518950));
			}
			else
			{
				// The handlers run on whatever thread the engine raises events from, which is why
				// each one marshals its UI work through Application.Current.Dispatcher.
				FileManagerEngineProvider.GetEngine().TaskAppeared += OnTaskAppeared;
				FileManagerEngineProvider.GetEngine().TaskDisappeared += OnTaskDisappeared;
				FileManagerEngineProvider.GetEngine().TaskUpdated += OnTaskUpdated;
				FileManagerEngineProvider.GetEngine().TaskProgressChanged += OnTaskProgressChanged;
			}
		}, TaskScheduler.Default);
	}

	public static Views.MainScreenHost GetEngine()
	{
		return FileOperationService.engine;
	}

	public static void SetEngine(Views.MainScreenHost value)
	{
		FileOperationService.engine = value;
	}

	/// <summary>
	/// Dereferences the engine field directly, so calling it before SetEngine throws a
	/// NullReferenceException.
	/// </summary>
	public static Views.CardStackHost GetTasksControl()
	{
		return FileOperationService.GetEngine().mainScreen.FileTasksControl;
	}

	/// <summary>
	/// Ignores the task itself and only recomputes the operation count. Dispatcher.Invoke blocks
	/// the raising thread until the count is updated.
	/// </summary>
	private static void OnTaskAppeared(FileTask task)
	{
		if (FileOperationService.GetEngine() == null)
		{
			return;
		}
		Application.Current.Dispatcher.Invoke(delegate
		{
			FileOperationService.GetEngine().mainScreen.UpdateOperationCount();
		});
	}

	private static void OnTaskDisappeared(FileTask task)
	{
		// Tasks whose tag is not a FileTransferJob were not started through this class's builders
		// and are skipped.
		FileTransferJob job = task.GetTag<FileTransferJob>();
		if (job == null)
		{
			return;
		}
		// The delegate is async, so Invoke returns the delegate's Task once it reaches its first
		// await. That Task is discarded, and the raising thread does not wait for the location
		// refreshes.
		Application.Current.Dispatcher.Invoke<Task>(async delegate
		{
			// Card removal and the count update happen for every end state, including failure.
			// Only the refreshes below depend on the state.
			FileOperationService.GetTasksControl().RemoveItem(job.GetRegistry());
			FileOperationService.GetEngine().mainScreen.UpdateOperationCount();
			// Both cancelled and completed tasks refresh the job's own location, plus its
			// secondary location when one is set.
			if (task.State == FileTaskState.Cancelled || task.State == FileTaskState.Completed)
			{
				await FileOperationService.GetEngine().RefreshLocationAsync(job.Location);
				if (job.GetSecondaryLocation() != null)
				{
					await FileOperationService.GetEngine().RefreshLocationAsync(job.GetSecondaryLocation());
				}
			}
			// Completed tasks get an extra refresh that depends on the operation kind the job was
			// created with.
			if (task.State == FileTaskState.Completed)
			{
				if (job.GetOwner() == DropAction.DownloadFiles)
				{
					// Downloads started with a target location refresh it, as in
					// StartDownloadFilesToFolder and DownloadFilesAsync. Otherwise a non-empty
					// argument path is opened as a local location, unless the file task carries
					// the resource-keyed tag.
					if (job.GetTargetLocation() != null)
					{
						await FileOperationService.GetEngine().RefreshLocationAsync(job.GetTargetLocation());
					}
					else if (!string.IsNullOrEmpty(job.GetArgument()) && job.GetFileTask().GetTag<object>(ResourceStrings.ResolveString(548516832)) == null)
					{
						await FileOperationService.GetEngine().GetOrOpenLocalLocationAsync(job.GetArgument());
					}
				}
				else if (job.GetOwner() == DropAction.UploadFiles)
				{
					// Uploads refresh the job's fallback location rather than a target location.
					await FileOperationService.GetEngine().RefreshLocationAsync(job.GetFallbackLocation());
				}
				else if (HelperUtil.IsOneOf(job.GetOwner(), DropAction.ZipFiles, DropAction.ZipFolder))
				{
					// Zip jobs refresh the source location a second time. UnzipFile also creates
					// its job with DropAction.ZipFolder, so completed unzips take this branch too.
					await FileOperationService.GetEngine().RefreshLocationAsync(job.Location);
				}
			}
		});
	}

	private static void OnTaskUpdated(FileTask task, string state)
	{
		FileTransferJob job = task.GetTag<FileTransferJob>();
		if (job == null)
		{
			return;
		}
		Application.Current.Dispatcher.Invoke(delegate
		{
			// Both receivers are null-conditional, so a job without a progress sink or registry
			// card quietly ignores property changes.
			job.GetProgressSink()?.OnTaskPropertyChanged(state);
			job.GetRegistry()?.OnStatusChanged(state);
			// Only one specific property name, compared against a resource string, moves the card
			// to the front. Even then, the job's task must currently be Running.
			if (state == ResourceStrings.ResolveString(548583994) && job.GetFileTask().State == FileTaskState.Running)
			{
				FileOperationService.GetTasksControl().MoveItemToFront(job.GetRegistry());
			}
		});
	}

	private static void OnTaskProgressChanged(FileTask task, IFileTaskProgress progress)
	{
		FileTransferJob job = task.GetTag<FileTransferJob>();
		if (job == null)
		{
			return;
		}
		Application.Current.Dispatcher.Invoke(delegate
		{
			// Invoke is synchronous, so the engine's reporting thread waits for each progress
			// update to be applied on the UI thread.
			job.GetProgressSink().ReportProgress(progress);
		});
	}

	public static FileTask? StartDownloadFiles(Views.FileDownloadDialog dlg)
	{
		Views.FileDownloadDialog dlg2 = dlg;
		// The source is captured by the tag builder and kept inside the job, and its token goes to
		// the engine call. This is what lets CancelTask stop the operation later.
		CancellationTokenSource cts = new CancellationTokenSource();
		// This overload puts the dialog fourth and ends with the destination string. The same
		// destination is passed to DownloadFiles below.
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.DownloadFiles, dlg2.Location, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetDestination()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		return fileTasksRunner.DownloadFiles(location, dlg2.GetFilePaths().ToArray(), dlg2.GetDestination(), dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? StartDownloadFilesToFolder(Views.DownloadConflictWindow dlg)
	{
		Views.DownloadConflictWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// Selects the dialog's location in the main screen before the download starts.
		GetEngine().SelectLocation(dlg2.GetLocation());
		// One path string, derived from the selected location, is given to both the job and
		// DownloadFiles, so the two agree on the destination.
		string targetNixPath = ActionIcons.GetLocationPath(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder(delegate(FileTask fileTask)
		{
			FileTransferJob job = new FileTransferJob(fileTask, DropAction.DownloadFiles, dlg2.Location, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, targetNixPath);
			// Setting the target location makes OnTaskDisappeared refresh this location when the
			// download completes.
			job.SetTargetLocation(dlg2.GetLocation());
			return job;
		});
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		return fileTasksRunner.DownloadFiles(location, dlg2.GetPaths().ToArray(), targetNixPath, dlg2.GetConflictOption(), cts.Token);
	}

	/// <summary>
	/// Returns null without starting a task when the dialog's file name yields no file name part or
	/// no location type is set.
	/// </summary>
	public static async Task<FileTask?> DownloadFilesAsync(Views.LocationWindow arg)
	{
		Views.LocationWindow dlg = arg;
		CancellationTokenSource cts = new CancellationTokenSource();
		string text = string.Empty;
		// Parse failures of the dialog's file name are swallowed and leave an empty string. An
		// empty parent path still goes on to OpenLocationOptions.ForPath below.
		try
		{
			text = NixBasedPathUtil.GetParentFolderPath(dlg.GetFileName());
		}
		catch
		{
		}
		string text2 = string.Empty;
		try
		{
			text2 = NixBasedPathUtil.GetFileNameWithExtension(dlg.GetFileName());
		}
		catch
		{
		}
		// An empty name part shows an error owned by the dialog before the null return.
		if (string.IsNullOrEmpty(text2))
		{
			MessageDialogs.ShowError(ResourceStrings.ResolveString(548516750), dlg);
			return null;
		}
		// The options carry the parent folder, the selected partition, and a resource-keyed string
		// tag.
		OpenLocationOptions openLocationOptions = OpenLocationOptions.ForPath(text).WithPartition(dlg.GetSelectedPartition()).AddTag<string>(ResourceStrings.ResolveString(548516699), ResourceStrings.ResolveString(548516686));
		// Without a location type there is nothing to download from, so no task is created.
		if (!dlg.GetLocationType().HasValue)
		{
			return null;
		}
		// Server locations are opened without a data connector, every other type with the dialog's
		// connector.
		ILocation location = dlg.GetLocationType().GetValueOrDefault() == LocationType.ServerLink ? await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(dlg.GetLocationType().Value, openLocationOptions, cts.Token) : await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(dlg.GetLocationType().Value, dlg.DataConnector, openLocationOptions, cts.Token);
		// The destination comes from the dialog's current location. The opened location is the
		// download source.
		string targetNixPath = ActionIcons.GetLocationPath(dlg.Location);
		return FileManagerEngineProvider.GetEngine().UseTagBuilder(delegate(FileTask fileTask)
		{
			FileTransferJob job = new FileTransferJob(fileTask, DropAction.DownloadFiles, dlg.Location, null, dlg, new Views.FileTaskStatusView(GetTasksControl()), cts);
			// Recording the opened location as the target makes it the location refreshed on
			// completion.
			job.SetTargetLocation(location);
			return job;
		}).DownloadFiles(location, new string[1] { text2 }, targetNixPath, dlg.GetConflictChoice(), cts.Token);
	}

	public static async Task<FileTask?> UploadFilesAsync(Views.FileUploadWindow arg)
	{
		Views.FileUploadWindow dlg = arg;
		// Returns before any cancellation source is created or any location is opened.
		if (!dlg.GetLocationType().HasValue)
		{
			return null;
		}
		CancellationTokenSource cts = new CancellationTokenSource();
		OpenLocationOptions openLocationOptions = OpenLocationOptions.ForPath(dlg.GetServerPath()).WithPartition(dlg.GetSelectedPartition()).AddTag<string>(ResourceStrings.ResolveString(548516699), ResourceStrings.ResolveString(548516686));
		// Opened the same way as in DownloadFilesAsync. The resulting location is both the upload
		// destination and the job's final constructor argument.
		ILocation location = dlg.GetLocationType().GetValueOrDefault() == LocationType.ServerLink ? await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(dlg.GetLocationType().Value, openLocationOptions, cts.Token) : await FileManagerEngineProvider.GetEngine().GetOrOpenLocation(dlg.GetLocationType().Value, dlg.DataConnector, openLocationOptions, cts.Token);
		return FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.UploadFiles, dlg.Location, null, dlg, new Views.FileTaskStatusView(GetTasksControl()), cts, location)).UploadFiles(location, dlg.GetSelectedPaths().ToArray(), dlg.GetConflictOption(), cts.Token);
	}

	public static FileTask? UploadFiles(Views.UploadConflictWindow dlg)
	{
		Views.UploadConflictWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// Selects the destination in the main screen first. The same location is the upload target
		// and the job's final constructor argument.
		GetEngine().SelectLocation(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.UploadFiles, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetLocation()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.GetLocation();
		return fileTasksRunner.UploadFiles(location, dlg2.GetFileNames().ToArray(), dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? UploadFile(Views.LocationDialog2 dlg)
	{
		Views.LocationDialog2 dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		GetEngine().SelectLocation(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.UploadFiles, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetLocation()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.GetLocation();
		// The single chosen path is wrapped in a one-element array because UploadFiles takes a
		// list.
		string[] removableDrivePaths = new string[1] { dlg2.GetPath() };
		return fileTasksRunner.UploadFiles(location, removableDrivePaths, dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? DeleteFiles(Views.FileTaskWindow dlg)
	{
		Views.FileTaskWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.DeleteFiles, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileManagerEngine = taggedEngine;
		var location = dlg2.Location;
		string[] filesToDelete = dlg2.GetFiles().ToArray();
		// OnDeletedFileNotFound.Ignore means files that are already gone do not fail the task.
		return fileManagerEngine.DeleteFiles(location, filesToDelete, OnDeletedFileNotFound.Ignore, cts.Token);
	}

	public static FileTask? CreateFolder(Views.NewFolderDialog dlg)
	{
		Views.NewFolderDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.CreateFolder, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		// Only the job's own location is refreshed afterwards, through the cancelled-or-completed
		// branch of OnTaskDisappeared.
		return fileTasksRunner.CreateFolder(location, dlg2.GetFolderName(), cts.Token);
	}

	public static FileTask? DeleteFolder(Views.DeleteFolderWindow dlg)
	{
		Views.DeleteFolderWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// Uses the dialog-fourth overload with the current path as its final argument; that same
		// path is the folder passed to DeleteFolder.
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.DeleteFolder, dlg2.Location, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetCurrentPath()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		return fileTasksRunner.DeleteFolder(location, dlg2.GetCurrentPath(), cts.Token);
	}

	public static FileTask? RenameFolder(Views.EditNameWindow dlg)
	{
		Views.EditNameWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.RenameFolder, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		// The current name is the one being replaced and the text box value is the new one.
		return fileTasksRunner.RenameFolder(location, dlg2.GetCurrentName(), dlg2.GetNameText(), cts.Token);
	}

	public static FileTask? RenameFile(Views.FileNameDialog dlg)
	{
		Views.FileNameDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.RenameFile, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		// The original name is the one being replaced and the input value is the new one.
		return fileTasksRunner.RenameFile(location, dlg2.GetOriginalName(), dlg2.GetNameInput(), cts.Token);
	}

	public static FileTask? ZipFiles(Views.ZipFileDialog dlg)
	{
		Views.ZipFileDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// The suffix is appended only when the name does not already end with it. For example,
		// "report" becomes "report" plus the suffix, while a name that already has it is
		// unchanged.
		string zipFilePath = StringUtil.AppendIfNotEndsWith(dlg2.GetFileName(), ResourceStrings.ResolveString(548516731), false);
		// Path.Combine joins the location's display path with the name. If the name is rooted,
		// Path.Combine returns the name alone and ignores the display path.
		zipFilePath = System.IO.Path.Combine(dlg2.Location.DisplayPath, zipFilePath);
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.ZipFiles, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		string[] itemsToAddToTheZip = dlg2.GetSelectedFiles().ToArray();
		return fileTasksRunner.ZipFiles(location, itemsToAddToTheZip, zipFilePath, dlg2.GetCollisionResolution(), cts.Token);
	}

	public static FileTask? ZipFolder(Views.LocationDialog3 dlg)
	{
		Views.LocationDialog3 dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		string zipFilePath = StringUtil.AppendIfNotEndsWith(dlg2.GetFileName(), ResourceStrings.ResolveString(548516731), false);
		// Same zip path derivation as ZipFiles. The dialog's initial text supplies the paths to
		// zip.
		zipFilePath = System.IO.Path.Combine(dlg2.Location.DisplayPath, zipFilePath);
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.ZipFolder, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		var pathsToZip = dlg2.GetInitialText();
		return fileTasksRunner.ZipFolder(location, pathsToZip, zipFilePath, cts.Token);
	}

	public static FileTask? UnzipFile(Views.UnzipFileDialog dlg)
	{
		Views.UnzipFileDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// The job is created with DropAction.ZipFolder, which routes completion into the zip
		// refresh branch of OnTaskDisappeared.
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.ZipFolder, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		string zipFilePath = dlg2.GetTargetPath();
		string folderToZipItsContent = dlg2.GetSourcePath();
		var property = dlg2.GetExistsOption();
		// The dialog's target path goes in as the zip file path and its source path as the folder
		// argument, in that order.
		return fileTasksRunner.UnzipFile(location, zipFilePath, folderToZipItsContent, property, cts.Token);
	}

	public static FileTask? CopyFolder(Views.Control_CopyDirectory_Target dlg)
	{
		Views.Control_CopyDirectory_Target dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// Selects the copy destination before starting. The same location is passed to both the
		// job and CopyFolder.
		GetEngine().SelectLocation(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.CopyFolder, dlg2.Location, dlg2.GetLocation(), dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		return fileTasksRunner.CopyFolder(location, dlg2.GetLocation(), dlg2.GetDisplayPath(), dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? CopyListOfFiles(Views.FileLocationWindow dlg)
	{
		Views.FileLocationWindow dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// The destination location is selected first. It appears twice in the job constructor and
		// is the destination folder for CopyListOfFiles.
		GetEngine().SelectLocation(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.CopyListOfFiles, dlg2.Location, dlg2.GetLocation(), dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetLocation()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		var destinationFolder = dlg2.GetLocation();
		string[] filesToCopy = dlg2.GetPathsToCopy().ToArray();
		return fileTasksRunner.CopyListOfFiles(location, destinationFolder, filesToCopy, dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? UploadFolder(Views.DownloadFolderDialog dlg)
	{
		Views.DownloadFolderDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		// Selects the dialog's location, which becomes the UploadFolder target. The dialog's
		// destination path is passed alongside it.
		GetEngine().SelectLocation(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder((FileTask fileTask) => new FileTransferJob(fileTask, DropAction.UploadFolder, dlg2.Location, null, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, dlg2.GetLocation()));
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.GetLocation();
		return fileTasksRunner.UploadFolder(location, dlg2.GetDestinationPath(), dlg2.GetConflictOption(), cts.Token);
	}

	public static FileTask? DownloadFolder(Views.ConflictDialog dlg)
	{
		Views.ConflictDialog dlg2 = dlg;
		CancellationTokenSource cts = new CancellationTokenSource();
		GetEngine().SelectLocation(dlg2.GetLocation());
		// The folder's target path is derived from the selected location and shared by the job and
		// DownloadFolder.
		string targetNixPath = ActionIcons.GetLocationPath(dlg2.GetLocation());
		FileTaskBuilder taggedEngine = FileManagerEngineProvider.GetEngine().UseTagBuilder(delegate(FileTask fileTask)
		{
			// DropAction.DownloadFolder matches no owner branch in OnTaskDisappeared, so only the
			// shared cancelled-or-completed refreshes apply.
			FileTransferJob job = new FileTransferJob(fileTask, DropAction.DownloadFolder, dlg2.Location, dlg2, new Views.FileTaskStatusView(GetTasksControl()), cts, targetNixPath);
			job.SetTargetLocation(dlg2.GetLocation());
			return job;
		});
		FileTaskBuilder fileTasksRunner = taggedEngine;
		var location = dlg2.Location;
		return fileTasksRunner.DownloadFolder(location, targetNixPath, dlg2.GetFolderName(), dlg2.GetSelectedChoice(), cts.Token);
	}

	public static void CancelTask(FileTask task)
	{
		// Cancels through the source stored in the job, which is the one whose token the engine
		// call received. Tasks without a job tag are left untouched.
		task.GetTag<FileTransferJob>()?.GetCancellationSource().Cancel();
	}
}
