using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Import;
using Morph.AdvancedOptions;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Controls.Transformations
{
    /// <summary>
    /// Control to configure and preview the input data from an Excel file.
    /// </summary>
    internal partial class ImportExcelTransformationControl : ActionEditorBase
    {
        /// <summary>
        /// Excel import driver that deals the Excel file identified by <see cref="InputFileDefinition"/>.
        /// </summary>
        private ExcelImportDriver _importDriver;

        /// <summary>
        /// Cancellation token source to cancel async operations unrelated to the column ListBox UI displaying progress.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Cancellation token source to cancel the async operation of the column ListBox UI displaying progress.
        /// </summary>
        private CancellationTokenSource _ctsProgress;

        /// <summary>
        /// Whether this instance is already running methods to show worksheets and columns.
        /// </summary>
        private bool _isShowingWorksheetsAndColumns;

        /// <summary>
        /// Control holding the additional import options.
        /// </summary>
        private ExcelImportOptionsDialog _ctlOptions = new ExcelImportOptionsDialog();

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportExcelTransformationControl"/> class.
        /// </summary>
        public ImportExcelTransformationControl()
        {
            InitializeComponent();
            ctlWorksheetName.SelectLiteralLabel();
        }

        /// <summary>
        /// Gets the transformation instance associated with this control, already converted to its precise type.
        /// As such, this instance does only reflect the last values this control was initialized with in ShowPropertiesOverride(),
        /// but never the new values assigned by user input.
        /// </summary>
        public ImportExcelAction CastedTransformation
        {
            get { return (ImportExcelAction)Action; }
        }

        /// <summary>
        /// Displays the properties in this control before showing the parent Window.
        /// </summary>
        public override async void ShowPropertiesOverride()
        {
            // detach control event handlers here and attach again at the very end,
            // in order to prevent that prior registrations are executed and interfer with the initialization here
            ctlInputFile.ValueChanged -= ctlInputFile_PropertyChanged;
            ctlWorksheetName.ValueCommitted -= ctlWorksheetName_ValueOrTypeChanged;
            ctlWorksheetName.Modified -= ctlWorksheetName_ValueOrTypeChanged;
            numSkip.ValueChanged -= numSkip_ValueOrTypeChanged;
            numSkip.TypeChanged -= numSkip_ValueOrTypeChanged;
            chkColumnsDontHaveHeaders.Checked -= chkColumnsDontHaveHeaders_CheckedUnchecked;
            chkColumnsDontHaveHeaders.Unchecked -= chkColumnsDontHaveHeaders_CheckedUnchecked;
            rsColumns.SelectionChanged -= rsColumns_SelectionChanged;

            // determine whether worksheets and columns need a refresh - that is, whether the input file or the import driver changed
            var needsColumnRefresh = InputFileDefinition == null
                     || InputFileDefinition.IsEmpty
                     || !InputFileDefinition.Equals(CastedTransformation.InputFileDefinition)
                     || _importDriver == null;

            // determine whether the column ListBox needs a refresh - that is, whether the column selection changed
            var needsColumnListBoxRefresh = LoadAllColumns != CastedTransformation.LoadAllColumns
                        || !CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems);

            // initialize the controls
            InputFileDefinition = CastedTransformation.InputFileDefinition.Clone();
            // Clones are assigned, so editing the controls never changes the stored transformation
            // until Apply runs.
            WorksheetName = CastedTransformation.WorksheetName.Clone();
            SkipLines = CastedTransformation.SkipLines.Clone();
            ColumnsDontHaveHeaders = CastedTransformation.ColumnsDontHaveHeaders;
            LoadAllColumns = CastedTransformation.LoadAllColumns;
            _ctlOptions.Action = Action;
            _ctlOptions.ShowProperties();

            // refresh dependent fields
            SetAvailabilityOfRefreshButtons();
            if (!InputFileDefinition.IsEmpty)
            {
                // This guard prevents starting a second full refresh while one is running, which
                // would cancel its own in-flight load. The columns are then not reloaded in this
                // call.
                if (!_isShowingWorksheetsAndColumns)
                {
                    // A new file or a missing driver needs a full reload. If only the column
                    // selection differs, reloading the columns is enough.
                    if (needsColumnRefresh)
                        await ShowWorksheetsAndColumns();
                    else if (needsColumnListBoxRefresh)
                        await ShowColumns();
                }
            }
            else
                // no input file, so collapse controls
                WpfUtil.SetVisibility(false, lblMsgFile, tbWorksheetName, ctlWorksheetName, btnRefreshWorksheets, tbSkip, numSkip, btnOptions,
                    chkColumnsDontHaveHeaders, rsColumns, lblNoColumns, ctlColumns);

            // attach control event handlers
            ctlInputFile.ValueChanged += ctlInputFile_PropertyChanged;
            ctlWorksheetName.ValueCommitted += ctlWorksheetName_ValueOrTypeChanged;
            ctlWorksheetName.Modified += ctlWorksheetName_ValueOrTypeChanged;
            numSkip.ValueChanged += numSkip_ValueOrTypeChanged;
            numSkip.TypeChanged += numSkip_ValueOrTypeChanged;
            chkColumnsDontHaveHeaders.Checked += chkColumnsDontHaveHeaders_CheckedUnchecked;
            chkColumnsDontHaveHeaders.Unchecked += chkColumnsDontHaveHeaders_CheckedUnchecked;
            rsColumns.SelectionChanged += rsColumns_SelectionChanged;
        }

        /// <summary>
        /// Sets the input focus to the best control in this editor.
        /// </summary>
        public override void SetInitialFocus()
        {
            ctlInputFile.Focus();
        }

        /// <summary>
        /// Gets a list of properties and their new values, based on the input the user made to the control.
        /// </summary>
        /// <param name="propertyChanges">List to add the changes to.</param>
        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            if (!InputFileDefinition.Equals(CastedTransformation.InputFileDefinition))
                propertyChanges.Add(ResourceStrings.Lookup(1419704106), CastedTransformation.InputFileDefinition, InputFileDefinition);
            if (!WorksheetName.Equals(CastedTransformation.WorksheetName))
                propertyChanges.Add(ResourceStrings.Lookup(1419642632), CastedTransformation.WorksheetName, WorksheetName);
            if (!SkipLines.Equals(CastedTransformation.SkipLines))
                propertyChanges.Add(ResourceStrings.Lookup(1419706283), CastedTransformation.SkipLines, SkipLines);
            if (ColumnsDontHaveHeaders != CastedTransformation.ColumnsDontHaveHeaders)
                propertyChanges.Add(ResourceStrings.Lookup(1419700720), CastedTransformation.ColumnsDontHaveHeaders, ColumnsDontHaveHeaders);
            if (LoadAllColumns != CastedTransformation.LoadAllColumns)
                propertyChanges.Add(ResourceStrings.Lookup(1419700627), CastedTransformation.LoadAllColumns, LoadAllColumns);
            // Columns count as changed only when the picker reports pending edits and the set
            // differs. Order is ignored, since sets are compared.
            if (ctlColumns.AreItemsInitialized)
                if (!CollectionUtil.AreSetsEqual(CastedTransformation.ColumnNames, ctlColumns.SelectedItems))
                    propertyChanges.Add(ResourceStrings.Lookup(1419643843), CastedTransformation.ColumnNames, new StringCollection(ctlColumns.SelectedItems));
        }

        /// <summary>
        /// Adds the changes of the import options, which the options page records in this kind of list.
        /// </summary>
        /// <param name="propertyChanges">List to add the changes to.</param>
        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            _ctlOptions.GetPropertyChanges(propertyChanges);
        }

        /// <summary>
        /// Updates the configuration of the transformation, based on the input the user made to the control.
        /// This method won't be called if Validate() found validation issues.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.InputFileDefinition = InputFileDefinition;
            CastedTransformation.WorksheetName = WorksheetName;
            CastedTransformation.SkipLines = SkipLines;
            CastedTransformation.ColumnsDontHaveHeaders = ColumnsDontHaveHeaders;
            CastedTransformation.LoadAllColumns = LoadAllColumns;
            CastedTransformation.ColumnNames = new StringCollection(ctlColumns.SelectedItems);
            _ctlOptions.Apply();
        }

        /// <summary>
        /// Checks the controls for required fields or particular issues.
        /// </summary>
        /// <returns>Whether validation was successful.</returns>
        public override bool Validate()
        {
            if (!ctlInputFile.ValidateSource())
                return false;
            if (!ctlWorksheetName.Validate(ResourceStrings.Lookup(1419701309), null))
                return false;
            if (!numSkip.Validate(ResourceStrings.Lookup(1419702347), null))
                return false;
            // The column picker is validated only when a subset of columns is to be loaded.
            if (!LoadAllColumns && !ctlColumns.Validate())
                return false;
            return true;
        }

        /// <summary>
        /// Check whether relative path of input and other (if used) is still valid when the transformation was moved
        /// to a configuration with different root path.
        /// </summary>
        /// <returns>Whether relative path of input and other (if used) is still valid.</returns>
        public override bool ValidateRelativePath()
        {
            return ctlInputFile.IsRelativePathValid();
        }

        /// <summary>
        /// Cancels any extra operation and disposes any resources hold by this control.
        /// </summary>
        public override void Dispose()
        {
            // Pending background work is cancelled before the driver is disposed, so no task keeps
            // using the disposed driver.
            CancelAsyncOperations();
            DisposeImportDriver();
            base.Dispose();
        }

        /// <summary>
        /// Cancels all async operations and hides the progress indicator.
        /// </summary>
        private void CancelAsyncOperations()
        {
            CancelShowWorksheets();
            CancelShowColumns();
        }

        /// <summary>
        /// Cancels the operation in the background that shows the list of worksheet names.
        /// </summary>
        private void CancelShowWorksheets()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Cancels the active async operation that shows the columns or the progress indicator.
        /// </summary>
        private void CancelShowColumns()
        {
            // _cts is shared with the worksheet load, so cancelling columns also cancels a running
            // worksheet lookup.
            _cts?.Cancel();
            _ctsProgress?.Cancel();
        }

        /// <summary>
        /// Sets the default worksheet name, based on the transformation instance associated with this control.
        /// </summary>
        /// <param name="worksheetNames">Available worksheet names.</param>
        private void SetDefaultWorksheetName(List<string> worksheetNames)
        {
            // A default is set only when the stored transformation has no worksheet name and the
            // file has at least one sheet. The first name is then written to the stored
            // transformation as well as to the editor.
            if (!CastedTransformation.WorksheetName.HasValue && !worksheetNames.IsListNullOrEmpty())
            {
                CastedTransformation.WorksheetName.Value = worksheetNames[0];
                WorksheetName = CastedTransformation.WorksheetName.Clone();
            }
        }

        /// <summary>
        /// Enables or disables the refresh buttons, depending whether a value was provided by the UI.
        /// That must not be called by an async operation.
        /// </summary>
        private void SetAvailabilityOfRefreshButtons()
        {
            // The refresh button is enabled only for a literal worksheet name, because a
            // parameter-based name cannot be resolved into choices from the file.
            btnRefreshWorksheets.IsEnabled = (WorksheetName.Type == TypifiedTextType.Text);
        }

        /// <summary>
        /// Examines some input properties and then fills the worksheet and column UI components.
        /// </summary>
        /// <returns>Task object.</returns>
        private async Task ShowWorksheetsAndColumns()
        {
            // The busy flag is reset only when no exception escapes. The called methods catch
            // their own exceptions, which keeps the flag consistent.
            _isShowingWorksheetsAndColumns = true;
            // Earlier worksheet or column loads are cancelled first, so a stale result cannot
            // overwrite the new one; then the driver they used is disposed, so the worksheets are
            // read from the file shown now and not from one picked earlier but never applied.
            CancelAsyncOperations();
            DisposeImportDriver();
            var showAllColumns = await ShowWorksheets();
            // Columns are loaded only when the worksheet step was not cancelled and a worksheet
            // name is known. The name may have been filled in by default just before this point.
            if (showAllColumns && WorksheetName.HasValue)
                await ShowColumns();
            _isShowingWorksheetsAndColumns = false;
        }

        /// <summary>
        /// Examines some input properties and then fills the ListBox for the worksheets and displays the result.
        /// Other ListBoxes and controls not relevant for this functionality remain at their current state.
        /// For instance, progress indicators are not shown.
        /// </summary>
        /// <returns>Whether it is worth to call ShowColumns(), so one must show all columns.</returns>
        private async Task<bool> ShowWorksheets()
        {
            // prepare the worksheet names: a convenience to avoid the user must load a file before being
            // allowed to input his own worksheet names
            if (WorksheetName.HasValue)
                ctlWorksheetName.SetChoices(new List<string>() { WorksheetName.Value });

            // reset any notifications from previous operations
            lblMsgFile.Text = string.Empty;

            // show worksheet name and its refresh button, and hide other controls
            WpfUtil.SetVisibility(true, tbWorksheetName, ctlWorksheetName, btnRefreshWorksheets);
            WpfUtil.SetVisibility(false, tbSkip, numSkip, btnOptions, chkColumnsDontHaveHeaders, rsColumns, lblNoColumns, ctlColumns, lblMsgFile);
            Container.Resize();

            try
            {
                // at least worksheet name is shown
                if (InputFileDefinition.Mode == InputFileDefinitionMode.MultipleSelect || InputFileDefinition.Mode == InputFileDefinitionMode.MultipleSearch)
                    if (!InputFileDefinition.FolderPath.HasValue)
                    {   // for file definitions based on a folder, we need a folderKey since we only can show the names of worksheets in a particular file
                        lblMsgFile.Text = ResourceStrings.Lookup(1419701366);
                        return true;
                    }
                // now, get all worksheet/range names in the file; we get ranges as well, since we don't know whether WorksheetName is going to be a worksheet or a range name
                var filePath = ctlInputFile.GetFirstFile2();
                // With no concrete file there are no worksheets to list, but showing the columns
                // is still attempted.
                if (string.IsNullOrEmpty(filePath))
                    return true;
                btnRefreshWorksheets.ActivateIcon();
                // if the task fails (or just gets canceled which we don't do here), get out immediately without further handling this transformation
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                // The driver is opened lazily in the background and cached for later column loads;
                // it is stored here on the UI thread only when this load was not cancelled, so a
                // load for an earlier file never leaves its driver behind. It stays null if opening
                // fails, so the next refresh tries to open the file again.
                if (_importDriver == null)
                    _importDriver = await TaskUtil.AddCancellationAndRun(() => ExcelImportDriverFactory.OpenFile(filePath, token), token);
                var importDriver = _importDriver;
                var worksheetNames = await TaskUtil.AddCancellationAndRun(() => importDriver.GetWorksheetAndRangeNames(token), token);

                // put available worksheet names into ListBox - I don't touch the selected item to avoid any confusions related to the user input: just update the available item names
                if (!worksheetNames.IsListNullOrEmpty())
                {
                    ctlWorksheetName.SetChoices(worksheetNames);

                    // set the default worksheet name only here, so it does not cause confusion when another file is selected
                    SetDefaultWorksheetName(worksheetNames);
                }
            }
            catch (OperationCanceledException)
            {
                // task was cancelled: get out immediately
                return false;
            }
            catch (Exception ex)
            {
                var notReadableText = ex is OpenFileException || ex is WrongFileFormatException ?
                    ResourceStrings.Lookup(1419642863) + ex.Message : ex.Message;
                lblMsgFile.Text = StringUtil.AppendIfNotEndsWith(notReadableText, ResourceStrings.Lookup(1419654059)) + ResourceStrings.Lookup(1419642782);
                return true;
            }
            finally
            {
                // in error case, show the options so that the user can create another input driver
                WpfUtil.SetVisibility(true, tbSkip, numSkip, btnOptions, chkColumnsDontHaveHeaders, rsColumns);
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(lblMsgFile.Text), lblMsgFile);
                btnRefreshWorksheets.DeactivateIcon();
                Container.Resize();
            }

            return true;
        }

        /// <summary>
        /// Examines some input properties and then shows columns or displays the progress indicator in case not all columns are displayed.
        /// Worksheet specific controls remain in their current state.
        /// For instance, the list of worksheet names is not reloaded.
        /// </summary>
        /// <returns>Task object.</returns>
        private async Task ShowColumns()
        {
            if (LoadAllColumns)
            {
                // all columns are loaded: no column list to show
                ctlColumns.Clear();
                _ctsProgress?.Cancel();
                WpfUtil.SetVisibility(false, ctlProgress, lblNoColumns, ctlColumns);
            }
            else if (InputFileDefinition.IsEmpty)
            {
                _ctsProgress?.Cancel();
                HideColumnsProgressIndicator();
                ctlColumns.LimitedMode = true;
                ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                lblNoColumns.Text = ResourceStrings.Lookup(1419701206);
                WpfUtil.SetVisibility(true, lblNoColumns);
            }
            else
            {
                try
                {
                    // worksheet name and lines to skip can be based on parameters
                    var skipLines = SkipLines.GetIntValue(GetModule().Parameters);
                    // A skip count that cannot be resolved from the parameters is turned into an
                    // ordinary exception. It then shows in the column message label, the same as
                    // driver errors.
                    if (!skipLines.HasValue)
                        throw new Exception(ResourceStrings.Lookup(1419702388));
                    var worksheetName = WorksheetName.GetTextValue(GetModule().Parameters);
                    var filePath = ctlInputFile.GetFirstFile2();
                    var columnsDontHaveHeaders = ColumnsDontHaveHeaders;
                    var conversionOption = _ctlOptions.GetFloatingPointOption();
                    var offsetRange = _ctlOptions.GetOffsetRange();

                    // show column progress indicator and column
                    _cts = new CancellationTokenSource();
                    _ctsProgress = new CancellationTokenSource();
                    ShowColumnsProgressIndicator(_ctsProgress.Token);
                    // The task works on the driver and token of this load, so once cancelled it
                    // never reads a driver or token that a later load put in the fields.
                    var importDriver = _importDriver;
                    var token = _cts.Token;

                    // if the task fails (or just gets canceled which we don't do here), get out immediately without further handling this transformation
                    var columnNames = await TaskUtil.AddCancellationAndRun(() =>
                    {
                        // A null driver yields null, which is handled below as an empty column
                        // list. This happens when worksheets were never read for the current file,
                        // for example when the folder path was missing.
                        if (importDriver != null)
                        {
                            importDriver.WorksheetName = worksheetName;
                            importDriver.SkipLines = skipLines.Value;
                            importDriver.ColumnsDontHaveHeaders = columnsDontHaveHeaders;
                            importDriver.FloatingPointConversionErrorOption = conversionOption;
                            importDriver.OffsetRange = offsetRange;
                            return importDriver.GetColumnNames(token);
                        }
                        else
                            return null;
                    }, token);

                    // A null or empty result means the worksheet is empty or its first row has no
                    // column names. The list switches to local mode and keeps the configured names
                    // so the user can still edit the selection.
                    if (columnNames.IsListNullOrEmpty())
                    {   // empty worksheet or no column names in first row
                        lblNoColumns.Text = ResourceStrings.Lookup(1419700808);
                        WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);
                        ctlColumns.LimitedMode = true;
                        ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                    }
                    else
                    {
                        WpfUtil.SetVisibility(false, lblNoColumns);
                        WpfUtil.SetVisibility(true, ctlColumns);
                        ctlColumns.LimitedMode = false;
                        ctlColumns.Initialize(columnNames, CastedTransformation.ColumnNames, false);
                    }
                }
                catch (OperationCanceledException)
                {
                    // task was cancelled: hide the progress indicator
                }
                catch (Exception ex)
                {
                    // message above ListBox notifying the user about the problem instead of the list of columns
                    lblNoColumns.Text = ResourceStrings.Lookup(1419701164) + StringUtil.AppendIfNotEndsWith(ex.Message, ResourceStrings.Lookup(1419654059)) + ResourceStrings.Lookup(1419701325);
                    WpfUtil.SetVisibility(true, lblNoColumns, ctlColumns);
                    ctlColumns.LimitedMode = true;
                    ctlColumns.Initialize(null, CastedTransformation.ColumnNames, false);
                }
                finally
                {
                    // Cancelling the progress token before hiding the indicator stops a pending
                    // delayed show from popping up again after the result is already displayed.
                    _ctsProgress?.Cancel();
                    HideColumnsProgressIndicator();
                }
            }

            Container.Resize();
        }

        /// <summary>
        /// Gets or sets the input file the user did specify.
        /// </summary>
        private InputFileDefinition InputFileDefinition
        {
            get { return ctlInputFile.GetDefinition(); }
            set { ctlInputFile.SetDefinition(value); }
        }

        /// <summary>
        /// Gets or sets the output worksheet name the user did specify.
        /// </summary>
        private TypifiedText WorksheetName
        {
            get { return ctlWorksheetName.TypifiedText; }
            set { ctlWorksheetName.TypifiedText = value; }
        }

        /// <summary>
        /// Gets or sets the number of lines which to skip at input file the user did specify.
        /// </summary>
        private TypifiedNumber SkipLines
        {
            get { return numSkip.TypifiedNumber; }
            set { numSkip.TypifiedNumber = value; }
        }

        /// <summary>
        /// Gets or sets what the user did specify as to whether there are headers in the first row of the file.
        /// </summary>
        private bool ColumnsDontHaveHeaders
        {
            // This assumes the checkbox is never in the indeterminate state. Reading .Value on a
            // null IsChecked throws.
            get { return chkColumnsDontHaveHeaders.IsChecked.Value; }
            set { chkColumnsDontHaveHeaders.IsChecked = value; }
        }

        /// <summary>
        /// Gets or sets what the user did specify as to whether all input file columns should be imported.
        /// </summary>
        private bool LoadAllColumns
        {
            // Index 0 means load all columns. Any other index, including -1 for no selection,
            // means a chosen subset.
            get { return rsColumns.SelectedIndex == 0; }
            set { rsColumns.SelectedIndex = value ? 0 : 1; }
        }

        /// <summary>
        /// Event handler to respond to changes happened on the input file controls.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void ctlInputFile_PropertyChanged(object sender, EventArgs e)
        {
            // cancel the loads still running on the current import driver, then dispose it in case it was created before
            CancelAsyncOperations();
            DisposeImportDriver();

            // show the preview controls of the transformation
            await ShowWorksheetsAndColumns();
        }

        /// <summary>
        /// Event handler to respond to changes happened on the input file controls that might change the layout.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void ctlInputFile_LayoutChanged(object sender, EventArgs e)
        {
            Container.Resize();
        }

        /// <summary>
        /// Event handler to respond to changes happened on the WorksheetName control.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void ctlWorksheetName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // enable or disable refresh buttons
            SetAvailabilityOfRefreshButtons();

            // refresh the list of columns in dependency to the changed worksheet name
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Event handler to reload the list of worksheets.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void btnRefreshWorksheets_Click(object sender, RoutedEventArgs e)
        {
            // cancel the loads still running on the current import driver, then dispose it in case it was created before
            CancelAsyncOperations();
            DisposeImportDriver();

            // show the preview controls of the transformation
            await ShowWorksheetsAndColumns();
        }

        /// <summary>
        /// Event handler to respond to changes happened on the number of lines to skip control.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void numSkip_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // refresh the list of columns in dependency to the changed number of lines to skip
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Event handler to show the import options.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            // show the options
            if (!AdvancedOptionsDialog.ShowDialog(_ctlOptions, String.Empty, Window.GetWindow(this)))
                return;

            // refresh the list of columns only if the options changed
            var optionChanges = new NamedItemCollection();
            _ctlOptions.GetPropertyChanges(optionChanges);
            if (optionChanges.Count == 0)
                return;

            CancelShowColumns();
            await ShowColumns();
            RaisePropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Event handler to respond to any changes of the "columns don't have header" checkbox.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments.</param>
        private async void chkColumnsDontHaveHeaders_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // refresh the list of columns in dependency to the changed header option
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Event handler to respond to any changes of the "columns to load" radio select control.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Event arguments.</param>
        private async void rsColumns_SelectionChanged(object sender, ConnectorErrorEventArgs e)
        {
            // refresh the list of columns in dependency to the changed selection
            CancelShowColumns();
            await ShowColumns();
        }

        /// <summary>
        /// Disposes the import driver to free any resources hold.
        /// </summary>
        private void DisposeImportDriver()
        {
            _importDriver?.Dispose();
            _importDriver = null;
        }

        /// <summary>
        /// Shows the column progress indicator after delaying a little bit while not displaying anything specific.
        /// </summary>
        private async void ShowColumnsProgressIndicator(CancellationToken token)
        {
            // catch exceptions to avoid fault exceptions on internal exceptions
            // OperationCanceledException is very likely since most of the time, we cancel this method's task - these exceptions has no relevance
            try
            {
                // The 50 ms delay keeps the progress indicator from flashing for fast loads. If
                // the token is cancelled within that time, the indicator is never shown.
                await Task.Delay(50, token);
                // Cancellation can still be requested after the delay has completed, so the token
                // is checked again before the controls are touched.
                if (!token.IsCancellationRequested)
                {
                    // show progress indicator instead of the column list
                    WpfUtil.SetVisibility(true, ctlProgress);
                    WpfUtil.SetVisibility(false, ctlColumns, lblNoColumns);
                    Container.Resize();
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <summary>
        /// Hides the column progress indicator and shows the column list control instead.
        /// </summary>
        private void HideColumnsProgressIndicator()
        {
            WpfUtil.SetVisibility(false, ctlProgress);
            WpfUtil.SetVisibility(true, ctlColumns);
        }
    }
}
