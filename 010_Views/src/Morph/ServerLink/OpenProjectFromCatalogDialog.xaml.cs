using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using App.Icons;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.DataDrivers.MorphServer;

namespace Morph.ServerLink;

/// <summary>
///   Dialog for opening a project from the catalog.
/// </summary>
internal partial class OpenProjectFromCatalogDialog
{
  #region Fields

  private CancellationTokenSource? _cts;
  private CancellationTokenSource? _ctsFileBrowser;
  private bool _isInProgress;
  private string _tempFilePath = string.Empty;

  #endregion



  #region Properties

  /// <summary>
  ///   Gets or sets path of file on local file system. Valid after the dialog has been closed with a positive result.
  /// </summary>
  public string ProjectFilePath
  {
    get;
    set;
  } = string.Empty;


  /// <summary>
  ///   Gets or sets path of file on Morph Server file system. Valid after the dialog has been closed with a positive result.
  /// </summary>
  public string ServerFilePath
  {
    get;
    set;
  } = string.Empty;

  #endregion



  #region Constructors and destructors

  /// <summary>
  ///   Initializes a new instance of the <see cref="OpenProjectFromCatalogDialog" /> class.
  /// </summary>
  public OpenProjectFromCatalogDialog()
  {
    InitializeComponent();
    Loaded += window_Loaded;
    // This runs after InitializeComponent because it writes to ctlWorkingDirectory.
    ReadSettings();
  }

  #endregion



  #region Event handling

  private void window_Loaded(object sender, RoutedEventArgs e)
  {
    WpfUtil.RemoveWindowMinimizeButton(this);

    ctlFileBrowser.ChooseColumns("Name, StatusText, IsConnected, _Nm, _It");      // Defines the list of columns for the Catalog.
    ctlFileBrowser.Sort("_Nm, _It");                                              // Defines the sorting for the Catalog.

    StartBrowsing();
  
    SetAvailabilityOfControls();
  }


  /// <summary>
  ///   Handles the Closing event of the window. 
  /// </summary>
  protected override void OnClosing(CancelEventArgs e)
  {
    // Cancels a download still in progress. When idle, _cts is null and nothing happens.
    _cts?.Cancel();
    _ctsFileBrowser?.Cancel();
    SaveSettings();
    DeleteTempFile();
    base.OnClosing(e);
  }


  /// <summary>
  ///   Handles the Initialized event of the window.
  /// </summary>
  protected override void OnInitialized(EventArgs e)
  {
    base.OnInitialized(e);
    ResizeMode  = ResizeMode.CanResizeWithGrip;
    SizeToContent = SizeToContent.Manual;
  }




  private async void StartBrowsing()
  {
    _ctsFileBrowser = new CancellationTokenSource();

    FileBrowser = new FileBrowserOptions(true, this);                             // serverMode
    FileBrowser.ShowFiles(true);

    ctlFileBrowser.Focus();
    ctlFileBrowser.StartBrowsing(_ctsFileBrowser.Token);
    await ctlFileBrowser.DisplayContentsOf(FileBrowser);
  }

  public FileBrowserOptions FileBrowser { get; private set; }


  private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
  {
    if (ctlFileBrowser.SelectedCatalogItem() is not null &&                         // File or folder has been selected.
        ctlFileBrowser.SelectedCatalogItem()!.Tag is CatalogItem catalogItem &&     // It is a catalog file or folder
        catalogItem.Result is ComputedResultBase computedResult)                    // It is a project file.
    {
      // Prefills the local file name from the project's server path, for example "a/b/Plan.xml"
      // gives "Plan.xml".
      txtFileName.Text = Path.GetFileName(computedResult.ProjectPath);
    }
    else
      txtFileName.Text = string.Empty;

    SetAvailabilityOfControls();
  }


  private void ctlFileBrowser_OperationException(object              sender, 
                                                 FileOperationExceptionArgs e)
  {
    ErrorLogger.Error(e.Exception!, e.Operation ?? string.Empty);
    ErrorReporter.ErrorMessageOnParent($"An exception occured when trying to {e.Operation!.ToLower()}:{Environment.NewLine}{Environment.NewLine}{e.Exception!.Message}", this);
  }



  private async void ctlFileBrowser_ItemDoubleClick(object               sender, 
                                                    ObjectEventArgs e)
  {                
    await OpenProject();
  }


