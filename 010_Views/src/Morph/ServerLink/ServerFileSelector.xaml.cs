using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.ExtendedMorphSdk;

namespace Morph.ServerLink {
  /// <summary>
  /// A control to select files and folders at the Morph server. Currently, it only displays files and folders, but does not allow 
  /// rename, deletion or uploading, etc.
  /// </summary>
  internal partial class ServerFileSelector {
    // Private variables & events
    #region Private variables & events

    private string[] _allowedExtensions;
    /// <summary>
    /// True while the search results list is shown in place of the file browser; the Clear button
    /// uses it to decide whether to switch back.
    /// </summary>
    private bool _areSearchResultsShown;
    private bool _allowSearch;
    private CancellationTokenSource _ctsFind;
    private bool _allowNewFolder;

    /// <summary>
    /// Used by the first successful browse after a connection change, then reset to empty so later
    /// reconnects start at the host root.
    /// </summary>
    private string _initialPath = string.Empty;

    /// <summary>Event raised when connection status changed</summary>
    public event EventHandler DataConnectorChanged;

    /// <summary>Event raised when selection changes</summary>
    public event EventHandler SelectionChanged;

    /// <summary>Event raised when an item gets double clicked</summary>        
    public event ObjectEventHandler ItemDoubleClick;

    #endregion


    // Constructors, loaders and initializers
    #region Constructors, loaders and initializers

    /// <summary>
    /// Constructor
    /// </summary>
    public ServerFileSelector() {
      InitializeComponent();
      
      // Runs before the first availability update so the search box has its hint even while
      // hidden.
      InitializeSearch();
      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Initialize connection
    /// </summary>
    /// <param name="allowedExtension"></param>
    /// <param name="initialPath"></param>
    public void Initialize(string allowedExtension, string initialPath = "") {
      this.Initialize(new[] { allowedExtension }, initialPath);
    }

    /// <summary>
    /// Initialize connection
    /// </summary>
    /// <param name="allowedExtensions"></param>
    /// <param name="initialPath"></param>
    public void Initialize(string[] allowedExtensions, string initialPath = "") {
      // Called before and after starting the connection so the panels are hidden or shown to match
      // the session state at each step.
      SetAvailabilityOfControls();
      _allowedExtensions = allowedExtensions;
      _initialPath = initialPath;
      // Not awaited; browsing starts later from the DataConnectorChanged handler once a connection
      // is established.
      ctlConnection.InitializeAsync();
      SetAvailabilityOfControls();
    }

    /// <summary>
    /// Cancel any running search and detach the connection
    /// </summary>
    public void Unload() {
      CancelSearch();
      ctlConnection.Detach();
    }
    #endregion


    // Data connection control event handlers, methods, properties
    #region Data connection control event handlers, methods, properties

    private async void ctlConnection_DataConnectorChanged(object sender, EventArgs e) {
      SetAvailabilityOfControls();
      // The initial path is cleared only when browsing succeeded, so a failed first attempt is
      // retried on the next connection change.
      if (await Browse(_initialPath)) {
        _initialPath = string.Empty;
      }
      // Raised after the browse finishes, so hosts see the browser already populated or in its
      // error state.
      OnDataConnectorChanged(e);
    }

    #endregion


    // File browser control event handlers, methods, properties
    #region File browser control event handlers, methods, properties

    private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e) {
      SetAvailabilityOfControls();
      OnSelectionChanged(EventArgs.Empty);
    }

    private void ctlFileBrowser_ItemDoubleClick(object sender, ObjectEventArgs e) {
      OnItemDoubleClick(e);
    }

    private async void btnNewFolder_Click(object sender, RoutedEventArgs e) {
      await CreateNewFolder();
    }

    #endregion


    // Search control event handlers, methods, models
    #region Search control event handlers, methods, models

    private void txtFind_TextChanged(object sender, TextChangedEventArgs e) {
      // Find and Clear stay disabled while the search text is empty.
      WpfUtil.EnableControls(!string.IsNullOrEmpty(this.SearchString), new UIElement[] { btnFind, btnClear });
    }

    private void txtFind_KeyDown(object sender, KeyEventArgs e) {
      if (e.Key == Key.Return) {
        FindFiles();
        // Marking the key handled stops Return from reaching the text box.
        e.Handled = true; // to prevent wrap
      }
    }

    private void btnFind_Click(object sender, RoutedEventArgs e) {
      FindFiles();
    }

    private void btnClear_Click(object sender, RoutedEventArgs e) {
      this.txtFind.Clear();
      if (_areSearchResultsShown) {
        HideSearchResults();
      }
    }

    private void InitializeSearch() {
      // The hint text comes from the string table by numeric id.
      txtFind.SetHint(StringTable.Get(977367624));
    }
    #endregion


