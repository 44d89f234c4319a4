/*
 * Edits an import action that reads one sheet or range of a Google Sheets spreadsheet through a
 * Google Drive data connector. When the editor is shown, the action's stored settings are copied
 * into the controls while their change handlers are detached. If the connector or spreadsheet
 * differs from what was last loaded, the editor reconnects and reloads the sheet and column names;
 * if only the column settings differ, it reloads just the columns. Connect builds the connector
 * and the Drive file browser, ShowSheets creates the import driver and fills the sheet choices,
 * and ShowColumns configures that driver and fills the column list. The fields _importDriver, _cts
 * and _ctsProgress are shared by these loads, and each change handler cancels running work before
 * it starts a new load. GetPropertyChangesOverride and Apply report or write back the edited
 * values, and the advanced options control handles its own part of the action.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel;
using Morph.DataDrivers.GoogleApi.Drive;
using Morph.DataDrivers.GoogleApi.Sheets;
using Morph.AdvancedOptions;
using Morph.DataConnectors;
using Views;

namespace Morph.Controls.Transformations {
    /// <summary>
    /// Interaction logic for ImportGoogleSheetsTransformationControl.xaml: the editor of the built ImportGoogleSheetsAction
    /// </summary>
    partial class ImportGoogleSheetsActionControl {      
        /// <summary>
        /// Reference on the driver that loads worksheet/range names and column names
        /// </summary>
        private GoogleSheetsImportDriver _importDriver;

        /// <summary>
        /// Tool for browsing files on Google Drive
        /// </summary>
        private GoogleDriveFileBrowser _fileBrowser;

        /// <summary>
        /// Data connector to Google Drive
        /// </summary>
        private GoogleDriveDataConnector _dataConnector;         

        /// <summary>
        /// For cinfiguring the import options
        /// </summary>         
        private global::Views.ImportGoogleSheetsActionControl _ctlOptions = new global::Views.ImportGoogleSheetsActionControl();          
        
        /// <summary>
        /// A cancellation token source which has..
        /// .. one task attached, namely the loading of the sheets names and
        /// ... many tasks linked, namely loading column names
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// There is also a cancellation token source for showing the progress indicator
        /// </summary>
        private CancellationTokenSource _ctsProgress;                            
        
        /// <summary>
        /// Is true when ShowSheetsAndColumns is executing
        /// </summary>
        private bool _isShowingSheetsAndColumns;
                 
        /// <summary>
        /// Constructor
        /// </summary>
        public ImportGoogleSheetsActionControl() {
            // InitializeComponent creates the named controls, so it must run before any of them is
            // configured.
            InitializeComponent();

            // The spreadsheet field starts in parameter mode. Its adornment opens the Drive
            // browser at the current path. The text box stays disabled until Connect succeeds and
            // enables it, and Connect disables it again on failure.
            ctlSpreadsheetName.SelectParameterLabel();
            ctlSpreadsheetName.SetAdornment(Global.GetImageSource("Excel file"), Tooltips.BrowseToGoogleSheet,
                                              path => ShowFileBrowserDialog(path));
            ctlSpreadsheetName.SetTextBoxState(false);

            // The sheet field starts with its literal label selected, unlike the spreadsheet field
            // above.
            ctlSheetName.SelectLiteralLabel();
        }

        /// <summary>
        /// The casted transformation
        /// </summary>
        public ImportGoogleSheetsAction CastedTransformation => (ImportGoogleSheetsAction)Action;

        /// <summary>
        /// Overriden function
        /// </summary>
        public override async void ShowPropertiesOverride() {
            // Handlers are detached before the controls are filled, so that setting values in code
            // does not start reloads. Each delegate is kept in a local so that the same instance
            // is reattached after the fields are set.
            EventHandler selChanged = ctlDataConnector_SelectionChanged;
            ctlDataConnector.SelectionChanged -= selChanged;

            EventHandler nameChanged = ctlSpreadsheetName_ValueOrTypeChanged;
            ctlSpreadsheetName.ValueCommitted -= nameChanged;
            ctlSpreadsheetName.Modified -= nameChanged;

            EventHandler sheetChanged = ctlWorksheetName_ValueOrTypeChanged;
            ctlSheetName.ValueCommitted -= sheetChanged;
            ctlSheetName.Modified -= sheetChanged;

            EventHandler skipChanged = numSkip_ValueOrTypeChanged;
            numSkip.ValueChanged -= skipChanged;
            numSkip.TypeChanged -= skipChanged;

            RoutedEventHandler reloadNecessary = chkColumnsDontHaveHeaders_CheckedUnchecked;
            chkColumnsDontHaveHeaders.Checked -= reloadNecessary;
            chkColumnsDontHaveHeaders.Unchecked -= reloadNecessary;

            SelectionChangedHandler rsChanged = rsColumns_SelectionChanged;
            rsColumns.SelectionChanged -= rsChanged;

            // This is computed before the fields are overwritten, comparing what the editor
            // currently holds with what the action stores. On a first display _importDriver is
            // still null, so the value is true and a full load follows.
            var connectorOrResourceIdsChanged =
                           DataConnectorDefinition == null ||
                           DataConnectorDefinition.IsEmpty ||
                           !DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition) ||
                           _importDriver == null ||
                           SpreadsheetName == null ||
                           !SpreadsheetName.HasValue ||
                           !SpreadsheetName.Equals(CastedTransformation.SpreadsheetName);

            // Compares the stored column names with the current selection as sets. This triggers a
            // column-only reload when just the column part of the action differs.
            var columnsChanged = LoadAllColumns != CastedTransformation.LoadAllColumns ||
                                 !CollectionUtil.AreSetsEqual<string>(CastedTransformation.ColumnNames, ctlColumns.SelectedItems, null);

            // Make sure connector settings match
            ConnectorSelection.AutoSelectConnector<GoogleDriveDataConnector>(CastedTransformation.DataConnectorDefinition, false);

            // The connector control receives a clone, so edits in the editor do not touch the
            // action's definition until Apply copies it back.
            ctlDataConnector.Initialize(LocalizationStrings.WindowPropertiesGoogleSheet, GetProject(),
                CastedTransformation.DataConnectorDefinition.Clone());

            SpreadsheetName = CastedTransformation.SpreadsheetName.Clone();

            // A stored literal sheet name is offered as the only choice, so the combo can show it
            // before the real sheet list arrives.
            if (CastedTransformation.SheetName.HasValue &&
                CastedTransformation.SheetName.Type == TypifiedTextType.Text)
            {
                ctlSheetName.SetChoices(new List<string> { CastedTransformation.SheetName.Value });
            }
            SheetName = CastedTransformation.SheetName.Clone();
            SkipLines = CastedTransformation.SkipLines.Clone();
            ColumnsDontHaveHeaders = CastedTransformation.ColumnsDontHaveHeaders;
            LoadAllColumns = CastedTransformation.LoadAllColumns;
            
            // The options control edits the same action object and shows its own properties.
            _ctlOptions.Action = Action;

            _ctlOptions.ShowProperties();

            ctlDataConnector.SelectionChanged += selChanged;
            ctlSpreadsheetName.ValueCommitted += nameChanged;
            ctlSpreadsheetName.Modified += nameChanged;
            ctlSheetName.ValueCommitted += sheetChanged;
            ctlSheetName.Modified += sheetChanged;
            numSkip.ValueChanged += skipChanged;
            numSkip.TypeChanged += skipChanged;
            chkColumnsDontHaveHeaders.Checked += reloadNecessary;
            chkColumnsDontHaveHeaders.Unchecked += reloadNecessary;
            rsColumns.SelectionChanged += rsChanged;

            // Updates the error label visibility and the enabled state of the refresh and open
            // buttons.
            SetAvailabilityOfControls();

            // No new load starts while ShowSheetsAndColumns is still running. The result of
            // Connect is not checked here, because ShowSheets returns early when _dataConnector is
            // null and ShowColumns then falls into its no-connection or no-driver branch.
            if (!_isShowingSheetsAndColumns) {
                if (connectorOrResourceIdsChanged) {
                    await Connect();
                    await ShowSheetsAndColumns();
                }
                else if (columnsChanged) await ShowColumns();
            }
        }

        /// <summary>
        /// Property changes
        /// </summary>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges) {
            // Each property is compared with the stored value, and only the ones that differ are
            // recorded, each with its old and new value.
            if (!DataConnectorDefinition.Equals(CastedTransformation.DataConnectorDefinition))
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.DataConnectorDefinition), CastedTransformation.DataConnectorDefinition, DataConnectorDefinition);            
            if (!SpreadsheetName.Equals(CastedTransformation.SpreadsheetName))
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.SpreadsheetName), CastedTransformation.SpreadsheetName, SpreadsheetName);
            if (!SheetName.Equals(CastedTransformation.SheetName))
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.SheetName), CastedTransformation.SheetName, SheetName);
            if (!SkipLines.Equals(CastedTransformation.SkipLines))
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.SkipLines), CastedTransformation.SkipLines, SkipLines);
            if (ColumnsDontHaveHeaders != CastedTransformation.ColumnsDontHaveHeaders)
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.ColumnsDontHaveHeaders), CastedTransformation.ColumnsDontHaveHeaders, ColumnsDontHaveHeaders);
            if (LoadAllColumns != CastedTransformation.LoadAllColumns)
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.LoadAllColumns), CastedTransformation.LoadAllColumns, LoadAllColumns);

            // The column selection is reported only once ctlColumns says its items are
            // initialized.
            if (ctlColumns.AreItemsInitialized && !CollectionUtil.AreSetsEqual<string>(CastedTransformation.ColumnNames, ctlColumns.SelectedItems, null))
                propertyChanges.Add(nameof(ImportGoogleSheetsAction.ColumnNames), CastedTransformation.ColumnNames,
                    new StringCollection(ctlColumns.SelectedItems));
        }

        /// <summary>
        /// The options page records its changes in the named list.
        /// </summary>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges) {
            // The advanced options page adds its own differences to the named list.
            _ctlOptions.GetPropertyChanges(propertyChanges);
        }

        /// <summary>
        /// Set properties.
        /// </summary>
        public override void Apply() {
            // The connector definition is cloned before storing. The column names are copied into
            // a new StringCollection from the current selection, and this is done even when all
            // columns are loaded.
            CastedTransformation.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedTransformation.SpreadsheetName = SpreadsheetName;
            CastedTransformation.SheetName = SheetName;
            CastedTransformation.SkipLines = SkipLines;
            CastedTransformation.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
            CastedTransformation.LoadAllColumns = LoadAllColumns;
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);

            // The options control writes its own settings into the action.
            _ctlOptions.Apply();
        }

        /// <summary>
        /// Validate.
        /// </summary>
        [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
        public override bool Validate() {
            // The checks run in order, and the first one that fails returns false. The column list
            // is only checked when specific columns are chosen, that is, when LoadAllColumns is
            // false.
            if (!ctlDataConnector.ValidateRequired(null))
                return false;
            if (!ctlSpreadsheetName.Validate(nameof(ImportGoogleSheetsAction.SpreadsheetName), null))
                return false;
            if (!ctlSheetName.Validate(nameof(ImportGoogleSheetsAction.SheetName), null))
                return false;
            // The skip-lines editor is validated in the same way as the others.
            if (!numSkip.Validate(nameof(ImportGoogleSheetsAction.SkipLines), null))
                return false;

            if (!LoadAllColumns && (!ctlColumns.Validate()))
                return false;

            return true;
        }

        /// <summary>
        /// Free resources
        /// </summary>
        public override void Dispose() {
            // Running loads are cancelled through their token sources before the base class
            // disposes the control.
            CancelAsyncOperations();
            base.Dispose();
        }

        /// <summary>
        /// Cancel async operations
        /// </summary>
        private void CancelAsyncOperations() {
            CancelShowWorksheets();
            CancelShowColumns();
        }

        /// <summary>
        /// Cancel async operations
        /// </summary>
        private void CancelShowWorksheets() {
            // _cts is shared by the sheet and column loads, so this cancels whichever load created
            // it last.
            _cts?.Cancel();
        }

        /// <summary>
        /// Cancel async operations
        /// </summary>
        private void CancelShowColumns() {
            // Also cancels the progress delay, so the column progress indicator does not appear
            // for a load that is being stopped.
            _cts?.Cancel();
            // Cancel progress indicator
            _ctsProgress?.Cancel();
        }

        /// <summary>
        /// Establishes a connection with the data source and sets up the file browser
        /// Returns true only if the connection has been set up correctly
        /// </summary>
        private async Task<bool> Connect() {

            try {       
                // Clears any earlier error before connecting.
                lblMessage.Text = string.Empty;
                // The as-cast gives null when no connector is selected or it is not a Google Drive
                // connector. The method then returns false, and the finally block still runs.
                _dataConnector = ctlDataConnector.GetDataConnector() as GoogleDriveDataConnector;
          
                if (_dataConnector == null) {
                    return false;
                }                                            

                // The file browser is created with no cancellation token, so this step cannot be
                // cancelled.
                _fileBrowser = await GoogleDriveFileBrowser.CreateForGoogleSheetsActions(_dataConnector, null, CancellationToken.None);
                ctlSpreadsheetName.SetTextBoxState(true);

                return true;
            }
            catch (Exception ex) {
                // On failure the error is shown, and the browser and connector are cleared.
                // ShowSheets then returns false at once, and file browsing returns null.
                lblMessage.ShowError(ex, null, null);

                ctlSpreadsheetName.SetTextBoxState(false);
                _fileBrowser = null;
                _dataConnector = null;
                return false;
            }
            finally {
                // This runs on success, on a null connector and on an exception. The driver built
                // for the previous connection is dropped, which also disables the Open button.
                // ShowSheets creates a new driver later.
                _importDriver = null;
                SetAvailabilityOfControls();
            }
        }

        /// <summary>
        /// Show the available worksheet names
        /// </summary>
        private async Task ShowSheetsAndColumns() {
            // While this flag is set, ShowPropertiesOverride does not start a second, overlapping
            // reload.
            _isShowingSheetsAndColumns = true;

            // Stops any running sheet or column load before a new pair begins.
            CancelAsyncOperations();

            // Sheets are loaded first, because ShowColumns needs the _importDriver that ShowSheets
            // creates and the sheet name it may set.
            await ShowSheets();
            await ShowColumns();

            _isShowingSheetsAndColumns = false;
        }

        /// <summary>
        /// Sets up a connection and shows the available sheet names if the settings are right. Otherwise disable controls.
        /// Returns true iff the connection has been set up and the sheet names exist (not
        /// because of an error)
        /// </summary>
        private async Task<bool> ShowSheets() {
            // If a old worksheet name is available and the data source not, then show the worksheet name so that at least the 
            // user sees what he had configured before
            if (SheetName.HasValue && SheetName.Type == TypifiedTextType.Text) {
                ctlSheetName.SetChoices(new List<string> { SheetName.Value });
            }
            // Fail if the data connector is wrong
            if (_dataConnector == null) return false;

            // Clears the old message and refreshes the buttons before the load starts.
            lblMessage.Text = string.Empty;
            SetAvailabilityOfControls();

            try {                
                // The spreadsheet name is resolved against the project parameters. If it is empty,
                // no driver is created and the method still returns true.
                var spreadsheetName =
                    ctlSpreadsheetName.TypifiedText.HasValue
                        ? ctlSpreadsheetName.TypifiedText.GetTextValue(GetProject().Parameters)
                        : string.Empty;    

                if (!string.IsNullOrEmpty(spreadsheetName)) {
                    btnRefreshSheets.StartAnimation();
                    // A new source is stored in the shared field before the driver is created, so
                    // a later cancel reaches this call.
                    _cts = new CancellationTokenSource();
                    _importDriver = await GoogleSheetsImportDriver.CreateWithFilename(_dataConnector, spreadsheetName, _cts.Token);

                    // Show names
                    var names = _importDriver.GetWorksheetAndRangeNames();

                    // Only a non-empty list replaces the choices, so an empty result keeps the
                    // earlier choices, such as the stored name.
                    if (!CollectionUtil.IsListNullOrEmpty(names)) {
                        ctlSheetName.SetChoices(names);
                        // For example, names ["Sheet1", "Data"] with no stored sheet make "Sheet1"
                        // the default.
                        SetDefaultSheetName(names);
                    }

                    btnRefreshSheets.StopAnimation();
                }

                SetAvailabilityOfControls();
                return true;
            }
            catch (OperationCanceledException) {
                return false;
            }
            catch (Exception ex) {
                btnRefreshSheets.StopAnimation();
                // The label becomes visible through SetAvailabilityOfControls because its text is
                // now non-empty.
                lblMessage.Text = LocalizationStrings.ErrorDuringLoadingWorksheets + ex.Message;
                SetAvailabilityOfControls();
                return false;
            }
        }

        /// <summary>
        /// Show column names in the sheet
        /// </summary>
        private async Task ShowColumns() {
            // There are three cases. In load-all mode the list is cleared and hidden without a
            // query. With no connector or no sheet, a hint is shown. Otherwise the driver is asked
            // for the column names.
            if (LoadAllColumns) {
                ctlColumns.Clear();

                _ctsProgress?.Cancel();

                WpfUtil.SetVisibility(false, ctlProgress, lblNoColumns, ctlColumns);
            }
            else if (DataConnectorDefinition.IsEmpty || !SheetName.HasValue) {
                _ctsProgress?.Cancel();
                HideColumnsProgressIndicator();

                ctlColumns.LimitedMode = true;
                // In limited mode the list gets no loaded names, only the action's stored column
                // names.
                ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);

                lblNoColumns.Text = LocalizationStrings.EnterConnectionParameters;
                WpfUtil.SetVisibility(true, lblNoColumns);
            }
            else {
                try {
                    // The skip count is resolved against the parameters. A null result throws, and
                    // the general catch below shows that message in the label.
                    var skipLines = SkipLines.GetIntValue(GetProject().Parameters);
                    if (skipLines == null)
                        throw new Exception(LocalizationStrings.ErrorSkipValueIsEmpty);

                    var worksheetOrSqlRangeName = SheetName.GetTextValue(GetProject().Parameters);

                    // Each call replaces the shared source. Callers cancel the previous one before
                    // calling.
                    _cts = new CancellationTokenSource();

                    List<string> names = null;

                    // The driver is queried only when it exists and the sheet name resolves to a
                    // non-empty text. Otherwise names stays null and the empty branch below runs.
                    if (_importDriver != null && !string.IsNullOrEmpty(worksheetOrSqlRangeName)) {
                        _ctsProgress = new CancellationTokenSource();
                        // The indicator is started without awaiting it, so it appears only if the
                        // load lasts longer than its 50 ms delay.
                        ShowColumnsProgressIndicator(_ctsProgress.Token);

                        // The driver is set from the current sheet, header flag, skip count and
                        // advanced options before the column names are requested.
                        _importDriver.WorksheetName = worksheetOrSqlRangeName;
                        _importDriver.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
                        _importDriver.FloatingPointConversionErrorOption = _ctlOptions.GetConversionErrorOption();
                        _importDriver.OffsetRange = _ctlOptions.GetOffsetRange();
                        _importDriver.SkipLines = skipLines.Value;

                        names = await _importDriver.GetColumnNamesAsync(_cts.Token);
                    }

                    // Covers both a null result (no query) and an empty result.
                    if (CollectionUtil.IsListNullOrEmpty(names)) {
                        lblNoColumns.Text = LocalizationStrings.TextColumnsNoneInTable;
                        WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);

                        ctlColumns.LimitedMode = true;
                        ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                    }
                    else {
                        WpfUtil.SetVisibility(false, lblNoColumns);
                        WpfUtil.SetVisibility(true, ctlColumns);

                        ctlColumns.LimitedMode = false;
                        // The loaded names are shown with the action's stored names passed along
                        // as the previous selection.
                        ctlColumns.Initialize(names, CastedTransformation.ColumnNames, false);
                    }
                }
                catch (OperationCanceledException) {
                    // Do nothing
                }
                catch (Exception ex) {
                    // The label text is the localized prefix, then the exception text passed
                    // through StringUtil.AppendIfNotEndsWith with a period, then the no-columns
                    // text.
                    lblNoColumns.Text = LocalizationStrings.TextColumnsExceptionOccurred +
                        StringUtil.AppendIfNotEndsWith(ex.Message, ".", false) + LocalizationStrings.TextColumnsNoneInTable;
                    
                    WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);

                    ctlColumns.LimitedMode = true;
                    ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                }
                finally {
                    // Runs after success, cancellation or error: any pending indicator delay is
                    // cancelled and the list is shown again.
                    _ctsProgress?.Cancel();
                    HideColumnsProgressIndicator();
                }
            }
            // Every branch ends with a resize, because each one changes which controls are
            // visible.
            Container?.Resize();
        }

        /// <summary>
        /// Set default sheet name
        /// </summary>
        private void SetDefaultSheetName(List<string> names) {
            // Applies only when the action itself has no sheet name. The first name is written
            // straight into the action and then cloned into the editor field.
            if (!CastedTransformation.SheetName.HasValue &&
                !CollectionUtil.IsListNullOrEmpty(names)) {
                CastedTransformation.SheetName.Value = names[0];
                SheetName = CastedTransformation.SheetName.Clone();
            }
        }

        /// <summary>
        /// Set availability of controls
        /// </summary>
        private void SetAvailabilityOfControls() {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMessage.Text), lblMessage);
            // Refreshing the sheet list is allowed only when the sheet name is a literal text.
            btnRefreshSheets.IsEnabled = SheetName.Type == TypifiedTextType.Text;
            // Open needs a driver that knows the spreadsheet URL, which exists only after
            // ShowSheets has loaded a spreadsheet.
            btnOpen.IsEnabled = _importDriver != null && !string.IsNullOrEmpty(_importDriver.SpreadsheetUrl);

            Container?.Resize();
        }

        /// <summary>
        /// Show file dialog
        /// </summary>
        private string ShowFileBrowserDialog(string path) {
            try {
                // Returns null when no file browser exists, meaning Connect has not succeeded. The
                // adornment passes the returned path back into the spreadsheet field.
                return _fileBrowser != null
                    ? Morph.FileBrowser.FileBrowserDialog.ShowDialog(_fileBrowser, path, null, null, null, false, true, false, string.Empty, null)
                    : null;
            }
            catch (Exception ex) {
                // The cursor override is cleared before the error dialog is shown.
                Mouse.OverrideCursor = null;
                MessageService.ShowError(LocalizationStrings.CouldNotBrowseToGoogleSheet + ex.Message, null);
                return null;
            }
        }

        /// <summary>
        /// ----------------------------------------------------------------------------------------
        /// Events
        /// ----------------------------------------------------------------------------------------
        /// </summary>         
        private void btnOpen_Click(object sender, RoutedEventArgs e) {
            // Opens the spreadsheet URL through ProcessLauncher. The same condition is used to
            // enable the button.
            if (_importDriver != null && !string.IsNullOrEmpty(_importDriver.SpreadsheetUrl))
                ProcessLauncher.StartProcess(_importDriver.SpreadsheetUrl, null, this);
        }

        /// <summary>
        /// Spreadsheet name has changed: Load new worksheets
        /// </summary>
        private async void ctlSpreadsheetName_ValueOrTypeChanged(object sender, EventArgs e) {
            // Stops running loads before a full reload for the new spreadsheet.
            CancelAsyncOperations();

            await ShowSheetsAndColumns();
        }

        /// <summary>
        /// Worksheet name changed
        /// </summary>
        private async void ctlWorksheetName_ValueOrTypeChanged(object sender, EventArgs e) {
            SetAvailabilityOfControls();
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Load Sheets
        /// </summary>
        private async void btnRefreshSheets_Click(object sender, RoutedEventArgs e) {
            await ShowSheetsAndColumns();
        }

        /// <summary>
        /// Show options
        /// </summary>
        private async void btnOptions_Click(object sender, RoutedEventArgs e) {
            // Runs only when the dialog is confirmed. The options are compared with the action,
            // and columns reload only if at least one option differs, after which listeners are
            // told a property changed.
            if (AdvancedOptionsDialog.ShowDialog(_ctlOptions, string.Empty, Window.GetWindow(this))) {
                // Load column names

                NamedItemCollection props = new NamedItemCollection();
                _ctlOptions.GetPropertyChanges(props);

                if (props.HasItems()) {
                    CancelShowColumns();

                    await ShowColumns();

                    RaisePropertyChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Connection changed
        /// </summary>
        private async void ctlDataConnector_SelectionChanged(object sender, EventArgs e) {
            // A full reload follows only when the new connector connected successfully.
            if (await Connect())
                await ShowSheetsAndColumns();
        }

        /// <summary>
        /// Error occurred while getting connectors
        /// </summary>
        private void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e) {
            // Null-conditional access keeps the handler working when the event carries no
            // exception.
            lblMessage.Text = LocalizationStrings.ErrorSharedConnectorsNotAvailable + e.GetException()?.Message;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Data connector layout changed
        /// </summary>
        private void ctlDataConnector_LayoutChanged(object sender, EventArgs e) {
            Container?.Resize();
        }

        /// <summary>
        /// Amount of skipped lines has changed
        /// </summary>
        private async void numSkip_ValueOrTypeChanged(object sender, EventArgs e) {
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Whether the columns are located in the first row
        /// </summary>
        private async void chkColumnsDontHaveHeaders_CheckedUnchecked(object sender, RoutedEventArgs e) {
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Load all vs load some
        /// </summary>
        private async void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e) {
            CancelShowColumns();
            await ShowColumns();
        }      

        /// <summary>
        /// ----------------------------------------------------------------------------------------
        /// Helpers
        /// ----------------------------------------------------------------------------------------
        /// </summary>         
        public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

        private TypifiedText SpreadsheetName {
            get => ctlSpreadsheetName.TypifiedText;
            set => ctlSpreadsheetName.TypifiedText = value;
        }

        private TypifiedText SheetName {
            get => ctlSheetName.TypifiedText;
            set => ctlSheetName.TypifiedText = value;
        }

        private TypifiedNumber SkipLines {
            get => numSkip.TypifiedNumber;
            set => numSkip.TypifiedNumber = value;
        }

        private bool ColumnsDontHaveHeaders {
            // IsChecked is nullable, and .Value reads its state.
            get => chkColumnsDontHaveHeaders.IsChecked.Value;
            set => chkColumnsDontHaveHeaders.IsChecked = value;
        }

        private bool LoadAllColumns {
            // Index 0 means load all columns, and index 1 means load only the selected columns.
            get => rsColumns.SelectedIndex == 0;
            set => rsColumns.SelectedIndex = value ? 0 : 1;
        }

        /// <summary>
        /// Show progress indicator
        /// </summary>
        private async void ShowColumnsProgressIndicator(CancellationToken token) {
            try {
                // Waits 50 ms so that short loads never flash the indicator. Cancelling during the
                // delay throws, and the exception is swallowed below.
                await Task.Delay(50, token);

                // Checks again after the delay, in case cancellation arrived while the
                // continuation was pending.
                if (!token.IsCancellationRequested) {
                    WpfUtil.SetVisibility(true, ctlProgress);
                    WpfUtil.SetVisibility(false, ctlColumns, lblNoColumns);
                    Container?.Resize();
                }
            }
            catch (OperationCanceledException) {
                return;
            }
            catch (Exception) {
                return;
            }
        }
        
        /// <summary>
        /// Hide progress indicator
        /// </summary>
        private void HideColumnsProgressIndicator() {
            // Puts the column list back in place of the progress indicator.
            WpfUtil.SetVisibility(false, ctlProgress);
            WpfUtil.SetVisibility(true, ctlColumns);
        }
    }
}
