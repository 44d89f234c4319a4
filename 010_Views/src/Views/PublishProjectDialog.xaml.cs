/*
 * Lets the user choose a location on a server through fileBrowser and upload the current project
 * file there, then has the server validate the file's tasks. The caller sets the project with
 * SetProject before the dialog is shown. Loaded initializes the browser, selection and name
 * changes keep nameBox and the path preview in progressBar in step, and the publish button runs
 * Publish. Publish checks the name, asks before overwriting, uploads a temporary copy while
 * reporting progress, refreshes the browser and shows the validation result. The cancellation
 * source, the in-progress flag and the temp file path are shared with UpdateUiState and OnClosing.
 */
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model.Commands;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Views
{
	internal sealed partial class PublishProjectDialog : IComponentConnector
	{
		public PublishProjectDialog()
		{
			// InitializeComponent must run first so that the named controls exist before the
			// handlers and the placement restore use them.
			InitializeComponent();

			Loaded += OnDlgLoaded;

			InitializeDialogSize();
		}

		/// <summary>
		/// Set by SetProject before ShowDialog. The name and path logic below reads it without a
		/// null check.
		/// </summary>
		private Project _project;
		/// <summary>
		/// Non-null only while Publish is running, from just before the upload until its finally
		/// block. OnClosing cancels through it.
		/// </summary>
		private CancellationTokenSource _tokenSource;

		/// <summary>
		/// Empty until the first publish. After that it holds the temp copy that was last uploaded,
		/// and that copy is deleted on close or on the next publish.
		/// </summary>
		private string _tempFilePathForError = string.Empty;
		/// <summary>
		/// While this is true, UpdateUiState disables both the browser and the publish button.
		/// </summary>
		private bool _uploadInProgress;

		public Project GetProject()
		{
			return _project;
		}

		public void SetProject(Project project)
		{
			_project = project;
		}

		private async void OnDlgLoaded(object sender, EventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);

			// UpdateUiState runs only after this await, so the session validity it reads reflects
			// the finished initialization.
			await fileBrowser.InitializeAsync(StringTable.Lookup(1419727039));

			UpdateUiState();
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;

			Icon = AppServices.GetApplicationIcon();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Cancelling stops a running upload or validation, and Publish's
			// OperationCanceledException handlers then return.
			_tokenSource?.Cancel();

			SaveDialogSize();

			if (!string.IsNullOrEmpty(_tempFilePathForError))
			{
				FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePathForError, CancellationToken.None);
			}

			base.OnClosing(e);
		}

		private void OnUploadControlsInitialized(object sender, EventArgs v)
		{
			UpdateUiState();
		}

		private void OnFileBrowserSelectionChanged(object sender, EventArgs v)
		{
			// The handler is detached while nameBox.Text is set from code; otherwise
			// OnFileNameTextChanged would replace the path just written with one rebuilt from the
			// name.
			nameBox.TextChanged -= OnFileNameTextChanged;

			if (fileBrowser.GetSelectedFile() != null)
			{
				// Selecting an existing file proposes its name, so publishing targets that same
				// file.
				nameBox.Text = ((FileBrowserItem)fileBrowser.GetSelectedFile()).NameWithoutExtension;
				progressBar.SetText(((FileBrowserItem)fileBrowser.GetSelectedFile()).FullPath);
			}
			else if (fileBrowser.GetSelectedFolder() != null)
			{
				if (fileBrowser.GetSelectedFolder().IsRoot)
				{
					// At the root the preview is the bare project file name, with no folder or
					// separator in front of it.
					progressBar.SetText(GetProject().FileNameWithExtension);
				}
				else
				{
					progressBar.SetText(((FileBrowserItem)fileBrowser.GetSelectedFolder()).FullPath + StringTable.Lookup(1419678360) + GetProject().FileNameWithExtension);
				}

				nameBox.Text = GetProject().FileName;
			}
			else
			{
				progressBar.SetText(string.Empty);
			}

			nameBox.TextChanged += OnFileNameTextChanged;

			UpdateUiState();
		}

		private void OnFileNameTextChanged(object sender, TextChangedEventArgs v)
		{
			// A blank box falls back to the project's own name, matching the fallback in Publish.
			string fileName = string.IsNullOrWhiteSpace(nameBox.Text)
								? GetProject().FileName
								: nameBox.Text.Trim();

			if (fileBrowser.GetSelectedFile() != null)
			{
				// For a selected file, its Path is used rather than its FullPath. The separator is
				// added only when that path is non-empty, so a file at the root shows just the
				// name.
				string folderPath = ((FileBrowserItem)fileBrowser.GetSelectedFile()).Path;

				if (!string.IsNullOrEmpty(folderPath))
				{
					folderPath += StringTable.Lookup(1419678360);
				}

				progressBar.SetText(folderPath + fileName + StringTable.Lookup(1419727039));
				return;
			}

			if (fileBrowser.GetSelectedFolder() != null)
			{
				if (fileBrowser.GetSelectedFolder().IsRoot)
				{
					progressBar.SetText(fileName + StringTable.Lookup(1419727039));
					return;
				}

				progressBar.SetText(((FileBrowserItem)fileBrowser.GetSelectedFolder()).FullPath + StringTable.Lookup(1419678360) + fileName + StringTable.Lookup(1419727039));
				return;
			}

			progressBar.SetText(string.Empty);
		}

		private void OnMainCommandButtonClick(object sender, RoutedEventArgs v)
		{
			Publish();
		}

		private void OnFileUploadProgress(object s, FileEventArgs v)
		{
			// Invoke moves the progress update onto the UI dispatcher, because the event is not
			// necessarily raised on the UI thread.
			Application.Current.Dispatcher.Invoke(() => progressBar.Value = v.Percent);
		}

		private void UpdateUiState()
		{
			// This guard skips calls made before the window has finished initializing.
			if (!IsInitialized)
			{
				return;
			}

			// The name, folder and path controls are shown only while the browser holds a valid
			// server session.
			WpfUtil.SetVisibility(fileBrowser.IsSessionValid(), nameLabel, nameBox, folderLabel, pathLabel, progressBar);
			publishButton.IsEnabled = fileBrowser.IsSessionValid() && fileBrowser.GetSelectedItem() != null && !_uploadInProgress;

			fileBrowser.IsEnabled = !_uploadInProgress;
		}

		private async void Publish()
		{
			// These are the same conditions that enable the publish button, checked again here at
			// click time.
			if (!fileBrowser.IsSessionValid() || fileBrowser.GetSelectedItem() == null)
			{
				return;
			}

			// The raw text is checked before trimming. A blank name passes and falls back to the
			// project name below.
			if (nameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				MessageService.ShowError(StringTable.Lookup(1419658438), this);
				return;
			}

			string activity = StringTable.Lookup(1419712546) + GetProject().FilePath + StringTable.Lookup(1419664073) + fileBrowser.GetServerConnector().ServerUrl;

			try
			{
				string fileName = string.IsNullOrWhiteSpace(nameBox.Text)
									? GetProject().FileNameWithExtension
									: nameBox.Text.Trim() + StringTable.Lookup(1419727039);

				// With a file selected, the upload goes into that file's containing folder;
				// otherwise it goes into the selected folder.
				string folderServerPath = fileBrowser.GetSelectedFile() != null
											? ((FileBrowserItem)fileBrowser.GetSelectedFile()).Path
											: ((FileBrowserItem)fileBrowser.GetSelectedFolder()).FullPath;

				string fileServerPath = FileBrowserItem.CombinePath(folderServerPath, fileName, fileBrowser.GetPathSeparator());

				// Overwriting the selected file is detected locally by a case-insensitive name
				// compare. Any other name is checked with the server through FileExistsAsync, and
				// both cases ask for confirmation.
				bool isServerFileSelected = fileBrowser.GetSelectedFile() != null &&
											StringUtil.AreStringsEqualCaseInsensitive(
												((FileBrowserItem)fileBrowser.GetSelectedFile()).Name,
												fileName);

				if (isServerFileSelected)
				{
					if (!MessageService.Confirm(StringTable.Lookup(1419712704), this))
					{
						return;
					}
				}
				else if (await fileBrowser.GetApiClient().FileExistsAsync(fileBrowser.GetApiSession(), folderServerPath, fileName, CancellationToken.None)
						&& !MessageService.Confirm(StringTable.Lookup(1419712810), this))
				{
					return;
				}

				Mouse.OverrideCursor = Cursors.Wait;
				ActivityLog.LogActivity(activity);

				// The handler is added once per publish and removed in the finally block, so it is
				// never attached twice.
				fileBrowser.GetApiClient().FileProgress += OnFileUploadProgress;

				_tokenSource = new CancellationTokenSource();

				_uploadInProgress = true;
				UpdateUiState();

				string sourceFile = GetProject().FilePath;

				// The upload reads a copy under a fresh GUID name, so the project file itself is
				// not held open while streaming. The path is kept in a field so OnClosing or the
				// next publish can delete it.
				if (!string.IsNullOrEmpty(_tempFilePathForError))
				{
					FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePathForError, CancellationToken.None);
				}
				// Each publish uses a new GUID name, and the previous copy is deleted first, so
				// this dialog tracks at most one temp copy.
				_tempFilePathForError = Path.Combine(AppServices.GetUserTempFolder(), Guid.NewGuid().ToString());

				File.Copy(sourceFile, _tempFilePathForError);

				using (FileStream projectFileStream = File.OpenRead(_tempFilePathForError))
				{
					try
					{
						await fileBrowser.GetApiClient().UploadFileAsync(fileBrowser.GetApiSession(), projectFileStream, fileName, projectFileStream.Length,
							folderServerPath, _tokenSource.Token, true);
					}
					catch (OperationCanceledException)
					{
						Mouse.OverrideCursor = null;
						return;
					}
				}

				progressBar.Value = 100.00;
				WpfUtil.Refresh(progressBar);

				// The browser is refreshed and the new path selected only when a new name was
				// written, since an overwritten selected file is already listed.
				if (fileBrowser.GetSelectedItem() != null && !isServerFileSelected)
				{
					await fileBrowser.FlushBrowserAsync();

					fileBrowser.SelectPath(fileServerPath);
				}

				ValidateTasksResult validationResult;

				try
				{
					// Validation uses the same token, so closing the dialog during validation
					// cancels it too.
					validationResult = await fileBrowser.GetApiClient().ValidateTasksAsync(fileBrowser.GetApiSession(), fileServerPath, _tokenSource.Token);
				}
				catch (OperationCanceledException)
				{
					// Returning skips the result messages and DialogResult, and the finally block
					// still resets the UI state.
					return;
				}

				Mouse.OverrideCursor = null;

				// A null or empty FailedTasks list counts as success.
				if (CollectionUtil.IsListNullOrEmpty(validationResult.FailedTasks))
				{
					MessageService.ShowInformation(StringTable.Lookup(1419712684), this);
				}
				else
				{
					// When validation fails, the message is logged and shown, but the dialog still
					// closes with a true result below.
					ActivityLog.LogWarning(StringTable.Lookup(1419713010) + validationResult.Message, activity);

					MessageService.ShowError(validationResult.Message, this);
				}

				// The dialog closes with a true result only after a result has been shown; on
				// exceptions the dialog stays open so the user can retry.
				DialogResult = true;
			}
			catch (Exception exception)
			{
				Mouse.OverrideCursor = null;

				ActivityLog.LogError(exception, activity);

				MessageService.ShowError(StringTable.Lookup(1419712904) + exception.Message, this);
			}
			finally
			{
				// This block runs after success, cancellation or an error. It clears the flag,
				// detaches progress, drops the token, re-enables the UI and resets the bar.
				_uploadInProgress = false;

				fileBrowser.GetApiClient().FileProgress -= OnFileUploadProgress;

				_tokenSource = null;

				UpdateUiState();

				progressBar.Value = 0.00;

				Mouse.OverrideCursor = null;
			}
		}

		private void InitializeDialogSize()
		{
			WindowPlacement.Restore(this, AppServices.GetSettings().PublishProjectDialogLocationAndSize, false);
		}

		private void SaveDialogSize()
		{
			WindowPlacement.Save(this, AppServices.GetSettings().PublishProjectDialogLocationAndSize);
		}

		/// <summary>
		/// This is the static entry point: it attaches the project before showing the dialog
		/// modally, as GetProject requires.
		/// </summary>
		public static bool ShowPublishDialog(Project project)
		{
			var dlg = new PublishProjectDialog();
			dlg.SetProject(project);

			// ShowDialog returns a nullable bool; DialogResult is set to true after an upload, and
			// a dialog closed otherwise gives false.
			return dlg.ShowDialog().Value;
		}
	}
}