    // Public properties
    #region Public properties

    /// <summary>
    /// Prompt for user's attention
    /// </summary>
    public string Prompt {
      get {
        return this.tbPrompt.Text;
      }
      set {
        this.tbPrompt.Text = value;
      }
    }

    /// <summary>
    /// Search string entered by user
    /// </summary>
    private string SearchString { get { return txtFind.Text; } set { txtFind.Text = value; } }

    /// <summary>
    /// Allow user to search for files and folders
    /// </summary>
    public bool AllowSearch {
      get { return _allowSearch; }
      set {
        _allowSearch = value;
        SetAvailabilityOfControls();
      }
    }

    /// <summary>
    /// Get the selected file or folder
    /// Returns null, if nothing is selected
    /// </summary>
    public FileBrowserItem SelectedItem {
      get {
        return this.ctlFileBrowser.GetSelectedItem();
      }
    }

    /// <summary>
    /// Get the selected file
    /// Returns null, if nothing or a folder is selected
    /// </summary>
    public File SelectedFile {
      get {
        return this.ctlFileBrowser.GetSelectedFile();
      }
    }

    /// <summary>
    /// Get the selected folder
    /// Returns null, if nothing or a file is selected
    /// </summary>
    public Folder SelectedFolder {
      get {
        return this.ctlFileBrowser.GetSelectedFolder();
      }
    }

    /// <summary>
    /// Get the file path separator
    /// </summary>
    public string PathSeparator {
      get {
        // Taken from the host of the current browse, so it depends on a browse having taken place.
        return ctlFileBrowser.GetControlHost().PathSeparator;
      }
    }

    /// <summary>
    /// Refresh the selected folder
    /// </summary>
    public async Task RefreshSelectedItem() {
      await ctlFileBrowser.RefreshAsync();
    }

    /// <summary>
    /// Select folder based on path
    /// </summary>
    /// <param name="path"></param>
    public void SelectPath(string path) {
      ctlFileBrowser.SelectPath(path);
    }

    /// <summary>
    /// Allow or disallow user to create new folders
    /// </summary>
    public bool AllowNewFolder {
      get {
        return _allowNewFolder;
      }
      set {
        _allowNewFolder = value;
        SetAvailabilityOfControls();
      }
    }

    /// <summary>
    /// Get the API client used in the present session
    /// </summary>
    public ExtendedMorphServerApiClient ApiClient {
      get {
        return ctlConnection.GetApiClient();
      }
    }

    /// <summary>
    /// Get the current API session
    /// </summary>
    public ApiSession Session {
      get {
        return ctlConnection.GetSession();
      }
    }

    /// <summary>
    /// Get the current data connector
    /// </summary>
    public MorphServerDataConnector DataConnector {
      get {
        return this.ctlConnection.DataConnector;
      }
    }

    /// <summary>
    /// Returns true if connected to Morph server
    /// </summary>
    public bool IsConnected {
      get {
        return ctlConnection.HasSession();
      }
    }

    /// <summary>
    /// Use special features of Server Link like working directories
    /// </summary>
    public bool UseServerLink {
      get {
        return ctlConnection.IsServerLinkSelected();
      }
    }
    #endregion


    // Private methods
    #region Private methods
    private void HideSearchResults() {
      WpfUtil.SetVisibility(false, new UIElement[] { ctlSearchResults });
      WpfUtil.SetVisibility(true, new UIElement[] { ctlFileBrowser });
      _areSearchResultsShown = false;
    }

    private void ctlSearchResults_GoToFolderRequest(object sender, StringEventArgs e) {
      this.BrowsePath(e.Value);
    }

    private void ctlSearchResults_GoToFileRequest(object sender, StringEventArgs e) {
      this.BrowsePath(e.Value);
    }