  private async void btnOpen_Click(object              sender,
                                  RoutedEventArgs e)
  {
    await OpenProject();
  }


  private void ctlWorkingDirectory_FolderPathChanged(object sender, EventArgs e)
  {
    SetAvailabilityOfControls();
  }


  private void txtFileName_TextChanged(object              sender, 
                                       TextChangedEventArgs e)
  {
    SetAvailabilityOfControls();
  }


  private void apiClient_FileProgress(object? sender, FileTransferProgressEventArgs e)
  {
    // Download progress is handled by marshalling to the UI dispatcher before touching the
    // progress bar.
    Application.Current.Dispatcher.Invoke(() => pbProgress.Value = e.Percent);
  }

  #endregion



  #region Implementation

  private async Task OpenProject()
  {
    if (ctlFileBrowser.SelectedFolder() is null)                                    // No file browser item has been selected ...
      return;                                                                       // ... so we can exit.

    if (ctlWorkingDirectory.IsFolderNameValid(mandatoryOrAcceptedDefaultValue: true, null) == false) // destination folder is invalid ...
      return;                                                                       // ... so we can exit.

    if (txtFileName.IsStringValid("Enter a valid file name.", false, null) == false)
      return;

    var projectFilePath = Path.Combine(ctlWorkingDirectory.FolderPath!, txtFileName.Text!);
    if (File.Exists(projectFilePath) && ErrorReporter.YesNoMessageBoxOnParent($"File {projectFilePath} already exists.{Environment.NewLine}Do you want to overwrite it?", this) == false)
      return;

    var catalogItem = ctlFileBrowser.SelectedCatalogItem()?.Tag as CatalogItem;
    // Only computed results are projects. Selecting a folder or another item does nothing.
    if (catalogItem?.Result is not ComputedResultBase computedResult)
      return;
    var serverFilePath = computedResult.ProjectPath;
    var logMessage = $"Opening {((FileBrowserItem)ctlFileBrowser.SelectedFolder()!).FullPath} from Morph Server";

    IPooledSession? session = null;

    try
    {
      Mouse.OverrideCursor = Cursors.Wait;
      ErrorLogger.Info(logMessage);

      var dataConnector = ServerLinkManager.CreateDataConnector();      
      var cts = new CancellationTokenSource();
      session = await SessionPoolProvider.Pool.GetOrOpenSessionAsync(dataConnector, cts.Token);
      ((MorphServerApiClient)session.ApiClient).            // Enable progress bar in the dialog.
        OnDataDownloadProgress += apiClient_FileProgress;

      // This source lets closing the window cancel a running download through OnClosing.
      _cts = new CancellationTokenSource();
      _isInProgress = true;
      // The download is written to a GUID-named temp file first, so the chosen target is untouched
      // until the whole document has been fetched and saved.
      _tempFilePath = Path.Combine(Global.TempPath,                                 // Save under temporary filename first.
                                   Guid.NewGuid().ToString());
      SetAvailabilityOfControls();

      try
      {

        var fileOrigin             = await new FileOriginResolver().GetFileOriginAsync(session!.ApiClient, 
                                                                                        session.Session, 
                                                                                        dataConnector, 
                                                                                        serverFilePath, 
                                                                                        _cts.Token);

        XDocument xDocument;
        // The stream is disposed as soon as the document is loaded. PreserveWhitespace keeps the
        // server file's formatting in the local copy.
        using (var serverStreamingData = await ((MorphServerApiClient)session.ApiClient)
                                           .SpaceOpenStreamingDataAsync(   session.Session, 
                                                                           serverFilePath, 
                                                                           _cts.Token))
          xDocument                = XDocument.Load(serverStreamingData.Stream!,
                                                    LoadOptions.PreserveWhitespace)!;

        // The server origin is stored on the root element before the document is saved, so the
        // local copy carries where it came from.
        fileOrigin.Save(xDocument.Root!);

        using (var fileStream      = File.Open(_tempFilePath, FileMode.Create))
          xDocument.Save(fileStream);

        // The temp file replaces the target only now, so a failed or cancelled download never
        // leaves a partial project at the target path. The user has already agreed to overwrite
        // any existing file.
        FileSystemUtil.ReplaceTargetFileWithTempFile(projectFilePath, 
                                                     _tempFilePath, 
                                                     FileExistsOptionWithRename.Overwrite, 
                                                     _cts.Token);
        ServerFilePath = serverFilePath;
      }
      catch (OperationCanceledException)
      {
        Mouse.OverrideCursor = null;
        return;
      }

      // The bar is forced to 100 and redrawn so that completion is visible before the dialog
      // closes.
      pbProgress.Value = 100;
      WpfUtil.Refresh(pbProgress);

      ProjectFilePath = projectFilePath;
      _cts = null;
      ((MorphServerApiClient)session.ApiClient).OnDataDownloadProgress -= apiClient_FileProgress;

      // Remembered so that ReadSettings starts in this folder next time.
      Global.Configuration.WorkingDirectory = ctlWorkingDirectory.FolderPath;
      Mouse.OverrideCursor = null;
      // Setting DialogResult closes the window, so ProjectFilePath and ServerFilePath must be set
      // before this line.
      DialogResult = true;
    }
    catch (Exception exception)
    {
      _cts = null;
      _isInProgress = false;
      SetAvailabilityOfControls();
      Mouse.OverrideCursor = null;
      ErrorLogger.Error(exception!, logMessage);
      ErrorReporter.ErrorMessageOnParent($"An exception occured when trying to open the file:{Environment.NewLine}{exception.Message}", this);
    }
    finally
    {
      _isInProgress = false;
      _cts = null;

      if (session is not null)
        ((MorphServerApiClient)session.ApiClient).                                          // Finally, remove the event handler
          OnDataDownloadProgress -= apiClient_FileProgress;

      SetAvailabilityOfControls();
      // The bar is reset so the next attempt starts from zero.
      pbProgress.Value = 0;
      // This also runs after success, when the temp file has already been moved.
      DeleteTempFile();                                                             // Delete temp file if it still exists (exception may have occured while saving in temp file).
    }
  }


