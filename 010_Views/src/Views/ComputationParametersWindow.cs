/*
 * A modal WPF dialog that reads a project file, lets the user edit its start module's parameters
 * and starts a computation through the server link's computation monitor. It then follows that run
 * through computing, success, failure or cancel. The `state` field decides which panels are
 * visible, and every SetState call reruns UpdateVisibility. Progress arrives through the monitor's
 * ComputationUpdated event, which the constructor subscribes to and OnClosing removes. Each
 * accepted update replaces the held ComputationItem and rebuilds the state, log and warnings.
 * Callers use ShowEditDialog or ShowParametersDialog, which set their flags before ShowDialog so
 * that Window_Loaded sees them.
 */
namespace Views {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Computations;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.ExtendedMorphSdk;
    using static Morph.Global;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;
    using Morph.Wpf.Common.Utils;

    internal sealed partial class ComputationParametersWindow : DialogWindowBase {
        /// <summary>
        /// When set and no computation was passed in, Window_Loaded starts a run at once with the
        /// loaded parameter values, without waiting for the user.
        /// </summary>
        private bool readOnly;
        /// <summary>
        /// Set by ShowParametersDialog; on load the warnings tabs are brought to the front.
        /// </summary>
        private bool promptOnly;
        /// <summary>
        /// Name/value pairs written over the loaded parameters in LoadParameters, but only when a
        /// replaced computation id is also set.
        /// </summary>
        private KeyValuePair<string, string>[] presetValues;
        private Project project;
        private ComputationItem computation;
        private ComputationState state;
        private Action<string> resultCallback;
        /// <summary>
        /// Starts as a fresh GUID and is replaced by the start options' id when a run begins.
        /// OnComputationUpdated also accepts events carrying this id, so updates for a just-started
        /// run are caught even when they arrive with an item that is not the stored reference.
        /// </summary>
        private string causalityId = Guid.NewGuid().ToString();
        /// <summary>
        /// Empty means no replacement. When set, it is passed to ReplaceComputation at start, and a
        /// warning-free success opens the result whatever the toggle says.
        /// </summary>
        private string replacedComputationId = string.Empty;
        private string projectPath = string.Empty;
        /// <summary>
        /// Blocks a second start while StartProject is still pending, because `state` stays
        /// Parameters until the started item comes back.
        /// </summary>
        private bool starting;

        public ComputationParametersWindow() {
            InitializeComponent();
        }

        public ComputationParametersWindow(string projectPath, ComputationItem computation) : this() {
            SetProjectPath(projectPath);
            SetComputation(computation);
            // Paired with the removal in OnClosing; without that removal the monitor would keep
            // calling this window after it closes.
            ServerLinkHub.GetComputationMonitor().ComputationUpdated += OnComputationUpdated;
        }

        public ProjectFileEventSource GetEventSource() {
            return GetComputation()?.EventSource as ProjectFileEventSource;
        }

        protected string GetCausalityId() {
            return causalityId;
        }

        protected void SetCausalityId(string value) {
            causalityId = value;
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

        public bool IsPromptOnly() {
            return promptOnly;
        }

        private void SetPromptOnly(bool value) {
            promptOnly = value;
        }

        public bool HasReplacedComputation() {
            return !string.IsNullOrEmpty(GetReplacedComputationId());
        }

        public KeyValuePair<string, string>[] GetPresetValues() {
            return presetValues;
        }

        private void SetPresetValues(KeyValuePair<string, string>[] value) {
            presetValues = value;
        }

        public string GetProjectPath() {
            return projectPath;
        }

        public void SetProjectPath(string value) {
            projectPath = value;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing lets the placement read by LoadSettings take effect instead of being
            // recomputed from the content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            LoadSettings();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
                e.Handled = true;
            } else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GetState() == ComputationState.Parameters) {
                RunComputation();
            }
            // Reached for every key, including Escape after the window has been closed.
            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e) {
            SaveSettings();
            ServerLinkHub.GetComputationMonitor().ComputationUpdated -= OnComputationUpdated;
            base.OnClosing(e);
        }

