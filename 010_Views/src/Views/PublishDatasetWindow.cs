/*
 * Exports a Dataset to a temporary local file and uploads it as a .hib file into a folder picked
 * in a server file browser. ShowPublishDialog supplies the dataset and a default name that is safe
 * for the file system. OnLoaded initializes the browser for .hib files, and the selection and name
 * handlers keep the target path shown in Progress in step with the text box. Publish confirms any
 * overwrite, runs the export, uploads it while reporting progress through OnFileProgress, and sets
 * DialogResult on success. The isPublishing flag and UpdateControls lock the browser and button
 * during a publish, and the shared cancellation source lets closing the window stop the work.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.Server.Sdk.Events;

namespace Views
{
  internal sealed partial class PublishDatasetWindow : BaseDialogWindow
  {
    private Dataset dataset;
    private string datasetName = string.Empty;
    private string tempFilePath = string.Empty;
    /// <summary>
    /// Exists only while a publish runs: OnClosing cancels it, and the finally block in Publish
    /// disposes and clears it.
    /// </summary>
    private CancellationTokenSource cancellation;
    /// <summary>
    /// While true, UpdateControls disables the publish button and the file browser.
    /// </summary>
    private bool isPublishing;

    public PublishDatasetWindow()
    {
      InitializeComponent();
      Loaded +=
        new RoutedEventHandler(OnLoaded);
      // Placement is restored here and saved in OnClosing under the same settings entry.
      RestorePlacement();
    }

    public Dataset GetDataset()
    {
      return dataset;
    }
    public void SetDataset(Dataset value)
    {
      dataset = value;
    }
    public string GetDatasetName()
    {
      return datasetName;
    }
    public void SetDatasetName(string value)
    {
      datasetName = value;
    }

    async void OnLoaded(Object sender, EventArgs e)
    {
      WpfUtil.RemoveWindowMinimizeButton(this);

      // UpdateControls runs only after the awaited initialization, so the button and field states
      // reflect the browser's session.
      await FileBrowser.InitializeAsync(".hib");

      UpdateControls();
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
      // Cancelling during a publish makes the export or upload throw OperationCanceledException,
      // which Publish catches before returning.
      cancellation?.Cancel();
      SavePlacement();
      if (!String.IsNullOrEmpty(tempFilePath))
      {
        FileSystemUtil.DeleteTempFileWithSeveralAttempts(
          tempFilePath, CancellationToken.None);
      }
      base.OnClosing(e);
    }
    void OnBrowserSessionChanged(Object sender, EventArgs e)
    {
      UpdateControls();
    }

    void OnBrowserSelectionChanged(Object sender, EventArgs e)
    {
      // The handler is detached while the text box is filled from the selection, so
      // OnNameTextChanged does not also recompute the path; it is reattached below.
      NameTextBox.TextChanged -= new TextChangedEventHandler(OnNameTextChanged);
      if (FileBrowser.GetSelectedFile() != null)
      {
        NameTextBox.Text = FileBrowser.GetSelectedFile().NameWithoutExtension;
        Progress.SetText(FileBrowser.GetSelectedFile().FullPath);
      }
      else if (FileBrowser.GetSelectedFolder() != null)
      {
        // Example: with dataset name "Sales", a root folder shows "Sales.hib", and a folder whose
        // FullPath is "Data" shows "Data\Sales.hib".
        if (FileBrowser.GetSelectedFolder().IsRoot)
        {
          Progress.SetText(GetDatasetName() + ".hib");
        }
        else
        {
          Progress.SetText(
            FileBrowser.GetSelectedFolder().FullPath + "\\" + GetDatasetName() + ".hib");
        }
        NameTextBox.Text = GetDatasetName();
      }
      else
      {
        Progress.SetText(String.Empty);
      }
      NameTextBox.TextChanged += new TextChangedEventHandler(OnNameTextChanged);
      UpdateControls();
    }
    void OnNameTextChanged(Object sender, TextChangedEventArgs e)
    {
      String
        fileName = String.IsNullOrWhiteSpace(NameTextBox.Text) ? GetDatasetName() : NameTextBox.Text.Trim();
      if (FileBrowser.GetSelectedFile() != null)
      {
        String path = FileBrowser.GetSelectedFile().Path;
        // The separator is added only when the selected file's Path is non-empty, so a file at the
        // root previews as just "name.hib".
        if (!String.IsNullOrEmpty(path))
        {
          path += "\\";
        }
        Progress.SetText(path + fileName + ".hib");
      }
      else if (FileBrowser.GetSelectedFolder() != null)
      {
        if (FileBrowser.GetSelectedFolder().IsRoot)
        {
          Progress.SetText(fileName + ".hib");
        }
        else
        {
          Progress.SetText(
            FileBrowser.GetSelectedFolder().FullPath + "\\" + fileName + ".hib");
        }
      }
      else
      {
        Progress.SetText(String.Empty);
      }
    }
    void OnPublishButtonClick(Object sender, RoutedEventArgs e)
    {
      Publish();
    }
    void OnFileProgress(Object sender, FileEventArgs e)
    {
      // Progress events are marshalled to the dispatcher before the progress bar is touched.
      Application.Current.Dispatcher.Invoke(
        () =>
        Progress.Value = e.Percent
      );
    }

    void UpdateControls()
    {
      if (IsInitialized)
      {
        // The name, hint, status and progress controls are visible only while the browser session
        // is valid.
        WpfUtil.SetVisibility(FileBrowser.IsSessionValid(),
          NameLabel, NameTextBox, FileNameHintLabel, StatusLabel, Progress
        );
        PublishButton.IsEnabled =
          FileBrowser.IsSessionValid() && FileBrowser.GetSelectedItem() != null && !isPublishing;
        FileBrowser.IsEnabled = !isPublishing;
      }
    }

    async void Publish()
    {
      if (!FileBrowser.IsSessionValid() || FileBrowser.GetSelectedItem() == null)
        return;

      // This checks the raw text, before it is trimmed or replaced by the blank-name fallback.
      if (NameTextBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
      {
        MessageService.ShowError(">>> The dataset name contains invalid characters.", this);
        return;
      }

      String
        logMessage = ">>> Exporting the dataset to " + GetDatasetName() + " on " +
          FileBrowser.GetServerConnector().ServerUrl;

      try
      {
        // Example: the text "  Q3 " gives "Q3.hib", and blank text with dataset name "Sales" gives
        // "Sales.hib".
        String
          fileName = (String.IsNullOrWhiteSpace(NameTextBox.Text) ? GetDatasetName() : NameTextBox.Text.Trim()) + ".hib";
        // With a file selected, the upload goes to that file's folder; otherwise it goes to the
        // selected folder itself.
        String
          folder = FileBrowser.GetSelectedFile() != null ?
            FileBrowser.GetSelectedFile().Path : FileBrowser.GetSelectedFolder().FullPath;
        String
          fullPath = FileBrowserItem.CombinePath(folder, fileName, FileBrowser.GetPathSeparator());
        // A case-insensitive name match means the upload overwrites the selected file, so that
        // case is confirmed without asking the server whether the file exists.
        bool
          replacesSelectedFile = FileBrowser.GetSelectedFile() != null &&
            StringUtil.AreStringsEqualCaseInsensitive(
              FileBrowser.GetSelectedFile().Name, fileName);
        // Set before the confirmations; every later return still passes through the finally block,
        // which clears the flag.
        isPublishing = true;
        UpdateControls();
        if (replacesSelectedFile)
        {
          if (!MessageService.Confirm("The file already exists.\r\nDo you want to replace it?", this))
            return;
        }
        else
        {
          if (await FileBrowser.GetApiClient().FileExistsAsync(FileBrowser.GetApiSession(), folder, fileName, CancellationToken.None))
          {
            if (!MessageService.Confirm("The file already exists.\r\nDo you want to replace it?", this))
              return;
          }
        }

        Mouse.OverrideCursor = Cursors.Wait;
        ActivityLog.LogInfo(logMessage);

        FileBrowser.GetApiClient().FileProgress += OnFileProgress;

        cancellation = new CancellationTokenSource();
        // A fresh GUID name keeps each export apart from other temporary files; the previous one is
        // deleted here, and OnClosing deletes the last one when the dialog closes.
        if (!String.IsNullOrEmpty(tempFilePath))
        {
          FileSystemUtil.DeleteTempFileWithSeveralAttempts(
            tempFilePath, CancellationToken.None);
        }
        // The exported data goes to a local file first and is then streamed from disk for the
        // upload.
        tempFilePath = Path.Combine(AppServices.GetTempFolder(), Guid.NewGuid().ToString());
        try
        {
          DatasetExportDriver.RunQuickExport(
            tempFilePath, GetDataset(), cancellation.Token);
        }
        catch (OperationCanceledException)
        {
          return;
        }

        using (FileStream fs = File.OpenRead(tempFilePath))
        {
          try
          {
            await FileBrowser.GetApiClient().UploadFileAsync(FileBrowser.GetApiSession(), fs, fileName, fs.Length, folder, cancellation.Token, true);
          }
          catch (OperationCanceledException)
          {
            Mouse.OverrideCursor = null;
            return;
          }
        }

        Progress.Value = 100;
        WpfUtil.Refresh(Progress);

        // The browser is refreshed and the new path selected only when a new file was created;
        // this step is skipped when the selected file was replaced.
        if (FileBrowser.GetSelectedItem() != null && !replacesSelectedFile)
        {
          await FileBrowser.FlushBrowserAsync();
          FileBrowser.SelectPath(fullPath);
        }

        Mouse.OverrideCursor = null;
        MessageService.ShowInfo(">>> The dataset has been successfully exported.", this);
        // Setting the dialog result closes the window and runs OnClosing, which removes the
        // temporary file after a successful upload.
        DialogResult = true;
      }
      catch (Exception ex)
      {
        // A failure in the existence check, export or upload is logged with the same message and
        // shown to the user, and the dialog stays open.
        Mouse.OverrideCursor = null;
        ActivityLog.LogError(ex, logMessage);
        MessageService.ShowError(">>> Dataset export failed.\r\n" + ex.Message, this);
      }
      finally
      {
        // Runs on success, failure, cancellation and every early return, restoring the controls,
        // the progress bar and the cursor, and unhooking the progress handler.
        isPublishing = false;
        FileBrowser.GetApiClient().FileProgress -= OnFileProgress;
        cancellation?.Dispose();
        cancellation = null;
        UpdateControls();
        Progress.Value = 0;
        Mouse.OverrideCursor = null;
      }
    }
    void RestorePlacement()
    {
      WindowPlacement.Restore(
        this, AppServices.GetSettings().PublishDatasetDialogLocationAndSize, false
      );
    }
    void SavePlacement()
    {
      WindowPlacement.Save(
        this, AppServices.GetSettings().PublishDatasetDialogLocationAndSize
      );
    }
    public static bool ShowPublishDialog(Dataset dataset, String name)
    {
      PublishDatasetWindow window =
        new PublishDatasetWindow();
      window.SetDataset(dataset);
      // The name is sanitized for the file system with ".hib" and becomes the default file name.
      window.SetDatasetName(ContractsUtil.SanitizeNameForFileSystem(name, ".hib"));
      // The result is true only when a successful Publish has set DialogResult.
      return window.ShowDialog().Value;
    }
  }
}
