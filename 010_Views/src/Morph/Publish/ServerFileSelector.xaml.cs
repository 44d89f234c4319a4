/*
 * Lets the user pick a file or folder in a server space: ctlConnection supplies the server
 * connection, ctlFileBrowser shows the space filtered by the allowed extensions, and a search
 * panel runs a server quick search whose hits replace the browser. Callers pass the extensions and
 * an optional start path to Initialize. When the connection control raises its connector-changed
 * event, the control browses to that path and then forwards the event. Selection, double-click and
 * connector changes are re-raised as this control's own events, and SetAvailabilityOfControls
 * recomputes visibility and enablement after each change. Unload cancels a running search and
 * detaches from the connection control's events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.DataDrivers;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Views;

namespace Morph.Publish
{
    internal partial class ServerFileSelector : UserControl
    {
        #region Fields

        /// <summary>
        /// Passed both to every ServerFileBrowser and to the quick search request; null until
        /// Initialize runs.
        /// </summary>
        private string[] _allowedExtensions;
        /// <summary>
        /// Set while the search results panel stands in place of the file browser; Clear hides the
        /// results only when this is set.
        /// </summary>
        private bool _areSearchResultsShown;
        /// <summary>
        /// Path used by the first browse after a connector change; reset to empty once that browse
        /// succeeds, so later connector changes attach the browser instead of selecting this path
        /// again.
        /// </summary>
        private string _initialPath = string.Empty;
        private bool _allowSearch;
        /// <summary>
        /// Token source of the latest quick search; each search creates a new one after cancelling
        /// the previous one.
        /// </summary>
        private CancellationTokenSource _ctsFind;
        private bool _allowNewFolder;

        #endregion

        #region Ctor

        public ServerFileSelector()
        {
            InitializeComponent();
            InitializeSearch();
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Wraps the single extension in a one-element array; an empty initial path makes Browse
        /// attach the browser instead of selecting a path.
        /// </summary>
        public void Initialize(string allowedExtension, string initialPath = "")
        {
            Initialize(new[] { allowedExtension }, initialPath);
        }

        /// <summary>
        /// InitializeAsync is not awaited, so browsing happens later in
        /// ctlConnection_DataConnectorChanged, which reads the extensions and path stored here.
        /// </summary>
        public void Initialize(string[] allowedExtensions, string initialPath = "")
        {
            SetAvailabilityOfControls();

            _allowedExtensions = allowedExtensions;
            _initialPath = initialPath;

            ctlConnection.InitializeAsync();
            SetAvailabilityOfControls();
        }

        public void Unload()
        {
            CancelSearch();
            ctlConnection.DetachFromEvents();
        }

        #endregion

        #region Events

        public event EventHandler DataConnectorChanged;

        public event EventHandler SelectionChanged;

        public event ObjectEventHandler ItemDoubleClick;

        /// <summary>
        /// Browse returns false when there is no connection or when browsing throws, and the
        /// initial path is then kept for the next connector change. Subscribers are notified only
        /// after browsing has finished.
        /// </summary>
        private async void ctlConnection_DataConnectorChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();

            // Perform initial browsing
            if (await Browse(_initialPath))
                _initialPath = string.Empty;

            OnDataConnectorChanged(e);
        }

        protected virtual void OnDataConnectorChanged(EventArgs e)
        {
            DataConnectorChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A new selection can change whether New folder is enabled, so availability is recomputed
        /// before subscribers hear of it.
        /// </summary>
        private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
            OnSelectionChanged(EventArgs.Empty);
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        private void ctlFileBrowser_ItemDoubleClick(object sender, ObjectEventArgs e)
        {
            OnItemDoubleClick(e);
        }

        private async void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            await CreateNewFolder();
        }

        protected virtual void OnItemDoubleClick(ObjectEventArgs e)
        {
            ItemDoubleClick?.Invoke(this, e);
        }

        public void FocusFileBrowser()
        {
            ctlFileBrowser.Focus();
        }

        #endregion

        #region Properties

        public bool IsConnectionControlVisible
        {
            get { return ctlConnection.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, ctlConnection); }
        }

        #endregion

        #region Internal Methods

        private void txtFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Find and Clear are enabled only while the search box holds text.
            WpfUtil.EnableControls(!string.IsNullOrEmpty(SearchString), btnFind, btnClear);
        }

        private void txtFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FindFiles();
                // Marks Enter as handled so it does not go on to other handlers after starting the
                // search.
                e.Handled = true;
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            FindFiles();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text fires TextChanged, which disables Find and Clear again.
            txtFind.Clear();

            if (_areSearchResultsShown)
            {
                HideSearchResults();
            }
        }

        private void InitializeSearch()
        {
            txtFind.SetPlaceholder("Search . . .");
        }

        private string SearchString
        {
            get => txtFind.Text;
            set => txtFind.Text = value;
        }

        public bool AllowSearch
        {
            get => _allowSearch;
            // The search panel appears only when both this flag and the connection check hold, so
            // the setter recomputes availability.
            set
            {
                _allowSearch = value;
                SetAvailabilityOfControls();
            }
        }

        #endregion

        #region Private Methods

        private void HideSearchResults()
        {
            WpfUtil.SetVisibility(false, ctlSearchResults);
            WpfUtil.SetVisibility(true, ctlFileBrowser);
            _areSearchResultsShown = false;
        }

        private void ctlSearchResults_GoToFolderRequest(object sender, StringEventArgs e)
        {
            BrowsePath(e.Value);
        }

        private void ctlSearchResults_GoToFileRequest(object sender, StringEventArgs e)
        {
            BrowsePath(e.Value);
        }

        /// <summary>
        /// Search hits use the server's default separator, so the path is rewritten to the attached
        /// browser's separator before selection. This relies on a browser already attached by a
        /// successful Browse.
        /// </summary>
        public async void BrowsePath(string path)
        {
            HideSearchResults();

            path = path.Replace(ServerData.DefaultPathSeparator, ctlFileBrowser.GetBrowser().PathSeparator);
            await ctlFileBrowser.SelectPathAsync(ctlFileBrowser.GetBrowser(), path, false);
        }

        /// <summary>
        /// Runs only with a connection. It swaps the browser for the results panel, sends a quick
        /// search limited to the selected folder and the allowed extensions, and fills the panel
        /// with the hits.
        /// </summary>
        private async void FindFiles()
        {
            if (!ctlConnection.IsConnecting())
                return;

            try
            {
                // Cancels the earlier search so its late response cannot replace this one's
                // results.
                CancelSearch();

                _areSearchResultsShown = true;
                WpfUtil.SetVisibility(true, ctlSearchResults);
                WpfUtil.SetVisibility(false, ctlFileBrowser);
                ctlSearchResults.ShowLoadingMessage(string.Empty);

                SpaceFilesQuickSearchRequest request = new SpaceFilesQuickSearchRequest
                {
                    LookupString = SearchString,
                    FolderPath = ctlFileBrowser.GetSelectedFolder()?.FullPath ?? string.Empty,
                    FileExtensions = _allowedExtensions
                };

                _ctsFind = new CancellationTokenSource();

                IServerConnection connection = await ctlConnection.GetServerConnectionAsync();

                SpaceFilesQuickSearchResponse response = await connection.ApiClient.SpaceFilesQuickSearchAsync(
                    connection.ApiSession, connection.SpaceName, request, _ctsFind.Token);

                // The hits are passed together with the folder the search was scoped to.
                ctlSearchResults.SetFolders(request.FolderPath, response.Values);
            }
            catch (OperationCanceledException)
            {
                // A cancelled search, caused by a newer search or by Unload, ends without an error
                // dialog.
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError(PublishStrings.FILE_SEARCH_SHOW_FAILED_CAPTION + ex.Message, this);
            }
            finally
            {
                ctlSearchResults.StartLoading();
            }
        }

        private void CancelSearch()
        {
            _ctsFind?.Cancel();
            ctlSearchResults.StopLoading();
        }

        /// <summary>
        /// A new ServerFileBrowser is built from the current connection on every call. An empty
        /// path attaches it at its start, and any other path selects that path through it. Returns
        /// true only when one of these succeeds.
        /// </summary>
        private async Task<bool> Browse(string path)
        {
            if (!ctlConnection.IsConnecting())
                return false;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                IServerConnection connection = await ctlConnection.GetServerConnectionAsync();

                ServerFileBrowser fileBrowserObjectConfiguration =
                    new ServerFileBrowser(connection, true, _allowedExtensions);

                if (string.IsNullOrEmpty(path))
                {
                    await ctlFileBrowser.AttachBrowserAsync(fileBrowserObjectConfiguration);
                }
                else
                {
                    await ctlFileBrowser.SelectPathAsync(fileBrowserObjectConfiguration, path, false);
                }

                SetAvailabilityOfControls();

                return true;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                SetAvailabilityOfControls();
                MessageDialogs.ShowError($"Browsing for files failed. Error message: {ex.Message}", this);
            }

            return false;
        }

        /// <summary>
        /// Needs a connection and a selected folder, which becomes the parent of the new folder.
        /// </summary>
        private async Task CreateNewFolder()
        {
            if (!ctlConnection.IsConnecting() || ctlFileBrowser.GetSelectedFolder() == null)
                return;

            string folderName = string.Empty;

            // A cancelled dialog returns before any server call; a dialog without the remove button
            // keeps an empty name from being accepted.
            if (!InputDialog.ShowDialog(ref folderName, PublishStrings.NEW_FOLDER_NAME_CAPTION, 100, true, false,
                    null, null, Window.GetWindow(this)))
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The parent path is read after the dialog closes, so it is the folder selected at
                // that moment.
                string parentFolderName = ctlFileBrowser.GetSelectedFolder().FullPath;
                IServerConnection connection = await ctlConnection.GetServerConnectionAsync();

                await connection.ApiClient.SpaceCreateFolderAsync(connection.ApiSession, connection.SpaceName,
                    parentFolderName, folderName, true, CancellationToken.None);

                ServerFileBrowser fileBrowserObjectConfiguration =
                    new ServerFileBrowser(connection, true, _allowedExtensions);

                // Reloads the selected folder so the newly created folder appears under it.
                await ctlFileBrowser.ReloadSelectedAsync();
                SetAvailabilityOfControls();
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                SetAvailabilityOfControls();
                MessageDialogs.ShowError($"Failed to create new folder. Error message: {ex.Message}", this);
            }
        }

        private void ctlFileBrowser_OperationException(object sender, ExceptionEventArgs2 e)
        {
            Loggers.Ui.Error(e.GetException(), e.GetDetails());
            // The details text is lower-cased so it reads as part of the sentence in the message.
            MessageDialogs.ShowError($"Browsing for files failed ({e.GetDetails().ToLower()}). Error message: {e.GetException().Message}", this);
        }

        /// <summary>
        /// The browser and prompt show only when connected. The New folder button's visibility
        /// follows AllowNewFolder alone, but it is enabled only when the control is also connected
        /// and a folder is selected.
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            WpfUtil.SetVisibility(ctlConnection.IsConnecting(), ctlFileBrowser, tbPrompt);
            WpfUtil.SetVisibility(ctlConnection.IsConnecting() && AllowSearch, pnlSearch);
            WpfUtil.SetVisibility(AllowNewFolder, btnNewFolder);
            WpfUtil.EnableControls(ctlConnection.IsConnecting() && ctlFileBrowser.GetSelectedFolder() != null && AllowNewFolder, btnNewFolder);
        }

        #endregion

        #region Public Properties

        public string Prompt
        {
            get => tbPrompt.Text;
            set => tbPrompt.Text = value;
        }

        public FileBrowserItem SelectedItem => ctlFileBrowser.GetSelectedItem();

        public File SelectedFile => ctlFileBrowser.GetSelectedFile();

        public Folder SelectedFolder => ctlFileBrowser.GetSelectedFolder();

        public string PathSeparator => ctlFileBrowser.GetBrowser().PathSeparator;

        public bool AllowNewFolder
        {
            get => _allowNewFolder;
            set
            {
                _allowNewFolder = value;
                SetAvailabilityOfControls();
            }
        }

        public bool IsConnected => ctlConnection.IsConnecting();

        /// <summary>
        /// Falls back to the server link whenever connector selection is hidden, whatever the
        /// connection control has selected.
        /// </summary>
        public bool UseServerLink => ctlConnection.IsServerLinkSelected() || !AllowSelectConnector;

        public string ServerUrl => ctlConnection.GetServerUrl();

        /// <summary>
        /// Shares its backing state with IsConnectionControlVisible; both read and set
        /// ctlConnection's visibility.
        /// </summary>
        public bool AllowSelectConnector
        {
            get { return ctlConnection.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, ctlConnection); }
        }

        #endregion

        #region Public Methods

        public async Task RefreshSelectedItem()
        {
            await ctlFileBrowser.ReloadSelectedAsync();
        }

        public void SelectPath(string path)
        {
            ctlFileBrowser.SelectItemByPath(path);
        }

        public async Task<IServerConnection> GetConnectionAsync()
        {
            return await ctlConnection.GetServerConnectionAsync();
        }

        public FileOriginService.ServerContext GetOriginDescriptor()
        {
            // Server-link mode describes the origin by the link chosen in ServerLinkManager rather
            // than by the connection control.
            if (UseServerLink)
                return FileOriginService.ServerContext.FromServerLink(ServerLinkManager.GetSelectedServerLink());

            return ctlConnection.GetServerLinkTarget();
        }

        public DataConnectorDefinition CreateDataConnectorDefinition()
        {
            return ctlConnection.GetServerConnectorDefinition();
        }

        #endregion
    }
}