        /// <summary>
        /// LoadProject leaves the state at Parameters or Error, and an error stops the rest of
        /// loading.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            LoadProject();
            if (state == ComputationState.Error) {
                return;
            }
            // With read-only and no existing computation, RunComputation finds state Parameters
            // and starts at once if the editors validate.
            if (IsReadOnly() && GetComputation() == null) {
                RunComputation();
                return;
            }
            // A null computation leaves the dialog in Parameters; otherwise the view reflects the
            // given item.
            UpdateFromComputation();
            if (IsPromptOnly()) {
                SelectWarningsTabs();
            }
        }

        private void OnComputationUpdated(ComputationItem item, string id) {
            // Accepts the event if it is the very object held or if its id equals the causality
            // id; all other computations' events are ignored.
            if (!ReferenceEquals(item, GetComputation()) && !string.Equals(id, GetCausalityId())) {
                return;
            }
            SetComputation(item);
            UpdateFromComputation();
            // A clean success closes the dialog into the result when the toggle is checked or a
            // computation is being replaced. A success with warnings keeps the dialog open on the
            // warnings tab.
            if (state == ComputationState.Success) {
                if (!HasWarnings()) {
                    if (IsCloseOnSuccessChecked() || HasReplacedComputation()) {
                        OpenResult(id);
                        return;
                    }
                } else {
                    SelectWarningsTabs();
                }
            }
        }

        private void LoadProject() {
            try {
                // Any exception from loading the image, reading the project or loading parameters
                // switches the dialog to its Error view.
                logoImage.Source = ImageLoader.GetImage(StringTable.GetString(548581740));
                project = new Project();
                project.ReadFile(GetProjectPath(), false);
                fileNameText.Text = project.FileNameWithExtension;
                folderText.Text = project.FolderPath;
                LoadParameters();
                // LoadParameters may already have set Error for an unknown preset name, and this
                // check keeps that error visible.
                if (state != ComputationState.Error) {
                    SetState(ComputationState.Parameters);
                }
            } catch (Exception ex) {
                ShowError(ex);
            }
        }

        private void LoadParameters() {
            // Null when the project has no start module, and the panel is then loaded with null.
            ParameterCollection parameters = project.StartModule?.Parameters.Clone();
            // Presets apply only when replacing and the list is non-empty. The first unknown name
            // shows an error and stops, so earlier pairs stay applied. For example, with presets
            // a=1, x=2, b=3 and no parameter x, a is set, the error is shown and b is never
            // applied.
            if (parameters != null && HasReplacedComputation() && !CollectionUtil.IsListNullOrEmpty((IList)GetPresetValues())) {
                foreach (KeyValuePair<string, string> pair in GetPresetValues()) {
                    ParameterBase parameter = parameters.FindByName(pair.Key);
                    if (parameter != null) {
                        parameter.Value = pair.Value;
                    } else {
                        ShowError(StringTable.GetString(548651791) + pair.Key + StringTable.GetString(548497418));
                        break;
                    }
                }
            }
            parameterPanel.Load(parameters, null, false);
        }

        private void SelectWarningsTabs() {
            resultTabs.SelectedItem = warningsTab;
            failureTabs.SelectedItem = failedWarningsTab;
        }

        /// <summary>
        /// All visibility is derived here from `state`, the held computation and the project, so it
        /// must be rerun after any of them change. The close-on-success toggle appears only while
        /// computing with no replacement and no warnings, the only case where OnComputationUpdated
        /// consults it.
        /// </summary>
        private void UpdateVisibility() {
            WpfUtil.SetVisibility(state == ComputationState.Parameters, new UIElement[] { parameterPanel });
            WpfUtil.SetVisibility(state == ComputationState.Error, new UIElement[] { errorLabel });
            WpfUtil.SetVisibility(HelperUtil.IsOneOf(state, new object[] { ComputationState.Computing, ComputationState.Success, ComputationState.Failed, ComputationState.Canceled }), new UIElement[] { resultGrid });
            WpfUtil.SetVisibility(state == ComputationState.Computing, new UIElement[] { progressPanel });
            WpfUtil.SetVisibility(state == ComputationState.Computing && !HasReplacedComputation() && !HasWarnings(), new UIElement[] { closeOnSuccessToggle });
            WpfUtil.SetVisibility(state == ComputationState.Success, new UIElement[] { successPanel });
            WpfUtil.SetVisibility(state == ComputationState.Failed, new UIElement[] { failureTabs });
            // Both parameter tabs stay hidden when the start module has no parameters.
            WpfUtil.SetVisibility(state == ComputationState.Failed && !CollectionUtil.IsListNullOrEmpty((IList)project.StartModule?.Parameters), new UIElement[] { failedParametersTab });
            WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty((IList)project.StartModule?.Parameters), new UIElement[] { parametersTab });
            WpfUtil.SetVisibility(HasWarnings(), new UIElement[] { warningsNotice });
            if (state == ComputationState.Parameters) {
                runLabel.Text = StringTable.GetString(548651167);
            }
            WpfUtil.SetVisibility(state == ComputationState.Parameters, new UIElement[] { runLabel });
            WpfUtil.SetVisibility(state != ComputationState.Error, new UIElement[] { logoImage, fileNameText, folderText });
            WpfUtil.SetVisibility(state == ComputationState.Error, new UIElement[] { errorLabel });
            // The cancel control is enabled only while a held computation is computing.
            WpfUtil.EnableControls(CanCancel(), new UIElement[] { cancelLabel });
        }

        private void RunButton_Click(object sender, RoutedEventArgs e) {
            RunComputation();
        }

        protected async void RunComputation() {
            // Does nothing outside the Parameters state, or when any editor fails validation, and
            // the dialog then stays on the editors.
            if (GetState() != ComputationState.Parameters || !parameterPanel.ValidateEditors(null)) {
                return;
            }
            await StartComputationAsync(parameterPanel.GetParameterValues(), parameterPanel.GetParameters());
        }

        private void OpenResultButton_Click(object sender, RoutedEventArgs e) {
            OpenResult(GetCausalityId());
        }

        /// <summary>
        /// The causality id is taken from the options before the result callback runs and before
        /// StartProject is awaited, so the caller gets the new run's id before the server call.
        /// After start, the submitted values are stored on the item and shown in both parameter
        /// views. Any exception turns the dialog into its Error view. The finally block always
        /// clears `starting` and re-enables the run control.
        /// </summary>
        protected async Task StartComputationAsync(KeyValuePair<string, string>[] values, ParameterCollection parameters) {
            if (GetState() == ComputationState.Computing || starting) {
                return;
            }
            starting = true;
            try {
                try {
                    WpfUtil.EnableControls(false, new UIElement[] { runLabel });
                    using (BusyCursorScope.Begin()) {
                        ComputationStartOptions options = ComputationStartOptions.FromParameters(values).ReplaceComputation(GetReplacedComputationId()).RetrieveExtInfoOnFinish();
                        SetCausalityId(options.CausalityId);
                        GetResultCallback()?.Invoke(GetCausalityId());
                        // CancellationToken.None means the start cannot be aborted from this
                        // dialog once it is sent.
                        ComputationItem started = await ServerLinkHub.GetComputationMonitor().StartProject(GetProjectPath(), options, CancellationToken.None);
                        SetComputation(started);
                    }
                    UpdateFromComputation();
                    GetComputation().Parameters = values;
                    parametersView.Load(GetComputation().Parameters, parameters, true);
                    failedParametersView.Load(GetComputation().Parameters, parameters, true);
                    UpdateLog();
                } catch (Exception ex) {
                    ShowError(ex);
                }
            } finally {
                starting = false;
                WpfUtil.EnableControls(true, new UIElement[] { runLabel });
            }
        }

        /// <summary>
        /// Works only while a held computation is computing. After the monitor call the state
        /// becomes Canceled and the item is dropped, so later updates for it can match only through
        /// the causality id. A failure shows an exception dialog and leaves the state unchanged.
        /// </summary>
        private async Task CancelComputationAsync() {
            if (!CanCancel()) {
                return;
            }
            try {
                await ServerLinkHub.GetComputationMonitor().CancelOrDismissComputation(computation.ComputationId, CancellationToken.None);
                SetState(ComputationState.Canceled);
                SetComputation(null);
                AppendLog(StringTable.GetString(548651229));
            } catch (Exception ex) {
                ExceptionDialog.ShowException(ex, Window.GetWindow(this));
            }
        }

        private bool CanCancel() {
            return GetComputation() != null && state == ComputationState.Computing;
        }

        private void OpenResult(string id) {
            // Closing here runs OnClosing, which saves settings and removes the update handler.
            ExplorerAppControl.OpenComputation(GetComputation(), id);
            Close();
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e) {
            // The window closes after the cancel attempt even when nothing could be cancelled or
            // the cancel failed.
            await CancelComputationAsync();
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void AppendLog(string text) {
            logText.AppendText(text + StringTable.GetString(548604065));
        }

        /// <summary>
        /// Maps the item's state type to the dialog state. FailedComputationState gives Failed and
        /// fills the errors, warnings and both parameter views, then selects the errors tab. Local
        /// or empty success gives Success, and starting or running gives Computing. Any other state
        /// type leaves `state` as it was. The log and warnings are refreshed for every non-null
        /// item.
        /// </summary>
        private void UpdateFromComputation() {
            if (GetComputation() == null) {
                SetState(ComputationState.Parameters);
                return;
            }
            FailedComputationState failed = GetComputation().State as FailedComputationState;
            if (failed != null) {
                SetState(ComputationState.Failed);
                errorList.SetErrors(failed.Errors);
                failedWarningsView.SetWarnings(GetComputation().Warnings);
                parametersView.LoadEntries(GetComputation().Parameters);
                failedParametersView.LoadEntries(GetComputation().Parameters);
                failureTabs.SelectedItem = errorsTab;
            } else if (GetComputation().State is LocalSuccessComputationState || GetComputation().State is EmptySuccessComputationState) {
                SetState(ComputationState.Success);
            } else if (GetComputation().State is StartingComputationState || GetComputation().State is RunningComputationState) {
                SetState(ComputationState.Computing);
            }
            UpdateLog();
            warningsView.SetWarnings(GetComputation().Warnings);
        }

        /// <summary>
        /// Rebuilds the whole log on each call: the started label, one line per status message,
        /// then a finished label chosen by the state type. The same string-table entry that
        /// AppendLog adds ends each line.
        /// </summary>
        private void UpdateLog() {
            if (GetComputation() == null) {
                return;
            }
            logText.Clear();
            logText.AppendText(ComputationFormatter.FormatStartedLabel(GetComputation(), StringTable.GetString(548651155), StringTable.GetString(548604065)));
            if (!CollectionUtil.IsListNullOrEmpty((IList)GetComputation().Statuses)) {
                foreach (ComputationStatus status in GetComputation().Statuses) {
                    logText.AppendText(status.Message + StringTable.GetString(548604065));
                }
            }
            if (GetComputation().State is FailedComputationState) {
                AppendLog(ComputationFormatter.FormatFinishedLabel(GetComputation(), StringTable.GetString(548651193), StringTable.GetString(548617795)));
            } else if (GetComputation().State is LocalSuccessComputationState) {
                AppendLog(ComputationFormatter.FormatFinishedLabel(GetComputation(), StringTable.GetString(548651168), StringTable.GetString(548651127)));
            } else if (GetComputation().State is EmptySuccessComputationState) {
                AppendLog(ComputationFormatter.FormatFinishedLabel(GetComputation(), StringTable.GetString(548651168), StringTable.GetString(548617795)));
            }
            // Keeps the newest entry in view after the rebuild.
            logText.ScrollToEnd();
        }

        protected void ShowError(string message) {
            // Setting Error hides the parameter and result areas, leaving only the error label.
            errorLabel.Text = message;
            SetState(ComputationState.Error);
        }

        protected void ShowError(Exception exception) {
            errorLabel.ShowException(exception, null, string.Empty);
            SetState(ComputationState.Error);
        }

        private bool IsCloseOnSuccessChecked() {
            return closeOnSuccessToggle.IsChecked.Value;
        }

        private void SetCloseOnSuccessChecked(bool value) {
            closeOnSuccessToggle.IsChecked = value;
        }

        private bool HasWarnings() {
            // False when there is no computation, so the warnings notice and warnings-tab
            // switching stay off before a run.
            return GetComputation() != null && GetComputation().TotalWarnings > 0;
        }

        public ComputationItem GetComputation() {
            return computation;
        }

        /// <summary>
        /// A null value leaves the parameter view showing its previous entries.
        /// </summary>
        public void SetComputation(ComputationItem value) {
            computation = value;
            if (computation != null) {
                parametersView.LoadEntries(computation.Parameters);
            }
        }

        protected ComputationState GetState() {
            return state;
        }

        /// <summary>
        /// State should change only through here, because visibility is not recomputed anywhere
        /// else.
        /// </summary>
        protected void SetState(ComputationState value) {
            state = value;
            UpdateVisibility();
        }

        /// <summary>
        /// Reads the stored placement and the close-on-success choice; SaveSettings writes both
        /// back on closing, so the next dialog opens the same way.
        /// </summary>
        private void LoadSettings() {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Configuration.CatalogConfiguration.GetComputationDialogSettings().GetWindowPlacement());
            SetCloseOnSuccessChecked(Configuration.CatalogConfiguration.GetCloseOnSuccess());
        }

        private void SaveSettings() {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Configuration.CatalogConfiguration.GetComputationDialogSettings().GetWindowPlacement());
            Configuration.CatalogConfiguration.SetCloseOnSuccess(IsCloseOnSuccessChecked());
        }

        public Action<string> GetResultCallback() {
            return resultCallback;
        }

        public void SetResultCallback(Action<string> value) {
            resultCallback = value;
        }

        /// <summary>
        /// The flags are set after construction but before ShowDialog, so Window_Loaded and
        /// LoadParameters see them. The call blocks until the window closes. The result callback
        /// receives the causality id each time a run starts.
        /// </summary>
        public static void ShowEditDialog(string projectPath, ComputationItem computation, bool readOnly, string replacedComputationId, KeyValuePair<string, string>[] presetValues, Action<string> resultCallback, Window owner) {
            ComputationParametersWindow window = new ComputationParametersWindow(projectPath, computation);
            window.SetReadOnly(readOnly);
            window.SetReplacedComputationId(replacedComputationId);
            window.SetPresetValues(presetValues);
            window.SetResultCallback(resultCallback);
            window.Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// Opens without replacement, presets or read-only, only bringing the warnings tabs forward
        /// on load.
        /// </summary>
        public static void ShowParametersDialog(string projectPath, ComputationItem computation, Window owner) {
            ComputationParametersWindow window = new ComputationParametersWindow(projectPath, computation);
            window.SetPromptOnly(true);
            window.Owner = owner;
            window.ShowDialog();
        }

        /// <summary>
        /// RetrievingParameters is the field's initial value and stays until LoadProject sets
        /// another state. Canceled shows the result grid and log without the success or failure
        /// panels.
        /// </summary>
        protected enum ComputationState {
            RetrievingParameters = 0,
            Parameters = 1,
            Computing = 2,
            Success = 3,
            Failed = 4,
            Canceled = 5,
            Error = 6,
        }
    }
}
