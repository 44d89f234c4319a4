/*
 * Hosts the modal dialog for managing shared and embedded data connectors, restoring its layout
 * and settings from AppContext.akz() when constructed and writing the same values back in
 * OnClosed. The repository path lives in RepositoryFileBox, which SetOutput writes and Output
 * reads, and it is handed to AppContext.all().avq after every change. Opening a repository reads
 * that path, installs the repository in AppContext and reloads both connector grids. The selected
 * tab decides which grid CurrentDataConnector reads and which connector list the close button
 * opens a query editor for. UpdateUI runs on load and on tab or list changes to enable the
 * connector tools.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;


namespace Views
{
    /// <summary>
    /// Interaction logic for DataConnectorsDialog.xaml
    /// </summary>
    internal sealed partial class DataConnectorsDialog : DialogWindowBase
    {
        public static void ShowForOwner(Window owner)
        {
            DataConnectorsDialog dialog = new DataConnectorsDialog();
            // A null owner falls back to AppContext.alp(), and ShowDialog blocks the caller until
            // the dialog closes.
            dialog.Owner = owner ?? AppContext.alp();
            dialog.ShowDialog();
        }


        public DataConnectorsDialog()
        {
            InitializeComponent();

            this.Loaded += OnDialogLoaded;
            // InitDialog runs before the Loaded event, so the saved path and tab choice are
            // already in place when OnDialogLoaded refreshes the grids and calls UpdateUI.
            InitDialog();
            AppContext.all().avq(Output);
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            // FindResource throws if no "BrushDarkerBackground" resource can be found from this
            // window.
            this.Background = (Brush)this.FindResource("BrushDarkerBackground");
        }


        protected override void OnClosed(EventArgs e)
        {
            // Settings are saved while the dialog's controls still hold their final values, before
            // base.OnClosed runs.
            UploadDialogParmsToDb();
            base.OnClosed(e);
        }


        private void OnDialogLoaded(object sender, EventArgs e)
        {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            InitTableSchemaDictDataGrids();
            UpdateUI();

            AppContext.all().avx(ConnectorList.jra().Items);
            // Registers a handler that takes the path string in Item2 of the tuple, puts it in the
            // path box and opens it as the shared repository.
            AppContext.all().avz(new ItemEventHandler2<Tuple<MenuItem, string>>(delegate(object nobody, ItemEventArgs<Tuple<MenuItem, string>> nse)
            {
                SetOutput(nse.flj().Item2);
                OpenSharedConnectionRepository();
            }));
        }


        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUI();
        }


        private void OnSharedConnectorsChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }


        private void OnEmbeddedConnectorsChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }


        /// <summary>
        /// Click event for 'Browse For Shared SQLite Connection File...' button...
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnBackDropBrowse(object sender, RoutedEventArgs e)
        {
            string sqliteConnFile =
                FileDialog.bam("Please select a SQLite3 database file", "S3Db", "SQLite Database Files", Output, null);

            // A null or empty result means the file dialog returned no file, so the current path
            // and repository are left unchanged.
            if (! string.IsNullOrEmpty(sqliteConnFile))
            {
                SetOutput(sqliteConnFile);

                OpenSharedConnectionRepository();
            }
        }


        private void OnBrowseRepository(object sender, RoutedEventArgs e)
        {
            BrowseForSharedConnectionRepositoryFile();
        }


        /// <summary>
        /// Click event for 'Clear Text Session Connection Password...' button...
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnClearPassword(object sender, RoutedEventArgs e)
        {
            ClearPassword();
        }


        private void OnSecondaryButtonClick(object sender, RoutedEventArgs e)
        {
            AppContext.anp();
        }


        /// <summary>
        /// Click event that closes the dialog and opens a query editor for the selected connector...
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnCloseDialog(object sender, RoutedEventArgs e)
        {
            // Does nothing when no connector is selected in the active grid.
            if (CurrentDataConnector != null)
            {
                // Close runs OnClosed, which saves the settings; the connector name and tab state
                // are then read again from the closed dialog's controls.
                Close();
                ConnectorLoader.xv(CurrentDataConnector.Name, ShowSharedDataConnectors);
                QueryWindow.CreateEditorForQuery(CurrentDataConnector.Name, ShowSharedDataConnectors, null);
            }
        }


        /// <summary>
        /// Code to refresh the shared and embedded table schema panel datagrids
        /// </summary>
        private void InitTableSchemaDictDataGrids()
        {
            SharedConnectorGrid.RefreshList();
            EmbeddedConnectorGrid.RefreshList();
        }


        private void UpdateUI()
        {
            // `is` is false for null, so the tools are disabled both when nothing is selected and
            // when the selection is not a DbDataConnectorBase.
            ConnectorTools.IsEnabled
                = (CurrentDataConnector is DbDataConnectorBase);
        }


        private void OpenSharedConnectionRepository()
        {
            try
            {
                DataConnectorRepository dmrepo = new DataConnectorRepository();
                // Opens whatever path is in the text box; any failure here or in the calls below
                // skips the grid refresh and shows an error instead.
                dmrepo.Open(RepositoryFileBox.Text);

                AppContext.any(dmrepo);
                AppContext.alz().SharedDataConnectors = dmrepo.GetDataConnectorCollection();

                InitTableSchemaDictDataGrids();
                AppContext.all().avq(Output);
            }
            catch (Exception e)
            {
                DialogService.ShowError("Error opening connection repository (" + e.Message, this);
            }
        }


        private void BrowseForSharedConnectionRepositoryFile()
        {
            string repFileName = DataConnectorDialog.PromptForName();

            // A null or empty name cancels. Unlike OpenSharedConnectionRepository, this only
            // records the name and refreshes the grids and does not open a repository.
            if (string.IsNullOrEmpty(repFileName))
            {
                return;
            }

            SetOutput(repFileName);
            InitTableSchemaDictDataGrids();
            AppContext.all().avq(Output);
        }


        private void ClearPassword()
        {
            string connPwHash = string.Empty;

            try
            {
                // The current hash is fetched before prompting; if that fails, the user is never
                // prompted.
                connPwHash = AppContext.anx().GetPasswordHash();
            }
            catch (Exception e)
            {
                DialogService.ShowError("Error getting database connection password (" + e.Message, this);
                return;
            }

            string newConnPw = PasswordPrompt.hbj("Please enter database connection password", true, connPwHash, true, null);

            // Null means the prompt returned no value and the password is left as it is. An empty
            // string is not null, so it is passed on to SetPassword.
            if (newConnPw != null)
            {
                try
                {
                    AppContext.anx().SetPassword(newConnPw);
                }
                catch (Exception e)
                {
                    DialogService.ShowError("Error setting connection password (" + e.Message, this);
                }
            }
        }


        private DataConnectorCollection GetCurrentDataConnectorCollection()
        {
            try
            {
                return AppContext.anx().GetDataConnectorCollection();
            }
            catch (Exception e)
            {
                DialogService.ShowError("Error getting data connector collection (" + e.Message, this);
                // Returns null after showing the error, so callers must check for null.
                return null;
            }
        }


        private DataConnectorBase CurrentDataConnector
        {
            get
            {
                // Reads the shared grid only when the shared tab is selected; otherwise it reads
                // the embedded grid.
                return ShowSharedDataConnectors
                    ? SharedConnectorGrid.GetSelectedConnector()
                    : EmbeddedConnectorGrid.GetSelectedConnector();
            }
        }


        private string Output
        {
            get
            {
                return RepositoryFileBox.Text;
            }
        }

        private void SetOutput(string path)
        {
            RepositoryFileBox.Text = path;
        }

        private bool ShowSharedDataConnectors
        {
            get
            {
                // Any selected tab other than SharedTab counts as the embedded view.
                return ViewTabs.SelectedItem == SharedTab;
            }
        }


        private void Toggle(bool toggle)
        {
            ViewTabs.SelectedItem = toggle ? SharedTab : EmbeddedTab;
        }


        //  Code to read and write ProperyBag variables to/from the app...
        private void InitDialog()
        {
            // Mirrors UploadDialogParmsToDb, which writes the same five settings back. Each
            // AttachBindings here is paired with a DetachBindings on the same column-width setting
            // there.
            ConnectorBindingHelper.fis(this, AppContext.akz().DataConnectorsDialogLocationAndSize, false);
            SetOutput(AppContext.akz().DataConnectorRepositoryFileName);
            Toggle(AppContext.akz().ShowSharedDataConnectors);
            SharedConnectorGrid.AttachBindings(AppContext.akz().DataConnectorsDialogSharedColumnWidths);
            EmbeddedConnectorGrid.AttachBindings(AppContext.akz().DataConnectorsDialogEmbeddedColumnWidths);
        }


        private void UploadDialogParmsToDb()
        {
            ConnectorBindingHelper.fiu(this, AppContext.akz().DataConnectorsDialogLocationAndSize);
            AppContext.akz().DataConnectorRepositoryFileName = Output;
            AppContext.akz().ShowSharedDataConnectors = ShowSharedDataConnectors;
            SharedConnectorGrid.DetachBindings(AppContext.akz().DataConnectorsDialogSharedColumnWidths);
            EmbeddedConnectorGrid.DetachBindings(AppContext.akz().DataConnectorsDialogEmbeddedColumnWidths);
        }
    }
}
