/*
 * Lets the user choose a server location in FileSelector, edit the upload name in NameBox and
 * upload the loaded project there. LoadProject must run first, because the handlers and
 * UploadAsync all read the project through GetProject. Connection and selection changes rewrite
 * NameBox and PathProgress, toggle control visibility and raise ContentChanged so the host can
 * re-query CanUpload. UploadAsync checks the input, asks about overwriting, saves the project into
 * a memory stream, uploads it, replaces the project's file origin and validates the tasks on the
 * server. The isUploading and cancellation fields tie UploadAsync to CanUpload, UpdateControls and
 * ReleaseResources.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
  /// <summary>
  /// Lets the user upload the current project to a folder of a server space.
  /// </summary>
  internal sealed partial class UploadPanel : UserControl
  {
    /// <summary>
    /// Null until LoadProject runs; handlers that dereference GetProject() before then throw a
    /// NullReferenceException.
    /// </summary>
    private Project project;
    /// <summary>
    /// Exists only while UploadAsync is transferring; it is created just before the transfer and
    /// set back to null in the finally block.
    /// </summary>
    private CancellationTokenSource cancellation;
    /// <summary>
    /// True only during the transfer phase of UploadAsync; it disables FileSelector through
    /// UpdateControls and makes CanUpload return false.
    /// </summary>
    private bool isUploading;

    /// <summary>
    /// Raised when the connection or the selected target changes.
    /// </summary>
    public event EventHandler ContentChanged;

    /// <summary>
    /// Constructor.
    /// </summary>
    public UploadPanel()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Returns the project to upload.
    /// </summary>
    public Project GetProject()
    {
      return project;
    }

    private void SetProject(Project value)
    {
      project = value;
    }

    /// <summary>
    /// Sets the project to upload and prepares the file selector for it.
    /// </summary>
    /// <param name="value">The project.</param>
    public void LoadProject(Project value)
    {
      SetProject(value);
      string projectPath = string.Empty;
      // Only a linked origin with a non-empty path seeds the selector; any other origin starts it
      // at an empty path.
      if (GetProject().FileOrigin is FileOrigin.Linked linked && !string.IsNullOrEmpty(linked.ProjectPath))
      {
        projectPath = linked.ProjectPath;
      }
      FileSelector.Initialize(ResourceStrings.hzz(-1197669745), projectPath);
    }

    /// <summary>
    /// Cancels a running upload and unloads the file selector.
    /// </summary>
    public void ReleaseResources()
    {
      // When no upload is running the field is null and nothing is cancelled.
      cancellation?.Cancel();
      FileSelector.Unload();
    }

    private void OnConnectionChanged(object sender, EventArgs e)
    {
      UpdateControls();
      OnContentChanged(EventArgs.Empty);
    }

    private void OnSelectionChanged(object sender, EventArgs e)
    {
      // Detached so that setting NameBox.Text below does not run OnNameTextChanged, which would
      // overwrite the PathProgress text computed here; it is reattached once the text is set.
      NameBox.TextChanged -= OnNameTextChanged;
      if (FileSelector.SelectedFile != null)
      {
        NameBox.Text = FileSelector.SelectedFile.NameWithoutExtension;
        PathProgress.Text = FileSelector.SelectedFile.FullPath;
      }
      else if (FileSelector.SelectedFolder != null)
      {
        // A root folder has no path prefix, so the shown path is just the project file name.
        if (FileSelector.SelectedFolder.IsRoot)
        {
          PathProgress.Text = GetProject().FileNameWithExtension;
        }
        else
        {
          PathProgress.Text = FileSelector.SelectedFolder.FullPath + ResourceStrings.hzz(-1197614065) + GetProject().FileNameWithExtension;
        }
        NameBox.Text = GetProject().FileName;
      }
      else
      {
        PathProgress.Text = string.Empty;
      }
      NameBox.TextChanged += OnNameTextChanged;
      UpdateControls();
      OnContentChanged(EventArgs.Empty);
    }

    private void OnNameTextChanged(object sender, TextChangedEventArgs e)
    {
      // A blank or whitespace-only name falls back to the project file name, the same rule
      // GetUploadFileName applies.
      string name = string.IsNullOrWhiteSpace(NameBox.Text) ? GetProject().FileName : NameBox.Text.Trim();
      if (FileSelector.SelectedFile != null)
      {
        string path = FileSelector.SelectedFile.Path;
        // The separator is added only for a non-empty parent path, so a file at the root shows no
        // leading separator.
        if (!string.IsNullOrEmpty(path))
        {
          path += ResourceStrings.hzz(-1197614065);
        }
        PathProgress.Text = path + name + ResourceStrings.hzz(-1197669745);
        return;
      }
      if (FileSelector.SelectedFolder != null)
      {
        if (FileSelector.SelectedFolder.IsRoot)
        {
          PathProgress.Text = name + ResourceStrings.hzz(-1197669745);
          return;
        }
        PathProgress.Text = FileSelector.SelectedFolder.FullPath + ResourceStrings.hzz(-1197614065) + name + ResourceStrings.hzz(-1197669745);
        return;
      }
      PathProgress.Text = string.Empty;
    }

    private void OnTransferProgress(object sender, FileTransferProgressEventArgs e)
    {
      // Progress events can arrive off the UI thread, so the update is marshalled to the
      // dispatcher; Invoke waits until it has run.
      Application.Current.Dispatcher.Invoke(new Action(() =>
      {
        PathProgress.Value = e.Percent;
      }));
    }

    private void UpdateControls()
    {
      // Skips all changes until the control has finished initializing.
      if (IsInitialized)
      {
        // The name and path fields are hidden whenever the selector has no connection.
        WpfUtil.SetVisibility(FileSelector.IsConnected, new UIElement[] { TitleLabel, NameBox, ExtensionLabel, PathLabel, PathProgress });
        FileSelector.IsEnabled = !isUploading;
      }
    }

    /// <summary>
    /// Returns a value indicating whether an upload can be started.
    /// </summary>
    public bool CanUpload()
    {
      // SelectedItem covers either a selected file or a selected folder.
      return FileSelector.IsConnected && FileSelector.SelectedItem != null && !isUploading;
    }

    /// <summary>
    /// Returns the file name under which the project is uploaded.
    /// </summary>
    public string GetUploadFileName()
    {
      if (!string.IsNullOrWhiteSpace(NameBox.Text))
      {
        return NameBox.Text.Trim() + ResourceStrings.hzz(-1197669745);
      }
      return GetProject().FileNameWithExtension;
    }

    /// <summary>
    /// Returns the server folder the project is uploaded into.
    /// </summary>
    public string GetTargetFolder()
    {
      // Assumes something is selected: with no file and no folder this throws, so callers check
      // SelectedItem first, as UploadAsync does.
      if (FileSelector.SelectedFile == null)
      {
        return FileSelector.SelectedFolder.FullPath;
      }
      return FileSelector.SelectedFile.Path;
    }

    /// <summary>
    /// Returns the full server path of the uploaded project.
    /// </summary>
    public string GetUploadPath()
    {
      return FileBrowserItem.CombinePath(GetTargetFolder(), GetUploadFileName(), FileSelector.PathSeparator, false);
    }

    /// <summary>
    /// Uploads the project to the selected server location and validates its tasks.
    /// </summary>
    /// <returns><c>true</c> if the project was uploaded, <c>false</c> otherwise.</returns>
    public async Task<bool> UploadAsync()
    {
      if (!FileSelector.IsConnected)
      {
        return false;
      }
      if (FileSelector.SelectedItem == null)
      {
        return false;
      }
      // Checks the untrimmed text; an empty name passes and later falls back to the project file
      // name.
      if (NameBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        MessageDisplay.jdc(ResourceStrings.hzz(-1197719544), this);
        return false;
      }

      string logMessage = ResourceStrings.hzz(-1197655206) + GetProject().FilePath;
      IServerConnection connection = null;
      try
      {
        try
        {
          connection = await FileSelector.GetConnectionAsync();
          // Uploading under the selected file's own name, compared case-insensitively, gets a
          // dedicated confirmation; any other name is checked on the server instead.
          bool overwritesSelectedFile = FileSelector.SelectedFile != null &&
                                        StringUtil.AreStringsEqualCaseInsensitive(FileSelector.SelectedFile.Name, GetUploadFileName());
          if (overwritesSelectedFile)
          {
            if (!MessageDisplay.jdd(ResourceStrings.hzz(-1197507544), this))
            {
              return false;
            }
          }
          else if (await connection.ApiClient.SpaceFileExistsAsync(connection.ApiSession, connection.SpaceName, GetUploadPath(), CancellationToken.None) &&
                   !MessageDisplay.jdd(ResourceStrings.hzz(-1197655239), this))
          {
            return false;
          }

          // The wait cursor is reset on every exit path, at the latest in the finally block.
          Mouse.OverrideCursor = Cursors.Wait;
          Loggers.Ui.Debug(logMessage);
          // Both progress events feed the same bar; they are unsubscribed in finally, but only if
          // a connection was obtained.
          connection.ApiClient.OnDataDownloadProgress += OnTransferProgress;
          connection.ApiClient.OnDataUploadProgress += OnTransferProgress;
          cancellation = new CancellationTokenSource();
          isUploading = true;
          UpdateControls();
          bool uploaded = false;

          try
          {
            StreamUploader uploader = new StreamUploader();
            UploadResult result = await uploader.pye(connection.ApiClient, connection.ApiSession, connection.SpaceName, GetProject().FileOrigin,
                                                     FileSelector.ctlConnection.acwl(), GetUploadPath(), cancellation.Token);
            bool proceed;
            // A failed result goes straight on to the upload, a successful one asks the user
            // first, and any other subtype throws, which the outer catch reports.
            if (result is UploadResult.UploadFailed)
            {
              proceed = true;
            }
            else if (result is UploadResult.UploadSucceeded succeeded)
            {
              string question = ResourceStrings.hzz(-1197655071);
              if (OptionExt.IsSome(succeeded.iap()))
              {
                UploadResult.RemoteFileInfo info = succeeded.iap().Value;
                // The remote timestamp is converted to local time and formatted with the invariant
                // full date-time pattern.
                string modified = info.ias().ToLocalTime()
                                      .ToString(CultureInfo.InvariantCulture.DateTimeFormat.FullDateTimePattern, CultureInfo.InvariantCulture);
                question = ResourceStrings.hzz(-1197655430) + info.Name + ResourceStrings.hzz(-1197655528) + modified + ResourceStrings.hzz(-1197507342);
              }
              proceed = MessageDisplay.jdd(question, this);
            }
            else
            {
              throw new NotSupportedException();
            }

            if (proceed)
            {
              using (MemoryStream stream = new MemoryStream())
              {
                // The stream is rewound after saving so the request reads it from the start;
                // FileSize takes the full stream length.
                GetProject().SaveStream(stream, false);
                stream.Seek(0L, SeekOrigin.Begin);
                SpaceUploadDataStreamRequest request = new SpaceUploadDataStreamRequest
                {
                  DataStream = stream,
                  FileName = GetUploadFileName(),
                  FileSize = stream.Length,
                  OverwriteExistingFile = true,
                  ServerFolder = GetTargetFolder()
                };
                await connection.ApiClient.SpaceUploadDataStreamAsync(connection.ApiSession, connection.SpaceName, request, cancellation.Token);
              }
              // Set before the origin is fetched; if that fetch throws, the outer catch reports it
              // and the method returns false.
              uploaded = true;
              FileOrigin origin = await uploader.pyh(connection.ApiClient, connection.ApiSession, FileSelector.ctlConnection.acwl(),
                                                     GetUploadPath(), cancellation.Token);
              // The project now points at the uploaded copy and is marked as changed.
              GetProject().FileOrigin = origin;
              GetProject().IsChanged = true;
            }
          }
          catch (OperationCanceledException)
          {
            // A cancelled transfer returns false; the finally block still resets the upload state.
            Mouse.OverrideCursor = null;
            return false;
          }

          if (!uploaded)
          {
            return false;
          }

          PathProgress.Value = 100d;
          WpfUtil.Refresh(PathProgress);
          // When the selected file was overwritten, the selection already points at it, so no
          // refresh or reselection is needed.
          if (FileSelector.SelectedItem != null && !overwritesSelectedFile)
          {
            await FileSelector.RefreshSelectedItem();
            FileSelector.SelectPath(GetUploadPath());
          }

          ValidateTasksResult validation;
          try
          {
            // Uses the same token; a cancellation here returns false even though the project has
            // already been uploaded.
            validation = await connection.ApiClient.ValidateTasksAsync(connection.ApiSession, connection.SpaceName, GetUploadPath(), cancellation.Token);
          }
          catch (OperationCanceledException)
          {
            return false;
          }

          Mouse.OverrideCursor = null;
          // A null or empty list of failed tasks counts as success.
          if (CollectionUtil.IsListNullOrEmpty(validation.FailedTasks))
          {
            MessageDisplay.jdb(ResourceStrings.hzz(-1197655405), this);
          }
          else
          {
            Loggers.Ui.Error(ResourceStrings.hzz(-1197655357), validation.Message, logMessage);
            MessageDisplay.jdc(validation.Message, this);
          }
          return uploaded;
        }
        catch (Exception ex)
        {
          // Any other failure is logged and shown, then the method falls through to return false.
          Mouse.OverrideCursor = null;
          Loggers.App.Error(ex, logMessage);
          ErrorDialog.ynz(ex, ResourceStrings.hzz(-1197507382), Window.GetWindow(this));
        }
      }
      finally
      {
        // Runs for every return inside the try, including refusals before the upload started,
        // where resetting the state changes nothing.
        isUploading = false;
        cancellation = null;
        UpdateControls();
        PathProgress.Value = 0d;
        Mouse.OverrideCursor = null;
        if (connection != null)
        {
          connection.ApiClient.OnDataDownloadProgress -= OnTransferProgress;
          connection.ApiClient.OnDataUploadProgress -= OnTransferProgress;
        }
      }
      return false;
    }

    /// <summary>
    /// Raises <see cref="ContentChanged"/>.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected void OnContentChanged(EventArgs e)
    {
      // Does nothing when there are no subscribers.
      ContentChanged?.Invoke(this, e);
    }
  }
}