    /// <summary>
    /// Browse a path
    /// </summary>
    /// <param name="path">The proposed path or string to be replaced by the logical root path, removing folders if necessary</param>
    public async void BrowsePath(string path) {
      // Search results are hidden first so the browser is visible when the target path is
      // selected.
      HideSearchResults();

      // Replace all path separators with this folder separator
      path = path.Replace(@"\", ctlFileBrowser.GetControlHost().PathSeparator);

      await ctlFileBrowser.BrowsePathAsync(ctlFileBrowser.GetControlHost(), path);
    }

    /// <summary>
    /// Find files
    /// </summary>
    private async void FindFiles() {
      // Without a session there is no client to search with, so the request is dropped quietly.
      if (!ctlConnection.HasSession()) { return; }

      try {
        // A search already running is cancelled before a new token source replaces it, so only the
        // latest search can show results.
        CancelSearch();
        _areSearchResultsShown = true;
        WpfUtil.SetVisibility(true, new UIElement[] { ctlSearchResults });
        WpfUtil.SetVisibility(false, new UIElement[] { ctlFileBrowser });
        this.ctlSearchResults.ClearResults(string.Empty);

        // Set up request
        var spaceFilesQuickSearchRequest = new SpaceFilesQuickSearchRequest {
          LookupString = this.SearchString,
          FolderPath = ctlFileBrowser.GetSelectedFolder()?.FullPath ?? string.Empty,
          FileExtensions = _allowedExtensions
        };

        _ctsFind = new CancellationTokenSource();

        var response = await ApiClient.SpaceFilesQuickSearchAsync(Session, spaceFilesQuickSearchRequest, _ctsFind.Token);
        ctlSearchResults.ShowResults(spaceFilesQuickSearchRequest.FolderPath, response.Values);
      } catch (OperationCanceledException) {
        Mouse.OverrideCursor = null;
        return;
      } catch (Exception ex) {
        Mouse.OverrideCursor = null;
        MessageDisplay.ShowError("Count not perform search due to " + ex.Message, this);
      } finally {
        // Runs on success, cancellation and failure alike, so the results control always leaves
        // its searching state.
        ctlSearchResults.EndSearch();
      }
    }

    private void CancelSearch() {
      // Null until the first search and after each cancel; cancelling a finished search has no effect.
      _ctsFind?.Cancel();
      _ctsFind?.Dispose();
      _ctsFind = null;
      ctlSearchResults.EndSearchIfSearching();
    }

    /// <summary>
    /// Browse the server
    /// </summary>
    /// <param name="path">The proposed path or string to be replaced by the logical root path, removing folders if necessary</param>
    private async Task<bool> Browse(string path) {
      if (!ctlConnection.HasSession()) { return false; }

      try {
        Mouse.OverrideCursor = Cursors.Wait;

        // Set up host
        var fileBrowserHost = new BrowseContext(DataConnector, ApiClient, Session, true, _allowedExtensions);

        // Browse host
        if (string.IsNullOrEmpty(path)) {
          await ctlFileBrowser.BrowseHostAsync(fileBrowserHost);
        } else {
          await ctlFileBrowser.BrowsePathAsync(fileBrowserHost, path);
        }

        SetAvailabilityOfControls();
        return true;
      } catch (Exception ex) {
        Mouse.OverrideCursor = null;
        SetAvailabilityOfControls();
        MessageDisplay.ShowError("Error browsing path: " + ex.Message, this);
        return false;
      }
    }

    private async Task CreateNewFolder() {
      // A new folder needs both a session and a selected parent folder; the button is disabled
      // under the same conditions.
      if (!ctlConnection.HasSession() || ctlFileBrowser.GetSelectedFolder() == null) { return; }

      var folderName = string.Empty;

      // The user cancelling the dialog ends the operation before any server call.
      if (!InputDialog.ShowDialog(ref folderName, "New folder:", 100, true, false, null, null, Window.GetWindow(this))) { return; }

      try {
        Mouse.OverrideCursor = Cursors.Wait;

        var currentPath = ctlFileBrowser.GetSelectedFolder().FullPath;
        
        await ApiClient.SpaceCreateFolderAsync(Session, currentPath, folderName, true, CancellationToken.None);

        // The refresh makes the new folder appear in the browser.
        await ctlFileBrowser.RefreshAsync();
        SetAvailabilityOfControls();
      } catch (Exception ex) {
        Mouse.OverrideCursor = null;
        SetAvailabilityOfControls();
        MessageDisplay.ShowError("Error creating new folder: " + ex.Message, this);
      }
    }

    private void ctlFileBrowser_OperationException(object sender, OperationExceptionArgs e) {
      // Both logged with the server address and shown to the user; the activity text is
      // lower-cased to fit into the sentence.
      Loggers.Ui.Error(e.GetException(), e.GetActivity() + " error at server " + DataConnector.ServerUrl);
      MessageDisplay.ShowError("Could not " + e.GetActivity().ToLower() + " due to " + e.GetException().Message, this);
    }

    private void SetAvailabilityOfControls() {
      WpfUtil.SetVisibility(ctlConnection.HasSession(), new UIElement[] { ctlFileBrowser, tbPrompt });
      // Search is shown only when connected and allowed by the host.
      WpfUtil.SetVisibility(ctlConnection.HasSession() && AllowSearch, new UIElement[] { pnlSearch });
      // Visibility depends only on AllowNewFolder; being enabled also needs a session and a
      // selected folder.
      WpfUtil.SetVisibility(AllowNewFolder, new[] { btnNewFolder });
      WpfUtil.EnableControls(ctlConnection.HasSession() && ctlFileBrowser.GetSelectedFolder() != null && AllowNewFolder, new[] { btnNewFolder });
    }
    #endregion
  }
}
