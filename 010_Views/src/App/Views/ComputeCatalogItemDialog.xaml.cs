/*
 * A modal WPF dialog that shows one catalog item, collects its parameters when it has any, starts
 * a computation through the shared ComputationService, and then tracks that computation until it
 * succeeds, fails or is canceled. Everything the user sees is driven by the private ViewState:
 * SetViewState stores it and calls UpdateControlsGivenViewState, which shows or hides the panels
 * and tabs. The window subscribes to ComputationUpdated when it initializes and unsubscribes when
 * it closes. Each update re-queries the computation, maps its state to a ViewState and rebuilds
 * the output log. Window size, overview layout and the auto-open choice are read from the app
 * settings on init and saved back on closing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.CSContracts.Configuration;
using CatalogItem = Morph.CSContracts.Catalog.CatalogItem;
using ComputationItem = Morph.CSContracts.Computations.ComputationItem;

namespace App.Views
{
    /// <summary>
    /// Dialog for computing a catalog item.
    /// </summary>
    internal sealed partial class ComputationDetailWindow : DialogWindowBase
    {
        /* Member Variables */

        private bool _loadParametersOnOpen = false;
        /// <summary>
        /// Set only by OpenModal; when true, Window_OnLoaded selects the warnings tabs after the UI
        /// is first updated.
        /// </summary>
        private bool _startMode = false;

        /// <summary>
        /// Must be set before the window loads, because the load handler and most state updates
        /// dereference it without a null check.
        /// </summary>
        private CatalogItem _catalogItem = null;
        /// <summary>
        /// Null means no computation has been started or attached yet, or it was cleared after a
        /// cancel. UpdateUiGivenComputation treats null as the Overview state.
        /// </summary>
        private ComputationItem _computation = null;
        /// <summary>
        /// Not explicitly initialized, so it starts as default(ViewState), which is Overview (value
        /// 0). StartComputation relies on this on the first run.
        /// </summary>
        private ViewState _viewState;

        /* Constructor */
        public ComputationDetailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so that InitializeComponent creates
        /// fileResultPanel and parametersList before SetCatalogItem and SetComputation use them.
        /// </summary>
        public ComputationDetailWindow(CatalogItem item, ComputationItem computation)
            : this()
        {
            SetCatalogItem(item);
            SetComputation(computation);
        }

        /// <summary>
        /// Returns the individual who started the computation.
        /// Is not null if my individual started the computation.
        /// </summary>
        public CatalogEventSource GetEventSource()
        {
            // The "as" cast yields null when the computation's event source is some other type.
            return GetComputation().EventSource as CatalogEventSource;
        }

        public bool IsLoadParametersOnOpen() { return _loadParametersOnOpen; }
        private void SetLoadParametersOnOpen(bool e) { _loadParametersOnOpen = e; }

        public bool IsStartMode() { return _startMode; }

        private void SetStartMode(bool startMode)
        {
            _startMode = startMode;
        }

        /* Overrides */

        protected override void OnInitialized(EventArgs e)
        {
            // In WPF this override runs when initialization ends, during InitializeComponent, so
            // the named controls that ReadConfiguration touches already exist here.
            base.OnInitialized(e);

            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;

            ReadConfiguration();
            // OnClosing removes this handler. Without that, the singleton service would keep a
            // reference to the closed window and keep calling into it.
            ComputationService.GetInstance().ComputationUpdated += ClientState_ComputationUpdated;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Closing here runs OnClosing, so Escape also saves the configuration and
            // unsubscribes.
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Saving happens before base.OnClosing, so settings are written even if a later
            // handler cancels the close.
            SaveConfiguration();
            ComputationService.GetInstance().ComputationUpdated -= ClientState_ComputationUpdated;
            StopUpdates();
            base.OnClosing(e);
        }

        /* Event handlers */

        /// <summary>
        /// Raised when the windows loads.
        /// (i.e. after the UI controls have been initated)
        /// </summary>
        private void Window_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Hide the Minimize/Maximize buttons.
            this.RemoveWindowMinimizeButton();
            this.RemoveWindowMaximizeButton();

            // Runs before any state update because UpdateControlsGivenViewState reads catalog item
            // flags, and the overview panel must be filled first.
            InitializeUiWithCatalogItemValues();

            // With the load-parameters flag set and no existing computation, the dialog skips the
            // overview and starts at once. _viewState is still Overview here, so StartComputation
            // takes its first branch.
            if (IsLoadParametersOnOpen() && GetComputation() == null)
            {
                StartComputation();
                return;
            }

            // For an attached computation this maps its current state to a ViewState. For a null
            // one it shows the Overview.
            UpdateUiGivenComputation();

            // This runs after UpdateUiGivenComputation, so it overrides the errors tab that the
            // Failed branch there selects.
            if (IsStartMode())
            {
                mainTabs.SelectedItem = warningsTab;
                failureTabs.SelectedItem = failureWarningsTab;
            }
        }

        /// <summary>
        /// Called when the computation has been updated.
        /// </summary>
        /// <param name="e"></param>
        private async void ClientState_ComputationUpdated(ComputationItem e)
        {
            // Refresh the computation.
            if (e == GetComputation())
            {
                // Re-get the computation.
                var refreshedComputation = await ComputationQueries.GetComputation(
                    GetComputation().ComputationId, this);
                // The updated computation is only compared with the current one. The fresh copy
                // fetched from the queries drives the UI, and SetComputation also re-hydrates the
                // parameters list.
                SetComputation(refreshedComputation);

                // Refresh the UI.
                UpdateUiGivenComputation();

                // Open the results of the successful computation when requested.
                if (_viewState == ViewState.Success &&
                    GetCatalogItem().IsDatasetResult &&
                    GetAutoOpenState())
                {
                    // Only dataset results auto-open, and only when the checkbox is checked.
                    // OpenResults also closes this dialog.
                    OpenResults();
                }
            }
        }

        /// <summary>
        /// Initializes the Overview tab.
        /// </summary>
        private void InitializeUiWithCatalogItemValues()
        {
            // Fills the static header and overview from the catalog item. These values do not
            // change with the computation, so they are set once on load.
            iconImage.Source = IconLoader.GetImageSource(GetCatalogItem().IconName).Image;
            titleText.Text = GetCatalogItem().Name;
            descriptionText.Text = GetCatalogItem().Description;
            overviewPanel.SetCatalogItem(GetCatalogItem());
            overviewPanel.Initialize();
        }

        /// <summary>
        /// Applies the current _viewState to every panel. RetrievingParameters matches none of the
        /// panel conditions, so the overview, parameters and results panels are all hidden while
        /// parameters load. The parameters tab depends only on whether the item has parameter
        /// names, not on the state.
        /// </summary>
        private void UpdateControlsGivenViewState()
        {
            // Show/Hide Main UI panels.
            WpfUtil.SetVisibility(_viewState == ViewState.Overview, overviewPanel);
            WpfUtil.SetVisibility(_viewState == ViewState.Parameters, parametersGrid);
            WpfUtil.SetVisibility(_viewState == ViewState.Error, errorBanner);
            WpfUtil.SetVisibility(HelperUtil.IsOneOf(_viewState,
                ViewState.Computing,
                ViewState.Success,
                ViewState.Canceled), resultsGrid);

            // Only show the computing panel when computing.
            WpfUtil.SetVisibility(_viewState == ViewState.Computing, computingPanel);

            // Dataset result controls.
            WpfUtil.SetVisibility(_viewState == ViewState.Computing &&
                GetCatalogItem().IsDatasetResult, openResultsCheckBox);
            WpfUtil.SetVisibility(_viewState == ViewState.Success &&
                GetCatalogItem().IsDatasetResult, datasetSuccessPanel);

            // File and URL result controls.
            WpfUtil.SetVisibility(_viewState == ViewState.Success &&
                GetCatalogItem().IsFileResult, fileResultPanel);
            WpfUtil.SetVisibility(_viewState == ViewState.Success &&
                GetCatalogItem().IsUrlResult, urlResultItem);

            // Show the Failed tabs only on failure.
            // Hide the Parameters tabs when the catalog item has no parameters.
            WpfUtil.SetVisibility(_viewState == ViewState.Failed, failureTabs);
            // The failure parameters tab needs both the Failed state and a non-empty
            // ParameterNames list.
            WpfUtil.SetVisibility(_viewState == ViewState.Failed && !CollectionUtil.IsListNullOrEmpty(GetCatalogItem().ParameterNames), failureParametersTab);
            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(GetCatalogItem().ParameterNames), parametersTab);

            // Set the text of the run button.
            if (_viewState == ViewState.Overview)
            {
                // The run button text changes only in Overview and Parameters. In other states it
                // keeps its last text, but the button is hidden below anyway.
                runButton.Text = CatalogResultBase.IsWorkflow(GetCatalogItem().ResultType)
                    ? UiStrings.ComputeWorkflowInProgress
                    : UiStrings.ComputeCatalogItemInProgress;
            }
            else if (_viewState == ViewState.Parameters)
            {
                runButton.Text = UiStrings.ComputeCatalogRetrievingParameters;
            }

            // The run button is only shown before the computation starts.
            var visibleBeforeExecution = HelperUtil.IsOneOf(_viewState, ViewState.Overview,
                    ViewState.Parameters);
            // The cancel item is enabled only while Computing with a non-null computation, as
            // CanCancelComputation checks.
            WpfUtil.SetVisibility(visibleBeforeExecution, runButton);
            WpfUtil.EnableControls(CanCancelComputation(), cancelItem);
        }

        /// <summary>
        /// Called when the run button is clicked.
        /// </summary>
        /// <param name="e"></param>
        private void Run_OnClick(object sender, RoutedEventArgs e)
        {
            StartComputation();
        }

        /// <summary>
        /// Two-step run. From Overview, an item with parameters, or a SpreadsheetOutput item, first
        /// moves to the Parameters form and returns. A second click in Parameters validates the
        /// form and computes. Any other item computes right away with null parameters. Example: a
        /// SpreadsheetOutput item without parameters skips retrieval, loads an empty form, and
        /// needs a second click.
        /// </summary>
        private async void StartComputation()
        {
            if (GetViewState() == ViewState.Overview)
            {
                // Retrieve the parameters if needed.
                if (GetCatalogItem().HasParameters || GetCatalogItem().ResultType == CatalogResultType.SpreadsheetOutput)
                {
                    // The state is set before the await so that the panels hide while the request
                    // is in flight.
                    SetViewState(ViewState.RetrievingParameters);

                    // Default result for items that go to the form without fetching
                    // (SpreadsheetOutput with no parameters): an empty array and no stop flag.
                    var result = new Tuple<ParameterBase[], bool>(new ParameterBase[0], false);

                    // Only get the parameters for the catalog items that have them.
                    if (GetCatalogItem().HasParameters)
                    {
                        result = await RetrieveWrappedParametersAsync(GetCatalogItem().Id);
                    }

                    // Cancel the computation.
                    if (result.Item2)
                    {
                        // A stop flag means RetrieveWrappedParametersAsync already showed the
                        // error banner and switched to Error, so nothing more is done here.
                        return;
                    }

                    // Report an inline error.
                    if (GetCatalogItem().HasParameters && CollectionUtil.IsListNullOrEmpty(result.Item1))
                    {
                        // Covers a fetch that succeeded but returned no parameters for an item
                        // that says it has some.
                        errorBanner.Text = UiStrings.ComputeCatalogItemParameterRetrievalError;
                        SetViewState(ViewState.Error);
                        return;
                    }

                    // Show the parameters in the dynamic form.
                    parameterEditor.LoadParameters(result.Item1, GetCatalogItem().Query);

                    // The next StartComputation call takes the Parameters branch.
                    SetViewState(ViewState.Parameters);
                    return;
                }

                // Reached only when the item has no parameters and is not SpreadsheetOutput. Null
                // parameters are passed through and stored on the computation.
                await ComputeCatalogItemAsync(null);
                return;
            }

            if (GetViewState() == ViewState.Parameters)
            {
                // Invalid input keeps the user on the form. Any messages about it come from the
                // parameter editor.
                if (!parameterEditor.AreAllValid())
                {
                    return;
                }

                // The editor's values become the computation's parameters.
                await ComputeCatalogItemAsync(parameterEditor.GetParameterValues());
            }
        }

        private void Back_OnClick(object sender, RoutedEventArgs e)
        {
            SetViewState(ViewState.Overview);
        }

        private void FileResult_OnOpened(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OpenResults_OnClick(object sender, RoutedEventArgs e)
        {
            OpenResults();
        }

        private void UrlResult_OnClick(object sender, RoutedEventArgs e)
        {
            PromptToDismissOrCancel();
        }

        private void RelatedItem_OnClick(object sender, ObjectEventArgs<CatalogRelatedItemInfo> e)
        {
            this.Close();
            HostWorkspace.LoadCatalogRelatedItemInfo(e.Object.Id);
        }

        /// <summary>
        /// Computes the CatalogItem.
        /// </summary>
        private async Task ComputeCatalogItemAsync(KeyValuePair<string, string>[] parameters)
        {
            // Guards against a second start, for example from a double click while a computation
            // is already running.
            if (GetViewState() == ViewState.Computing)
            {
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                WpfUtil.EnableControls(false, runButton);

                // The catalog item's query is passed only when it exists and the user changed the
                // parameter form; otherwise null is sent.
                var query = null as Query;
                if (GetCatalogItem().Query != null && parameterEditor.GetIsDirty())
                {
                    query = GetCatalogItem().Query;
                }

                // CancellationToken.None means the start request cannot be aborted from this
                // dialog.
                var computation = await ComputationService.GetInstance().StartComputation(GetCatalogItem().Id, parameters, query, CancellationToken.None);
                SetComputation(computation);
                SetViewState(ViewState.Computing);
                // The parameters sent are written onto the returned computation and both lists are
                // hydrated again. SetComputation above hydrated parametersList before this
                // assignment.
                GetComputation().Parameters = parameters;
                parametersList.HydrateParameters(GetComputation().Parameters);
                failureParametersList.HydrateParameters(GetComputation().Parameters);
                UpdateOutputTextBoxGivenComputation();
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                errorBanner.LogException(exception, null);
                SetViewState(ViewState.Error);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // The finally block resets the cursor and re-enables the run button on both the
                // success path and the error path.
                WpfUtil.EnableControls(true, runButton);
            }
        }

        /// <summary>
        /// Cancels the computation if it's still computing.
        /// </summary>
        private async Task DismissOrCancelComputationAsync()
        {
            // Does nothing unless a computation exists and the state is Computing.
            if (!CanCancelComputation())
            {
                return;
            }

            try
            {
                await ComputationService.GetInstance().CancelOrDismissComputation(_computation.ComputationId, CancellationToken.None);
                // The state changes to Canceled before the computation is cleared. The "canceled"
                // line is then appended to the existing output, and no later rebuild erases it,
                // because UpdateOutputTextBoxGivenComputation returns early on a null computation.
                SetViewState(ViewState.Canceled);
                SetComputation(null);
                AppendToOutput(UiStrings.ComputeCatalogItemCanceled);
            }
            catch (Exception exception)
            {
                // On failure the state and the computation stay as they were. The error is only
                // reported.
                ErrorReporter.ShowError(exception, this);
            }
        }

        /// <summary>
        /// Retrieves the parameters of the catalog item.
        /// The second item is true when the computation must not go on.
        /// </summary>
        private async Task<Tuple<ParameterBase[], bool>> RetrieveWrappedParametersAsync(Guid catalogItemId)
        {
            // Connects a short-lived parameter service session. The outer finally disconnects it
            // whether the fetch succeeded or failed.
            var service = new ParameterService();
            try
            {
                try
                {
                    ShowProgress();
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Connects using the current license and then asks for the entity parameters
                    // of this catalog item in that session.
                    await service.ConnectAsync(LicenseEvents.GetCurrent());
                    var result = await service.GetClient().CatalogGetEntityParametersAsync(
                        service.GetSession(), catalogItemId, CancellationToken.None);

                    // The result has an Ok/Error shape. Ok returns the parameters with the stop
                    // flag false and hides the progress indicator.
                    if (result.IsOk)
                    {
                        ShowSuccess();
                        return new Tuple<ParameterBase[], bool>(result.ResultValue, false);
                    }

                    if (result.IsError)
                    {
                        // The error value is rethrown so that the inner catch handles it the same
                        // way as a connection or transport exception.
                        throw result.ErrorValue;
                    }

                    return null;
                }
                catch (Exception exception)
                {
                    Mouse.OverrideCursor = null;
                    ShowSuccess();
                    errorBanner.LogException(exception, null);
                    SetViewState(ViewState.Error);
                    // The stop flag is true and the array null. The banner and Error state are
                    // already set, so the caller must return without reporting again.
                    return new Tuple<ParameterBase[], bool>(null, true);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Disconnects only a session that actually connected. A failed ConnectAsync leaves
                // nothing to tear down.
                if (service != null && service.IsConnected())
                {
                    await service.DisconnectAsync();
                }
            }
        }

        /// <summary>
        /// Used both as the guard for canceling and to enable cancelItem.
        /// </summary>
        private bool CanCancelComputation()
        {
            return GetComputation() != null &&
                   _viewState == ViewState.Computing;
        }

        /// <summary>
        /// Prompts to dismiss or cancel the computation.
        /// </summary>
        private async void PromptToDismissOrCancel()
        {
            // The prompt decides whether the computation is dismissed or canceled. This method
            // does nothing without a computation.
            if (GetComputation() == null)
            {
                return;
            }

            if (await ComputationQueries.PromptToDismissOrCancelAsync(GetComputation(), this))
            {
                // Setting DialogResult on a window shown with ShowDialog closes it, so a confirmed
                // prompt ends the dialog.
                this.DialogResult = true;
            }
        }

        private void OpenResults()
        {
            // Hands the current computation to the main window and then closes, which runs the
            // usual save and unsubscribe on closing.
            AppShell.GetMainWindow().OpenComputationResults(GetComputation());
            this.Close();
        }

        /// <summary>
        /// Called when the "Close" button is clicked.
        /// </summary>
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Cancels the computation and closes the dialog.
        /// </summary>
        private async void CancelAndClose_OnClick(object sender, RoutedEventArgs e)
        {
            // The window closes even when the cancel was skipped or failed, after any error dialog
            // is dismissed.
            await DismissOrCancelComputationAsync();
            this.Close();
        }

        /* Helpers */

        private void AppendToOutput(string e)
        {
            // Appends a line without clearing, unlike UpdateOutputTextBoxGivenComputation, which
            // rebuilds the whole log.
            outputTextBox.AppendText(e + "\n");
        }

        /// <summary>
        /// Maps the computation state to a ViewState: Failed; Dataset, Scalar or Empty success
        /// becomes Success; Starting or Running becomes Computing. Any other state leaves the
        /// current ViewState unchanged, but the output and warnings are still refreshed.
        /// </summary>
        private void UpdateUiGivenComputation()
        {
            if (GetComputation() == null)
            {
                SetViewState(ViewState.Overview);
                return;
            }

            // A failed state carries its own error list, which fills the errors panel. The errors
            // tab is selected so the cause shows first.
            var failedComputationState = GetComputation().State as FailedComputationState;
            if (failedComputationState != null)
            {
                SetViewState(ViewState.Failed);
                failureErrorsPanel.SetErrors(failedComputationState.Errors);
                failureWarningsPanel.SetWarnings(GetComputation().Warnings);
                parametersList.HydrateParameters(GetComputation().Parameters);
                failureParametersList.HydrateParameters(GetComputation().Parameters);
                failureTabs.SelectedItem = failureErrorsTab;
            }
            else if (GetComputation().State is DatasetSuccessComputationState ||
                     GetComputation().State is ScalarSuccessComputationState ||
                     GetComputation().State is EmptySuccessComputationState)
            {
                SetViewState(ViewState.Success);
            }
            else if (GetComputation().State is StartingComputationState ||
                     GetComputation().State is RunningComputationState)
            {
                SetViewState(ViewState.Computing);
            }

            // This runs for every non-null computation, including states that changed no
            // ViewState.
            UpdateOutputTextBoxGivenComputation();

            // Set the warnings controls.
            warningsPanel.SetWarnings(GetComputation().Warnings);
        }

        private void UpdateOutputTextBoxGivenComputation()
        {
            // Returns early when there is no computation, so text appended after a cancel is kept.
            if (GetComputation() == null) { return; }

            // Set the start.
            outputTextBox.Clear();
            // Clears and rebuilds the whole log on each update, so repeated updates never
            // duplicate status lines. The order is the start line, then each status message, then
            // one terminal line for finished states.
            outputTextBox.AppendText(FormatStartedLine(GetComputation(),
                UiStrings.ComputeCatalogStartedOn, "\n"));

            // Append the Statuses.
            if (!CollectionUtil.IsListNullOrEmpty(GetComputation().Statuses))
            {
                foreach (ComputationStatus status in GetComputation().Statuses)
                {
                    outputTextBox.AppendText(status.Message + "\n");
                }
            }

            // Append the terminal state.
            if (GetComputation().State is FailedComputationState)
            {
                // Starting and Running states match none of these branches, so they add no
                // terminal line.
                AppendToOutput(FormatFinishedLine(GetComputation(),
                    UiStrings.ComputeCatalogFailedOn, UiStrings.ComputeCatalogDoneSuffix));
            }
            else if (GetComputation().State is DatasetSuccessComputationState)
            {
                AppendToOutput(FormatFinishedLine(GetComputation(),
                    UiStrings.ComputeCatalogSuccessOn, UiStrings.ComputeCatalogDatasetSuccessSuffix));
            }
            else if (GetComputation().State is ScalarSuccessComputationState)
            {
                // Scalar results use a different finish suffix when the catalog item returns a
                // boolean.
                if (GetCatalogItem().ResultType == CatalogResultType.BooleanReturn)
                {
                    AppendToOutput(FormatFinishedLine(GetComputation(),
                        UiStrings.ComputeCatalogSuccessOn, UiStrings.ComputeCatalogBooleanSuccessSuffix));
                }
                else
                {
                    AppendToOutput(FormatFinishedLine(GetComputation(),
                        UiStrings.ComputeCatalogSuccessOn, UiStrings.ComputeCatalogScalarSuccessSuffix));
                }
            }
            else if (GetComputation().State is EmptySuccessComputationState)
            {
                AppendToOutput(FormatFinishedLine(GetComputation(),
                    UiStrings.ComputeCatalogSuccessOn, UiStrings.ComputeCatalogDoneSuffix));
            }

            // Keeps the newest line visible after each rebuild.
            outputTextBox.ScrollToEnd();
        }

        /// <summary>
        /// Returns whether the results are opened when the computation is done.
        /// </summary>
        private bool GetAutoOpenState()
        {
            // Reads the checkbox, which ReadConfiguration set from the settings. SaveConfiguration
            // writes its value back on closing.
            return openResultsCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets whether the results are opened when the computation is done.
        /// </summary>
        /// <param name="val"></param>
        private void SetAutoOpenState(bool val)
        {
            openResultsCheckBox.IsChecked = val;
        }

        private ViewState GetViewState()
        {
            return _viewState;
        }

        /// <summary>
        /// Every state change goes through here so the controls never lag behind _viewState.
        /// </summary>
        private void SetViewState(ViewState e)
        {
            _viewState = e;
            UpdateControlsGivenViewState();
        }

        /// <summary>
        /// Counterpart of SaveConfiguration. Both use the compute-dialog section of the catalog
        /// settings.
        /// </summary>
        private void ReadConfiguration()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppShell.GetSettings().CatalogConfiguration.GetComputeDialogSettings().GetWindowSettings(), false);
            overviewPanel.SetLayoutState(AppShell.GetSettings().CatalogConfiguration.GetComputeDialogSettings().GetOverviewState());
            SetAutoOpenState(AppShell.GetSettings().CatalogConfiguration.GetOpenResultsWhenDone());
        }

        /// <summary>
        /// Called from OnClosing, so the size, layout and auto-open choice persist across every way
        /// the dialog closes.
        /// </summary>
        private void SaveConfiguration()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppShell.GetSettings().CatalogConfiguration.GetComputeDialogSettings().GetWindowSettings());
            AppShell.GetSettings().CatalogConfiguration.GetComputeDialogSettings().SetOverviewState(overviewPanel.GetLayoutState());
            AppShell.GetSettings().CatalogConfiguration.SetOpenResultsWhenDone(GetAutoOpenState());
        }

        /* Public API */

        /// <summary>
        /// Get the catalog item shown on the dialog.
        /// </summary>
        public CatalogItem GetCatalogItem()
        {
            return _catalogItem;
        }

        public void SetCatalogItem(CatalogItem e)
        {
            // The file result panel gets the same item so it can show and open file results.
            _catalogItem = e;
            fileResultPanel.SetCatalogItem(_catalogItem);
        }

        /// <summary>
        /// Get the computation shown on the dialog.
        /// </summary>
        public ComputationItem GetComputation()
        {
            return _computation;
        }

        public void SetComputation(ComputationItem e)
        {
            _computation = e;
            // The file result panel is updated even when the value is null, so it never points at
            // a cleared computation.
            fileResultPanel.SetComputation(e);

            if (_computation != null)
            {
                // Only parametersList is hydrated here. The failure list is filled where the
                // failed state is handled.
                parametersList.HydrateParameters(_computation.Parameters);
            }
        }

        public void ShowProgress()
        {
            // Shows the loading message in the shared progress updater while parameters are
            // fetched. ShowSuccess hides it.
            progressUpdater.ShowProgress(UiStrings.ComputeCatalogItemLoading, 50, null);
        }

        public void ShowSuccess()
        {
            // Hides the indicator and then re-applies the current ViewState to the controls.
            progressUpdater.HideProgress(true);
            UpdateControlsGivenViewState();
        }

        public void StopUpdates()
        {
            progressUpdater.StopProgress();
        }

        /// <summary>
        /// Builds prefix, date separator, short date, time separator, short time, then suffix. The
        /// date and time formats come from the current culture. Example: prefix "Started", suffix
        /// "\n" gives "Started" + DateSeparator + date + TimeSeparator + time + newline.
        /// </summary>
        public static string FormatStartedLine(ComputationItem computation, string prefix, string suffix)
        {
            return prefix + UiStrings.DateSeparator + computation.StartTimestamp.ToShortDateString() +
                UiStrings.TimeSeparator + computation.StartTimestamp.ToShortTimeString() + suffix;
        }

        public static string FormatFinishedLine(ComputationItem computation, string prefix, string suffix)
        {
            // Only states that implement IComputationStateWithFinishTime and have a finish time
            // get a timestamp.
            var state = computation.State as IComputationStateWithFinishTime;
            if (state != null)
            {
                if (state.FinishTimestamp.HasValue)
                {
                    return prefix + UiStrings.DateSeparator + state.FinishTimestamp.Value.ToShortDateString() +
                        UiStrings.TimeSeparator + state.FinishTimestamp.Value.ToShortTimeString() + suffix;
                }
            }

            // Without a finish time the line is just prefix + suffix, with no separators.
            return prefix + suffix;
        }

        /// <summary>
        /// Shows the computation page for the passed in catalog item.
        /// </summary>
        public static void OpenForComputation(
            CatalogItem item, ComputationItem computation,
            bool loadParameters, Window owner)
        {
            // Opens modally. With loadParameters true and a null computation, the dialog starts
            // the run flow as soon as it loads. ShowDialog blocks until the window closes.
            var w = new ComputationDetailWindow(item, computation);
            w.SetLoadParametersOnOpen(loadParameters);
            w.Owner = owner;
            w.ShowDialog();
        }

        /// <summary>
        /// Shows the computation dialog for the passed in catalog item.
        /// </summary>
        public static void OpenModal(
            CatalogItem item, ComputationItem computation,
            Window owner)
        {
            // Same modal window, but in start mode, so the warnings tabs are selected on load.
            var w = new ComputationDetailWindow(item, computation);
            w.SetStartMode(true);
            w.Owner = owner;
            w.ShowDialog();
        }

        /// <summary>
        /// The UI states the dialog moves through. Overview is value 0, which is the field's
        /// default. Each state decides the panel visibility in UpdateControlsGivenViewState.
        /// </summary>
        private enum ViewState
        {
            Overview = 0,
            /// <summary>
            /// Transient state while parameters are fetched. No main panel is shown in it.
            /// </summary>
            RetrievingParameters = 1,
            Parameters = 2,
            Computing = 3,
            Success = 4,
            Failed = 5,
            Canceled = 6,
            Error = 7,
        }
    }
}
