/*
 * Runs a modal WPF dialog that takes a catalog item from an overview, through parameter entry, to
 * starting a server computation and showing how it ends. One viewState field, changed only through
 * SetViewState, decides which panels are visible by way of UpdateLayoutForState. ExecuteAsync
 * sends the Overview state to AdvanceAsync, which fetches parameters and applies preset values. It
 * sends the Parameters state to PrepareInputsAsync, which obtains an input dataset ticket and a
 * file upload context before StartComputationAsync hands the start options to the computation
 * monitor. The monitor's ComputationUpdated event reaches OnComputationUpdated, which maps the
 * computation state back to a view state and may open the result and close the dialog. The static
 * openers set the dialog's flags before ShowDialog, so Window_Loaded reads them already set.
 */
namespace Views
{
    internal partial class ComputationDialog : DialogWindowBase {
        /// <summary>
        /// Starts as a fresh GUID string and is replaced by the start options' causality id in
        /// StartComputationAsync. OnComputationUpdated accepts any update whose causality id equals
        /// this value.
        /// </summary>
        private string computationKey = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Set from startImmediately in OpenComputationDialog. When there is no computation yet,
        /// Window_Loaded starts right away instead of showing the overview.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// An empty value means nothing is replaced. The value goes to ReplaceComputation in the
        /// start options and also hides the auto-start toggle.
        /// </summary>
        private string replacedComputationId = string.Empty;
        private bool editMode;
        /// <summary>
        /// Held true for the whole of PrepareInputsAsync, so a second trigger during an await
        /// returns early instead of starting twice.
        /// </summary>
        private bool preparingInputs;
        /// <summary>
        /// Name/value presets that AdvanceAsync matches by parameter name. A null or empty array
        /// skips presetting.
        /// </summary>
        private System.Collections.Generic.KeyValuePair<string, string>[] parameterValues;
        /// <summary>
        /// Together with spaceFilePath, this makes HasInputSource true. When the default dataset
        /// source is chosen, a non-empty result name takes precedence over the space file path.
        /// </summary>
        private string resultInputName;
        private string spaceFilePath;
        private Morph.CSContracts.Catalog.CatalogItem catalogItem;
        /// <summary>
        /// Null means nothing has started or it was canceled. ApplyComputationState then falls back
        /// to Overview, and every Has*Result check returns false.
        /// </summary>
        private Morph.CSContracts.Computations.ComputationItem computation;
        private ComputationDialog.ViewState viewState;
        /// <summary>
        /// Receives the new computation key just before the monitor is asked to start the item.
        /// </summary>
        private System.Action<string> statusCallback;
        /// <summary>
        /// Only builds the XAML components. The two-argument constructor adds data and the monitor
        /// subscription on top of this.
        /// </summary>
        public ComputationDialog() {
            InitializeComponent();
        }
        /// <summary>
        /// The catalog item is set before the computation. The monitor subscription made here is
        /// removed in OnClosing by a delegate for the same method, which compares equal to this
        /// one.
        /// </summary>
        public ComputationDialog(Morph.CSContracts.Catalog.CatalogItem item, Morph.CSContracts.Computations.ComputationItem computationItem) : this() {
            SetCatalogItem(item);
            SetComputation(computationItem);
            ServerLinkHub.GetComputationMonitor().ComputationUpdated += new System.Action<Morph.CSContracts.Computations.ComputationItem, string>(OnComputationUpdated);
        }
        /// <summary>
        /// Returns null when there is no computation or its event source is some other type. Every
        /// result-kind check below depends on this.
        /// </summary>
        public Morph.CSContracts.Computations.CatalogEventSource GetEventSource() {
            return GetComputation()?.EventSource as Morph.CSContracts.Computations.CatalogEventSource;
        }
        protected string GetComputationKey() {
            return computationKey;
        }
        protected void SetComputationKey(string value) {
            computationKey = value;
        }
        public bool IsReadOnly() {
            return readOnly;
        }
        protected void SetReadOnly(bool value) {
            readOnly = value;
        }
        public string GetReplacedComputationId() {
            return replacedComputationId;
        }
        private void SetReplacedComputationId(string value) {
            replacedComputationId = value;
        }
        public bool IsEditMode() {
            return editMode;
        }
        private void SetEditMode(bool value) {
            editMode = value;
        }
        /// <summary>
        /// True for any non-empty id. A replacing computation always opens its dataset result on
        /// success, whatever the auto-start toggle says.
        /// </summary>
        public bool HasReplacedComputation() {
            return !string.IsNullOrEmpty(GetReplacedComputationId());
        }
        public System.Collections.Generic.KeyValuePair<string, string>[] GetParameterValues() {
            return parameterValues;
        }
        private void SetParameterValues(System.Collections.Generic.KeyValuePair<string, string>[] value) {
            parameterValues = value;
        }
        public string GetResultInputName() {
            return resultInputName;
        }
        protected void SetResultInputName(string value) {
            resultInputName = value;
        }
        public string GetSpaceFilePath() {
            return spaceFilePath;
        }
        protected void SetSpaceFilePath(string value) {
            spaceFilePath = value;
        }
        /// <summary>
        /// True when either a result input name or a space file path was supplied. Window_Loaded
        /// then preloads the dataset input items.
        /// </summary>
        private bool HasInputSource() {
            return !string.IsNullOrEmpty(GetResultInputName()) || !string.IsNullOrEmpty(GetSpaceFilePath());
        }
        /// <summary>
        /// Manual sizing with a grip lets the placement restored by RestoreSettings stick.
        /// RestoreSettings runs after base initialization so the toggles and panels already exist.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            base.SizeToContent = System.Windows.SizeToContent.Manual;
            base.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            RestoreSettings();
        }
        /// <summary>
        /// Escape closes the dialog. Ctrl+Enter runs only in the Parameters state, and the modifier
        /// test is exact, so Ctrl+Shift+Enter does nothing. base.OnKeyDown runs in every case.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                base.Close();
                e.Handled = true;
            } else if (e.Key == System.Windows.Input.Key.Enter && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control && GetViewState() == ComputationDialog.ViewState.Parameters) {
                ExecuteAsync();
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Settings are saved and the update subscription removed before anything else, so a
        /// closing dialog gets no further updates. For a workflow result, closing while Computing
        /// asks the monitor to dismiss the computation after success, and closing in Success
        /// cancels it through the formatter. StopIndicator then drops any indicator still waiting
        /// to appear.
        /// </summary>
        protected override async void OnClosing(System.ComponentModel.CancelEventArgs e) {
            SaveSettings();
            ServerLinkHub.GetComputationMonitor().ComputationUpdated -= new System.Action<Morph.CSContracts.Computations.ComputationItem, string>(OnComputationUpdated);
            if (HasWorkflowResult()) {
                if (GetViewState() == ComputationDialog.ViewState.Computing) {
                    ServerLinkHub.GetComputationMonitor().DismissComputationAfterSuccess(GetComputation().ComputationId);
                } else if (GetViewState() == ComputationDialog.ViewState.Success) {
                    await ComputationFormatter.CancelComputationAsync(GetComputation().ComputationId, this);
                }
            }
            StopIndicator();
            base.OnClosing(e);
        }
        /// <summary>
        /// Runs after the static openers have set their flags. A read-only dialog with no
        /// computation skips ApplyComputationState and calls ExecuteAsync, which advances from the
        /// default Overview state. Otherwise the computation passed in decides the view, or
        /// Overview if it is null, and edit mode jumps to the overview and success tabs.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            ShowItemInfo();
            if (HasInputSource()) {
                datasetInput.LoadItems();
            }
            if (IsReadOnly() && GetComputation() == null) {
                ExecuteAsync();
                return;
            }
            ApplyComputationState();
            if (IsEditMode()) {
                ShowWarningsTab();
            }
        }
        /// <summary>
        /// An update is taken if it is the same object as the current computation (a reference
        /// comparison) or if its causality id equals the key. This lets the first update after a
        /// start be accepted before the stored computation has been replaced.
        /// </summary>
        private void OnComputationUpdated(Morph.CSContracts.Computations.ComputationItem updated, string causalityId) {
            if (updated != GetComputation() && !string.Equals(causalityId, GetComputationKey())) {
                return;
            }
            SetComputation(updated);
            ApplyComputationState();
            // Only a Success with no warnings can auto-act. The checks run in order: a dataset
            // result opens when auto-start is on or a computation is replaced, then a URL result
            // opens when keep-open is on, then a workflow result closes when auto-close is on.
            // With warnings, the dialog stays open on the warnings tab.
            if (viewState == ComputationDialog.ViewState.Success) {
                if (!HasWarnings()) {
                    if (HasDatasetResult()) {
                        if (IsAutoStartChecked() || HasReplacedComputation()) {
                            OpenComputationAndClose(causalityId);
                            return;
                        }
                    }
                    if (HasUrlResult() && IsKeepOpenChecked()) {
                        OpenUrlAndClose();
                        return;
                    }
                    if (HasWorkflowResult() && IsAutoCloseChecked()) {
                        base.Close();
                        return;
                    }
                } else {
                    ShowWarningsTab();
                }
            }
        }
        /// <summary>
        /// Needs a non-null catalog item. It fills the header and passes the item to the overview
        /// parameter panel.
        /// </summary>
        private void ShowItemInfo() {
            iconImage.Source = IconLibrary.FindImage(GetCatalogItem().IconName);
            titleText.Text = GetCatalogItem().Name;
            descriptionText.Text = GetCatalogItem().Description;
            parameterPanel.SetCatalogItem(GetCatalogItem());
            parameterPanel.RefreshDisplay();
        }
        /// <summary>
        /// Selects the overview tab and the success result tab, where the warnings are listed.
        /// </summary>
        private void ShowWarningsTab() {
            mainTabs.SelectedItem = overviewTab;
            resultTabs.SelectedItem = successTab;
        }
        /// <summary>
        /// Recomputes every panel's visibility from viewState alone on each state change.
        /// RetrievingParameters matches none of the state conditions, so all state panels are
        /// hidden while parameters load. For example, Computing with a dataset result, no
        /// replacement and zero warnings shows resultGrid, computingPanel and autoStartToggle, and
        /// hides openPanel.
        /// </summary>
        private void UpdateLayoutForState() {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Overview, new System.Windows.UIElement[]{parameterPanel});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Parameters, new System.Windows.UIElement[]{parametersGrid});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Error, new System.Windows.UIElement[]{errorPanel});
            // The result grid is shared by Computing, Success, Failed and Canceled; Failed shows
            // resultTabs, which lives inside it, for the failed details.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(Morph.CSContracts.Util.HelperUtil.IsOneOf(viewState, new object[]{ComputationDialog.ViewState.Computing, ComputationDialog.ViewState.Success, ComputationDialog.ViewState.Failed, ComputationDialog.ViewState.Canceled}), new System.Windows.UIElement[]{resultGrid});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Computing, new System.Windows.UIElement[]{computingPanel});
            // The three toggles show only while computing and without warnings, because
            // OnComputationUpdated acts on them only at a warning-free success.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Computing && HasDatasetResult() && !HasReplacedComputation() && !HasWarnings(), new System.Windows.UIElement[]{autoStartToggle});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Computing && HasUrlResult() && !HasWarnings(), new System.Windows.UIElement[]{keepOpenToggle});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Computing && HasWorkflowResult() && !HasWarnings(), new System.Windows.UIElement[]{autoCloseToggle});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Success && HasDatasetResult(), new System.Windows.UIElement[]{openPanel});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Success && HasFileResult(), new System.Windows.UIElement[]{computationDetails});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Success && HasUrlResult(), new System.Windows.UIElement[]{openUrlButton});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Failed, new System.Windows.UIElement[]{resultTabs});
            // The failed parameter tab and the general parameters tab both depend on the item
            // having parameter names. The general tab ignores viewState.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(viewState == ComputationDialog.ViewState.Failed && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetCatalogItem().ParameterNames), new System.Windows.UIElement[]{parameterErrorTab});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetCatalogItem().ParameterNames), new System.Windows.UIElement[]{parametersTab});
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(HasWarnings(), new System.Windows.UIElement[]{warningNotice});
            // The status text is only set in the two states where statusLabel is visible. Workflow
            // items get different text in Overview.
            if (viewState == ComputationDialog.ViewState.Overview) {
                statusLabel.Text = Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(GetCatalogItem().ResultType) ? ResourceStrings.ResolveString(548651241) : ResourceStrings.ResolveString(548651256);
            } else if (viewState == ComputationDialog.ViewState.Parameters) {
                statusLabel.Text = ResourceStrings.ResolveString(548651167);
            }
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(Morph.CSContracts.Util.HelperUtil.IsOneOf(viewState, new object[]{ComputationDialog.ViewState.Overview, ComputationDialog.ViewState.Parameters}), new System.Windows.UIElement[]{statusLabel});
            // Cancel stays disabled unless a computation exists and the state is Computing.
            Morph.Wpf.Common.Utils.WpfUtil.EnableControls(IsComputing(), new System.Windows.UIElement[]{cancelButton});
        }
        private void RunButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            ExecuteAsync();
        }
        /// <summary>
        /// Each call moves one step. From Overview it advances to parameter entry, or starts
        /// directly for items without inputs. From Parameters it starts only when ValidateInputs
        /// passes. In any other state the call is ignored. AdvanceAsync is async void, so it is not
        /// awaited.
        /// </summary>
        protected async void ExecuteAsync() {
            if (GetViewState() == ComputationDialog.ViewState.Overview) {
                AdvanceAsync();
                return;
            }
            if (GetViewState() == ComputationDialog.ViewState.Parameters && ValidateInputs()) {
                await PrepareInputsAsync(parameterInput.GetParameterValues(), parameterInput.GetParameters());
            }
        }
        /// <summary>
        /// Items that have no parameters, no database query and no input dataset skip the
        /// Parameters view and start at once with null values and definitions. Query-only or
        /// dataset-only items use an empty parameter array and make no server call for it.
        /// </summary>
        protected virtual async void AdvanceAsync() {
            if (GetCatalogItem().HasParameters || GetCatalogItem().IsDatabaseQuery || GetCatalogItem().AcceptsInputDataset) {
                SetViewState(ComputationDialog.ViewState.RetrievingParameters);
                Morph.CSContracts.Parameters.ParameterBase[] empty = System.Array.Empty<Morph.CSContracts.Parameters.ParameterBase>();
                System.Tuple<Morph.CSContracts.Parameters.ParameterBase[], bool> ret = new System.Tuple<Morph.CSContracts.Parameters.ParameterBase[], bool>(empty, false);
                if (GetCatalogItem().HasParameters) {
                    ret = await GetEntityParametersAsync(GetCatalogItem().Id);
                }
                // Item2 true means the fetch failed and GetEntityParametersAsync has already shown
                // the error, so nothing more is done.
                if (ret.Item2 == false) {
                    // An item that declares parameters but receives none from the server is
                    // treated as an error instead of showing an empty form.
                    if (GetCatalogItem().HasParameters && Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)ret.Item1)) {
                        ShowError(ResourceStrings.ResolveString(548651645));
                    } else {
                        // assign pre-specified parameter values to their parameter
                        if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetParameterValues()) == false) {
                            System.Collections.Generic.KeyValuePair<string, string>[] presets = GetParameterValues();
                            for (int i = 0; i < presets.Length; i++) {
                                System.Collections.Generic.KeyValuePair<string, string> pre = presets[i];
                                // SingleOrDefault throws if two fetched parameters share the
                                // preset's name.
                                Morph.CSContracts.Parameters.ParameterBase found = System.Linq.Enumerable.SingleOrDefault(ret.Item1, x => x.Name == pre.Key);
                                if (found != null) {
                                    found.Value = pre.Value;
                                } else {
                                    // An unknown preset name stops at once. Presets assigned
                                    // before it keep their values, but the Parameters view is
                                    // never shown.
                                    ShowError(ResourceStrings.ResolveString(548651791) + pre.Key + ResourceStrings.ResolveString(548651741));
                                    return;
                                }
                            }
                        }
                        // display the parameters to the form
                        parameterInput.Load(ret.Item1, GetCatalogItem().Query, true);
                        // if the item accepts a data input, display the input selection widget on the parameters tab as well
                        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetCatalogItem().AcceptsInputDataset, new System.Windows.UIElement[]{datasetInput});
                        // Set last, after the form is loaded, so the Parameters layout appears
                        // already filled.
                        SetViewState(ComputationDialog.ViewState.Parameters);
                    }
                }
            } else {
                await PrepareInputsAsync(null, null);
            }
        }
        /// <summary>
        /// Returns to the overview without clearing the parameter form. A later ExecuteAsync
        /// fetches and reloads it.
        /// </summary>
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            SetViewState(ComputationDialog.ViewState.Overview);
        }
        /// <summary>
        /// Needs a current computation. The dialog closes only after the cancel call returns.
        /// </summary>
        private async void DismissButton_Click(object sender, System.EventArgs e) {
            await ComputationFormatter.CancelComputationAsync(GetComputation().ComputationId, this);
            Close();
        }
        private void OpenButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Passes the dialog's own key as the causality id, the same value OnComputationUpdated
            // matches against.
            OpenComputationAndClose(GetComputationKey());
        }
        private void OpenUrlButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            OpenUrlAndClose();
        }
        /// <summary>
        /// The dialog closes before the related item opens. The open call is not awaited.
        /// </summary>
        private void RelatedItem_Click(object sender, Morph.CSContracts.ObjectEventArgs<Morph.CSContracts.Catalog.CatalogRelatedItemInfo> e) {
            base.Close();
            MainTabsControl.OpenItemByIdAsync(e.Object.Id);
        }
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            base.Close();
        }
        /// <summary>
        /// Editors are validated only for items with parameters or a query. The dataset picker is
        /// checked only when the item accepts a dataset. An item with neither always passes.
        /// </summary>
        private bool ValidateInputs() {
            if (GetCatalogItem().HasParameters || GetCatalogItem().IsDatabaseQuery) {
                if (parameterInput.ValidateEditors(null) == false) {
                    return false;
                }
            }
            if (GetCatalogItem().AcceptsInputDataset && datasetInput.IsValid() == false) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// values and parameters are both null when an item has no inputs. The statusLabel is
        /// disabled and a flag is held for the whole run, both reset in finally, so a double click
        /// cannot start twice; a Computing state also returns early.
        /// </summary>
        protected async System.Threading.Tasks.Task PrepareInputsAsync(System.Collections.Generic.KeyValuePair<string, string>[] values, Morph.CSContracts.Parameters.ParameterCollection parameters) {
            if (GetViewState() == ComputationDialog.ViewState.Computing || preparingInputs) {
                return;
            }
            preparingInputs = true;
            try {
                try {
                    Morph.Wpf.Common.Utils.WpfUtil.EnableControls(false, new System.Windows.UIElement[]{statusLabel});
                    Morph.CSContracts.Queries.Query customQuery = null;
                    // The item's query is sent as a custom query only when it has one and the user
                    // changed the parameter editors. Otherwise null goes to WithCustomQuery.
                    if (GetCatalogItem().Query != null && parameterInput.HasChanges()) {
                        customQuery = GetCatalogItem().Query;
                    }
                    // A dataset counts as supplied when the default source is chosen or a path has
                    // been typed, and only for items that accept one.
                    bool hasInputDataset = GetCatalogItem().AcceptsInputDataset && (datasetInput.IsDefaultSourceSelected() || !string.IsNullOrEmpty(datasetInput.GetPathText()));
                    bool hasFileUploads = !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)parameters) && System.Linq.Enumerable.Any(System.Linq.Enumerable.OfType<Morph.CSContracts.Parameters.FileUploadsParameter>(parameters));
                    Morph.DataDrivers.MorphServer.IServerConnection connection = null;
                    // Both flags are already computed, so the non-short-circuit operator changes
                    // nothing. One connection serves the ticket and the uploads, and it stays null
                    // when neither is needed, because no later step uses it then.
                    if (hasInputDataset | hasFileUploads) {
                        connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), System.Threading.CancellationToken.None);
                    }
                    string datasetTicket = string.Empty;
                    if (hasInputDataset) {
                        Microsoft.FSharp.Core.FSharpResult<Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogInputDatasetTicketDto, System.Exception> ticketResult;
                        // Three ways to get a ticket. The default source uses the result name if
                        // set, otherwise the space file path. The custom source uploads a local
                        // file. Any other choice treats the typed path as a space file.
                        if (datasetInput.IsDefaultSourceSelected()) {
                            if (!string.IsNullOrEmpty(GetResultInputName())) {
                                ticketResult = await connection.ApiClient.CreateCatalogInputDatasetFromResultAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, GetResultInputName(), null, System.Threading.CancellationToken.None);
                            } else {
                                ticketResult = await connection.ApiClient.CreateCatalogInputDatasetFromSpaceFileAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, GetSpaceFilePath(), System.Threading.CancellationToken.None);
                            }
                        } else if (datasetInput.IsCustomSourceSelected()) {
                            ShowUploadIndicator();
                            // The stream is disposed after the upload. HideIndicator here runs
                            // only on success; on failure the catch below hides the indicator.
                            await using (System.IO.FileStream source = System.IO.File.OpenRead(datasetInput.GetPathText())) {
                                ticketResult = await connection.ApiClient.UploadCatalogInputDatasetAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, source, System.IO.Path.GetFileName(datasetInput.GetPathText()), System.Threading.CancellationToken.None);
                                HideIndicator();
                            }
                        } else {
                            ticketResult = await connection.ApiClient.CreateCatalogInputDatasetFromSpaceFileAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, datasetInput.GetPathText(), System.Threading.CancellationToken.None);
                        }
                        // A failed result is rethrown so the shared catch shows it in the error
                        // panel and the start is abandoned.
                        if (ticketResult.IsError) {
                            throw ticketResult.ErrorValue;
                        }
                        // The ticket can be null when the result value is null. The empty-string
                        // default holds only when no dataset was requested.
                        datasetTicket = ticketResult.ResultValue?.Ticket;
                    }
                    string uploadContextId = string.Empty;
                    if (hasFileUploads) {
                        ShowPreparingIndicator();
                        // The upload context is tied to this catalog item's id. Its slots are then
                        // matched one per FileUploadsParameter by ParameterName, and a missing or
                        // duplicated slot throws.
                        Microsoft.FSharp.Core.FSharpResult<Morph.DataDrivers.ExtendedMorphSdk.Model.FileUploadContext, System.Exception> contextResult = await connection.ApiClient.FileUploadCreateContextAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, new Morph.DataDrivers.ExtendedMorphSdk.Model.UploadConsumerDefinition {
                                TargetType = Morph.DataDrivers.ExtendedMorphSdk.Model.UploadConsumerDefinition.ConsumerTypes.CatalogItem,
                                CatalogEntityId = GetCatalogItem().Id.ToString()
                            }, System.Threading.CancellationToken.None);
                        if (contextResult.IsError) {
                            throw contextResult.ErrorValue;
                        }
                        Morph.DataDrivers.ExtendedMorphSdk.Model.FileUploadContext fileUploadContext = contextResult.ResultValue;
                        uploadContextId = fileUploadContext.Id;
                        foreach (Morph.CSContracts.Parameters.FileUploadsParameter upp in System.Linq.Enumerable.OfType<Morph.CSContracts.Parameters.FileUploadsParameter>(parameters)) {
                            Morph.DataDrivers.ExtendedMorphSdk.Model.FileUploadSlot slot = System.Linq.Enumerable.SingleOrDefault(fileUploadContext.Slots.Values, v => v.ParameterName == upp.Name);
                            if (slot == null) {
                                throw new System.Exception(ResourceStrings.ResolveString(548651460) + upp.Name + ResourceStrings.ResolveString(548617795));
                            }
                            var uploadedFiles = new System.Collections.Generic.List<Morph.DataDrivers.ExtendedMorphSdk.Model.UploadedFile>();
                            // A missing or zero limit means no limit on that side. For example,
                            // MinFileCount 2 with one file throws, while MaxFileCount 0 allows any
                            // number of files.
                            if (slot.MinFileCount.HasValue && slot.MinFileCount.Value > 0 && upp.Files.Count < slot.MinFileCount) {
                                throw new System.Exception(ResourceStrings.ResolveString(548651416) + slot.MinFileCount + ResourceStrings.ResolveString(548651400) + upp.Name + ResourceStrings.ResolveString(548617795));
                            }
                            if (slot.MaxFileCount.HasValue && slot.MaxFileCount.Value > 0 && upp.Files.Count > slot.MaxFileCount) {
                                throw new System.Exception(ResourceStrings.ResolveString(548651359) + slot.MaxFileCount + ResourceStrings.ResolveString(548651339) + upp.Name + ResourceStrings.ResolveString(548617795));
                            }
                            foreach (Morph.CSContracts.Parameters.UploadedFileInfo uploadFileInfo in upp.Files) {
                                using (System.IO.FileStream uploadFileStream = System.IO.File.OpenRead(uploadFileInfo.FullName)) {
                                    // Integer division rounds down. A 2,047-byte file counts as 1
                                    // KB and passes a MaxFileSizeKB of 1. The check runs before
                                    // that file is sent, but files uploaded earlier in the context
                                    // stay uploaded.
                                    long fileSizeKb = uploadFileStream.Length / 1024L;
                                    if (slot.MaxFileSizeKB.HasValue && fileSizeKb > slot.MaxFileSizeKB.Value) {
                                        throw new System.Exception(ResourceStrings.ResolveString(548651295) + uploadFileInfo.FullName + ResourceStrings.ResolveString(548651283) + slot.MaxFileSizeKB + ResourceStrings.ResolveString(548651305));
                                    }
                                    Microsoft.FSharp.Core.FSharpResult<Morph.DataDrivers.ExtendedMorphSdk.Model.UploadedFile, System.Exception> op = await connection.ApiClient.FileUploadAddFileAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, fileUploadContext.Id, slot.Id, uploadFileStream, System.IO.Path.GetFileName(uploadFileInfo.FullName), System.Threading.CancellationToken.None);
                                    // A failed upload aborts the start; the collected list is
                                    // not used after the loop.
                                    if (op.IsError) {
                                        throw op.ErrorValue;
                                    }
                                    uploadedFiles.Add(op.ResultValue);
                                }
                            }
                        }
                        HideIndicator();
                    }
                    // The busy cursor covers only the start request, not the uploads before it.
                    using (BusyCursorScope.Begin()) {
                        Morph.CSContracts.Computations.ComputationItem started = await StartComputationAsync(values, customQuery, datasetTicket, uploadContextId);
                        SetComputation(started);
                    }
                    // The state of the returned computation decides the new view. After this, the
                    // submitted values replace the computation's Parameters so both parameter
                    // views can load them with their definitions.
                    ApplyComputationState();
                    GetComputation().Parameters = values;
                    parameterValuesView.Load(GetComputation().Parameters, parameters, true);
                    resultParameterValues.Load(GetComputation().Parameters, parameters, true);
                    UpdateMessages();
                } catch (System.Exception ex) {
                    HideIndicator();
                    ShowError(ex);
                }
            } finally {
                preparingInputs = false;
                Morph.Wpf.Common.Utils.WpfUtil.EnableControls(true, new System.Windows.UIElement[]{statusLabel});
            }
        }
        /// <summary>
        /// Builds the options fluently. The dataset ticket is applied only for items that accept a
        /// dataset, even if it is empty. The key is switched to the options' causality id before
        /// StartItem, so updates raised during the start already match in OnComputationUpdated.
        /// Being virtual, it can be overridden.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<Morph.CSContracts.Computations.ComputationItem> StartComputationAsync(System.Collections.Generic.KeyValuePair<string, string>[] values, Morph.CSContracts.Queries.Query customQuery, string datasetTicket, string uploadContextId) {
            Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions options = Morph.DataDrivers.ExtendedMorphSdk.ComputationStartOptions.FromParameters(values).WithCustomQuery(customQuery).ReplaceComputation(GetReplacedComputationId()).RetrieveExtInfoOnFinish().WithAssetResultType(GetCatalogItem().ResultType);
            if (GetCatalogItem().AcceptsInputDataset) {
                options.WithInputDatasetTicket(datasetTicket);
            }
            if (!string.IsNullOrEmpty(uploadContextId)) {
                options.UploadContextId = uploadContextId;
            }
            SetComputationKey(options.CausalityId);
            GetStatusCallback()?.Invoke(GetComputationKey());
            return await ServerLinkHub.GetComputationMonitor().StartItem(GetCatalogItem().Id, options, System.Threading.CancellationToken.None);
        }
        /// <summary>
        /// Does nothing unless a computation exists and the state is Computing. On success the view
        /// becomes Canceled, the computation is cleared and a notice is appended; the notice
        /// survives because UpdateMessages returns early without a computation. On failure an
        /// exception dialog is shown and the state is left as it was.
        /// </summary>
        private async System.Threading.Tasks.Task CancelComputationAsync() {
            if (!IsComputing()) {
                return;
            }
            try {
                await ServerLinkHub.GetComputationMonitor().CancelOrDismissComputation(computation.ComputationId, System.Threading.CancellationToken.None);
                SetViewState(ComputationDialog.ViewState.Canceled);
                SetComputation(null);
                AppendMessage(ResourceStrings.ResolveString(548651229));
            } catch (System.Exception ex) {
                ExceptionDialog.ShowException(ex, this);
            }
        }
        /// <summary>
        /// Item2 is a failure flag. It is false with the fetched array on success, and true with a
        /// null array after the error has been shown. The indicator is hidden on both paths, and a
        /// connection is obtained on each call.
        /// </summary>
        protected async System.Threading.Tasks.Task<System.Tuple<Morph.CSContracts.Parameters.ParameterBase[], bool>> GetEntityParametersAsync(System.Guid catalogItemId) {
            try {
                ShowParameterLoadingIndicator();
                using (BusyCursorScope.Begin()) {
                    Morph.DataDrivers.MorphServer.IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), System.Threading.CancellationToken.None);
                    Microsoft.FSharp.Core.FSharpResult<Morph.CSContracts.Parameters.ParameterBase[], System.Exception> result = await connection.ApiClient.CatalogGetEntityParametersAsync(connection.ApiSession, ServerLinkManager.GetSelectedServerLink().SelectedSpaceName, catalogItemId, System.Threading.CancellationToken.None, true);
                    if (result.IsOk) {
                        HideIndicator();
                        return new System.Tuple<Morph.CSContracts.Parameters.ParameterBase[], bool>(result.ResultValue, false);
                    }
                    if (result.IsError) {
                        throw result.ErrorValue;
                    }
                }
                return null;
            } catch (System.Exception ex) {
                HideIndicator();
                ShowError(ex);
                return new System.Tuple<Morph.CSContracts.Parameters.ParameterBase[], bool>(null, true);
            }
        }
        /// <summary>
        /// Both conditions are needed: CancelComputationAsync sets Canceled before it clears the
        /// computation.
        /// </summary>
        private bool IsComputing() {
            return GetComputation() != null && viewState == ComputationDialog.ViewState.Computing;
        }
        /// <summary>
        /// The computation is canceled through the formatter and the dialog closes only when
        /// opening the URL reports success. Otherwise the dialog stays open.
        /// </summary>
        private async void OpenUrlAndClose() {
            if (GetComputation() == null) {
                return;
            }
            if (await CatalogOperations.OpenComputedUrlAsync(GetComputation(), this)) {
                await ComputationFormatter.CancelComputationAsync(GetComputation().ComputationId, this);
                Close();
            }
        }
        /// <summary>
        /// Passes the computation and causality id to the explorer before closing.
        /// </summary>
        private void OpenComputationAndClose(string causalityId) {
            Morph.Global.ExplorerAppControl.OpenComputation(GetComputation(), causalityId);
            base.Close();
        }
        /// <summary>
        /// Closes even when canceling failed, because CancelComputationAsync shows its own
        /// exception dialog and does not throw.
        /// </summary>
        private async void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            await CancelComputationAsync();
            Close();
        }
        /// <summary>
        /// Ends each line with the resource line terminator that UpdateMessages also uses.
        /// </summary>
        private void AppendMessage(string message) {
            outputTextBox.AppendText(message + ResourceStrings.ResolveString(548604065));
        }
        /// <summary>
        /// Maps the state type to a view. Failed also fills the error list, warnings and both
        /// parameter views, and selects the errors tab. The three success types map to Success, and
        /// Starting or Running map to Computing. Any other state type leaves the view state
        /// unchanged, although messages and warnings are still refreshed.
        /// </summary>
        private void ApplyComputationState() {
            if (GetComputation() == null) {
                SetViewState(ComputationDialog.ViewState.Overview);
                return;
            }
            Morph.CSContracts.Computations.FailedComputationState failed = GetComputation().State as Morph.CSContracts.Computations.FailedComputationState;
            if (failed != null) {
                SetViewState(ComputationDialog.ViewState.Failed);
                errorList.SetErrors(failed.Errors);
                warningsView.SetWarnings(GetComputation().Warnings);
                parameterValuesView.LoadEntries(GetComputation().Parameters);
                resultParameterValues.LoadEntries(GetComputation().Parameters);
                resultTabs.SelectedItem = errorsTab;
            } else if (GetComputation().State is Morph.CSContracts.Computations.DatasetSuccessComputationState || GetComputation().State is Morph.CSContracts.Computations.ScalarSuccessComputationState || GetComputation().State is Morph.CSContracts.Computations.EmptySuccessComputationState) {
                SetViewState(ComputationDialog.ViewState.Success);
            } else if (GetComputation().State is Morph.CSContracts.Computations.StartingComputationState || GetComputation().State is Morph.CSContracts.Computations.RunningComputationState) {
                SetViewState(ComputationDialog.ViewState.Computing);
            }
            UpdateMessages();
            warningsList.SetWarnings(GetComputation().Warnings);
        }
        /// <summary>
        /// Rebuilds the whole output from scratch on each update: a started line, one line per
        /// status, then at most one finished line chosen by state. A running computation gets no
        /// finished line. A scalar success is worded differently for workflow items.
        /// </summary>
        private void UpdateMessages() {
            if (GetComputation() == null) {
                return;
            }
            outputTextBox.Clear();
            outputTextBox.AppendText(ComputationFormatter.FormatStartedLabel(GetComputation(), ResourceStrings.ResolveString(548651155), ResourceStrings.ResolveString(548604065)));
            if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty((System.Collections.IList)GetComputation().Statuses)) {
                foreach (Morph.CSContracts.Computations.ComputationStatus status in GetComputation().Statuses) {
                    outputTextBox.AppendText(status.Message + ResourceStrings.ResolveString(548604065));
                }
            }
            if (GetComputation().State is Morph.CSContracts.Computations.FailedComputationState) {
                AppendMessage(ComputationFormatter.FormatFinishedLabel(GetComputation(), ResourceStrings.ResolveString(548651193), ResourceStrings.ResolveString(548617795)));
            } else if (GetComputation().State is Morph.CSContracts.Computations.DatasetSuccessComputationState) {
                AppendMessage(ComputationFormatter.FormatFinishedLabel(GetComputation(), ResourceStrings.ResolveString(548651168), ResourceStrings.ResolveString(548651127)));
            } else if (GetComputation().State is Morph.CSContracts.Computations.ScalarSuccessComputationState) {
                if (GetCatalogItem().ResultType == Morph.CSContracts.Catalog.CatalogResultType.Workflow) {
                    AppendMessage(ComputationFormatter.FormatFinishedLabel(GetComputation(), ResourceStrings.ResolveString(548651168), ResourceStrings.ResolveString(548651022)));
                } else {
                    AppendMessage(ComputationFormatter.FormatFinishedLabel(GetComputation(), ResourceStrings.ResolveString(548651168), ResourceStrings.ResolveString(548651044)));
                }
            } else if (GetComputation().State is Morph.CSContracts.Computations.EmptySuccessComputationState) {
                AppendMessage(ComputationFormatter.FormatFinishedLabel(GetComputation(), ResourceStrings.ResolveString(548651168), ResourceStrings.ResolveString(548617795)));
            }
            outputTextBox.ScrollToEnd();
        }
        /// <summary>
        /// Both ShowError overloads fill errorPanel before switching to Error, so the layout update
        /// reveals a panel already filled.
        /// </summary>
        protected void ShowError(string message) {
            errorPanel.Text = message;
            SetViewState(ComputationDialog.ViewState.Error);
        }
        protected void ShowError(System.Exception exception) {
            errorPanel.ShowError(exception, null, string.Empty);
            SetViewState(ComputationDialog.ViewState.Error);
        }
        /// <summary>
        /// Reads the toggle's nullable IsChecked. RestoreSettings gives each toggle a definite bool
        /// during initialization.
        /// </summary>
        private bool IsAutoStartChecked() {
            return autoStartToggle.IsChecked.Value;
        }
        private void SetAutoStartChecked(bool value) {
            autoStartToggle.IsChecked = value;
        }
        private bool IsKeepOpenChecked() {
            return keepOpenToggle.IsChecked.Value;
        }
        private void SetKeepOpenChecked(bool value) {
            keepOpenToggle.IsChecked = value;
        }
        private bool IsAutoCloseChecked() {
            return autoCloseToggle.IsChecked.Value;
        }
        private void SetAutoCloseChecked(bool value) {
            autoCloseToggle.IsChecked = value;
        }
        /// <summary>
        /// The result-kind checks read the event source's result type, not the catalog item's
        /// ResultType. That is why they are all false before any computation exists.
        /// </summary>
        private bool HasDatasetResult() {
            return GetEventSource() != null && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsDataset(GetEventSource().CatalogItemResultType);
        }
        private bool HasUrlResult() {
            return GetEventSource() != null && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsUrl(GetEventSource().CatalogItemResultType);
        }
        private bool HasFileResult() {
            return GetEventSource() != null && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsFile(GetEventSource().CatalogItemResultType);
        }
        private bool HasWorkflowResult() {
            return GetEventSource() != null && Morph.CSContracts.Catalog.Results.CatalogResultBase.IsWorkflow(GetEventSource().CatalogItemResultType);
        }
        /// <summary>
        /// False when there is no computation, so layout and auto-actions act as if there were no
        /// warnings.
        /// </summary>
        private bool HasWarnings() {
            return GetComputation() != null && GetComputation().TotalWarnings > 0;
        }
        public Morph.CSContracts.Catalog.CatalogItem GetCatalogItem() {
            return catalogItem;
        }
        /// <summary>
        /// Also passes the item to the details view, which is why it must run before SetComputation
        /// in the constructor.
        /// </summary>
        public void SetCatalogItem(Morph.CSContracts.Catalog.CatalogItem item) {
            catalogItem = item;
            computationDetails.SetCatalogItem(catalogItem);
        }
        public Morph.CSContracts.Computations.ComputationItem GetComputation() {
            return computation;
        }
        /// <summary>
        /// Keeps the details view in sync. A null value clears the computation but leaves the
        /// parameter value view showing its last entries.
        /// </summary>
        public void SetComputation(Morph.CSContracts.Computations.ComputationItem value) {
            computation = value;
            computationDetails.SetComputation(value);
            if (computation != null) {
                parameterValuesView.LoadEntries(computation.Parameters);
            }
        }
        protected ComputationDialog.ViewState GetViewState() {
            return viewState;
        }
        /// <summary>
        /// The only place viewState changes, so every change relays out the panels.
        /// </summary>
        protected void SetViewState(ComputationDialog.ViewState value) {
            viewState = value;
            UpdateLayoutForState();
        }
        /// <summary>
        /// Shows the loading indicator through the shared busy indicator with a delay of 50. The
        /// upload and preparing indicators below use the same control, and HideIndicator hides
        /// whichever is showing.
        /// </summary>
        public void ShowParameterLoadingIndicator() {
            busyIndicator.ShowAfterDelay(ResourceStrings.ResolveString(548653044), 50, null, null);
        }
        /// <summary>
        /// Uses a longer delay (200) than the other indicators and passes parameterInput and
        /// datasetInput to the busy indicator.
        /// </summary>
        public void ShowUploadIndicator() {
            busyIndicator.ShowAfterDelay(ResourceStrings.ResolveString(548652952), 200, new System.Windows.UIElement[]{
                        parameterInput,
                        datasetInput
                    }, null);
        }
        public void ShowPreparingIndicator() {
            busyIndicator.ShowAfterDelay(ResourceStrings.ResolveString(548652983), 50, null, null);
        }
        /// <summary>
        /// Relays out after hiding, so panels the indicator covered reflect the current state.
        /// </summary>
        public void HideIndicator() {
            busyIndicator.Hide(true);
            UpdateLayoutForState();
        }
        /// <summary>
        /// Cancels an indicator still waiting out its delay, so it cannot appear after the dialog
        /// closes.
        /// </summary>
        public void StopIndicator() {
            busyIndicator.CancelPending();
        }
        /// <summary>
        /// Reads the same settings keys that SaveSettings writes. The three toggle choices
        /// therefore carry over from one dialog to the next.
        /// </summary>
        private void RestoreSettings() {
            Morph.Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetComputationDialogSettings().GetWindowPlacement());
            parameterPanel.SetFieldsText(Morph.Global.Configuration.CatalogConfiguration.GetComputationDialogSettings().GetFieldsText());
            SetAutoStartChecked(Morph.Global.Configuration.CatalogConfiguration.GetOpenResultOnSuccess());
            SetKeepOpenChecked(Morph.Global.Configuration.CatalogConfiguration.GetOpenUrlOnSuccess());
            SetAutoCloseChecked(Morph.Global.Configuration.CatalogConfiguration.GetCloseOnSuccess());
        }
        /// <summary>
        /// Called from OnClosing, so the toggle and field choices persist however the dialog was
        /// closed.
        /// </summary>
        private void SaveSettings() {
            Morph.Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.CatalogConfiguration.GetComputationDialogSettings().GetWindowPlacement());
            Morph.Global.Configuration.CatalogConfiguration.GetComputationDialogSettings().SetFieldsText(parameterPanel.GetFieldsText());
            Morph.Global.Configuration.CatalogConfiguration.SetOpenResultOnSuccess(IsAutoStartChecked());
            Morph.Global.Configuration.CatalogConfiguration.SetOpenUrlOnSuccess(IsKeepOpenChecked());
            Morph.Global.Configuration.CatalogConfiguration.SetCloseOnSuccess(IsAutoCloseChecked());
        }
        public System.Action<string> GetStatusCallback() {
            return statusCallback;
        }
        public void SetStatusCallback(System.Action<string> value) {
            statusCallback = value;
        }
        /// <summary>
        /// The flags are set after construction but before ShowDialog, which blocks until the
        /// dialog closes. A true startImmediately with a null computation starts the run as soon as
        /// the window loads.
        /// </summary>
        public static void OpenComputationDialog(Morph.CSContracts.Catalog.CatalogItem item, Morph.CSContracts.Computations.ComputationItem computationItem, bool startImmediately, string replacedId, System.Collections.Generic.KeyValuePair<string, string>[] values, System.Action<string> callback, System.Windows.Window owner) {
            ComputationDialog dialog = new ComputationDialog(item, computationItem);
            dialog.SetReadOnly(startImmediately);
            dialog.SetReplacedComputationId(replacedId);
            dialog.SetParameterValues(values);
            dialog.SetStatusCallback(callback);
            dialog.Owner = owner;
            dialog.ShowDialog();
        }
        /// <summary>
        /// Only edit mode is set, so nothing starts automatically. Window_Loaded applies the given
        /// computation's state and then shows the warnings tab.
        /// </summary>
        public static void OpenEditDialog(Morph.CSContracts.Catalog.CatalogItem item, Morph.CSContracts.Computations.ComputationItem computationItem, System.Windows.Window owner) {
            ComputationDialog dialog = new ComputationDialog(item, computationItem);
            dialog.SetEditMode(true);
            dialog.Owner = owner;
            dialog.ShowDialog();
        }
        /// <summary>
        /// RetrievingParameters is the only state in which no state-specific panel is visible.
        /// Canceled shares the result grid with Computing, Success and Failed.
        /// </summary>
        protected enum ViewState {
            Overview = 0,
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