  /// <summary>
  ///   Sets the availability of controls depending on the current state.
  /// </summary>
  private void SetAvailabilityOfControls()
  {
    // Change handlers can fire while the window is still being built, before its controls are
    // ready. Nothing is updated until then.
    if (IsInitialized)
    {
      WpfUtil.SetVisibility(_isInProgress, tbOpening, pbProgress);
      // Open is enabled only with a selection, a non-blank folder, a non-blank file name, and no
      // download running.
      btnOpen.IsEnabled    = ctlFileBrowser.SelectedFolder() is not null && 
                             ctlWorkingDirectory.FolderPath        is not null && 
                             !string.IsNullOrWhiteSpace(ctlWorkingDirectory.FolderPath) && 
                             !string.IsNullOrWhiteSpace(txtFileName.Text) && 
                             !_isInProgress;
      // The browser is locked during a download so the selection cannot change under it.
      ctlFileBrowser.IsEnabled = !_isInProgress;
    }
  }


  private void DeleteTempFile()
  {
    // An empty path means no temp file is pending. Clearing it afterwards makes repeat calls, such
    // as the one from OnClosing, no-ops.
    if (!string.IsNullOrEmpty(_tempFilePath))
    {
      FileSystemUtil.DeleteTempFileWithSeveralAttempts(_tempFilePath, CancellationToken.None);
      _tempFilePath = string.Empty;
    }
  }


  /// <summary>
  ///   Reads the settings stored in Global.Configuration.
  /// </summary>
  private void ReadSettings()
  {
    // Working directory
    ctlWorkingDirectory.FolderPath = string.IsNullOrEmpty(Global.Configuration.WorkingDirectory)
                                      ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                      : Global.Configuration.WorkingDirectory;
  }


  private void SaveSettings()
  {
  }


  /// <summary>
  ///   Shows the modal dialog for opening a project from the Morph Server catalog.
  /// </summary>
  /// <param name="owner">The optional owner window for the dialog.</param>
  /// <returns>
  ///    Item1 of the return value is the path of the file to be opened locally.
  ///    Item2 is the Morph Server path of the project to be opened.
  /// </returns>
  public static Tuple<string, string> ShowOpenProjectFromCatalogDialog(Window? owner = null)
  {
    var wndDialog = new OpenProjectFromCatalogDialog { Owner = owner };
    // ShowDialog returns a nullable bool. Only true counts as success.
    if (wndDialog.ShowDialog() == true)
      return new Tuple<string, string>(wndDialog.ProjectFilePath, wndDialog.ServerFilePath);

    // Two empty strings mean the dialog was cancelled or closed.
    return new Tuple<string, string>(string.Empty, string.Empty);
  }
  #endregion 
}
