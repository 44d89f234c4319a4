/*
 * A modal WPF dialog that sends or saves an analysis dataset to one of several locations: sandbox,
 * module, file, clipboard, server or raised issue. Open stores the datasets, view and two strings
 * in fields and shows the dialog. OnInitialized then fills the location list and restores the
 * window, and OnLoaded either shows a summary for choosing between the original and modified
 * datasets or hands the datasets straight to the location panels. The action button runs SendSave
 * for the selected location, which either closes the dialog through DialogResult or switches it to
 * a finished or error state. OnClosing refuses to close while the server or issue panel is busy;
 * otherwise it cancels pending work and stores the window placement and chosen location.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class SendSaveDialog
    {
        #region Private variables
        /// <summary>
        /// The dataset handed to every location panel. OnSelectionConfirmed overwrites it with
        /// _ModifiedDataset when the user picks the altered dataset, so the panels only ever see
        /// this field.
        /// </summary>
        private IDataset _InitialDataset;
        /// <summary>
        /// When non-null, OnLoaded first shows the summary grid so the user can choose between this
        /// and _InitialDataset; when null, the location panels are filled at once.
        /// </summary>
        private IDataset _ModifiedDataset;
        private AnalysisView _AnalysisView;
        private bool _HasInitialized;
        /// <summary>
        /// Given to the file and server panels as the export name and to the issue panel as its
        /// title prefix. It starts empty rather than null for callers that never set it.
        /// </summary>
        private string _AccountValue = string.Empty;
        /// <summary>
        /// Used only as the file panel's export directory.
        /// </summary>
        private string _ProjectValue = string.Empty;
        #endregion

        #region Constructor
        public SendSaveDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the source dataset.
        /// </summary>
        public IDataset GetSourceDataset()
        {
            return _InitialDataset;
        }
        /// <summary>
        /// Sets the source dataset.
        /// </summary>
        private void SetSourceDataset(IDataset value)
        {
            _InitialDataset = value;
        }
        /// <summary>
        /// Gets the target dataset.
        /// </summary>
        public IDataset GetTargetDataset()
        {
            return _ModifiedDataset;
        }
        /// <summary>
        /// Sets the target dataset.
        /// </summary>
        private void SetTargetDataset(IDataset value)
        {
            _ModifiedDataset = value;
        }
        /// <summary>
        /// Gets the analysis view.
        /// </summary>
        public AnalysisView GetAnalysisView()
        {
            return _AnalysisView;
        }
        /// <summary>
        /// Sets the analysis view.
        /// </summary>
        private void SetAnalysisView(AnalysisView value)
        {
            _AnalysisView = value;
        }
        /// <summary>
        /// Gets the source name.
        /// </summary>
        public string GetSourceName()
        {
            return _AccountValue;
        }
        /// <summary>
        /// Sets the source name.
        /// </summary>
        private void SetSourceName(string value)
        {
            _AccountValue = value;
        }
        /// <summary>
        /// Gets the target name.
        /// </summary>
        public string GetTargetName()
        {
            return _ProjectValue;
        }
        /// <summary>
        /// Sets the target name.
        /// </summary>
        private void SetTargetName(string value)
        {
            _ProjectValue = value;
        }
        /// <summary>
        /// Gets if loaded.
        /// </summary>
        public bool GetIsLoaded()
        {
            return _HasInitialized;
        }
        /// <summary>
        /// Sets if loaded.
        /// </summary>
        private void SetIsLoaded(bool value)
        {
            _HasInitialized = value;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Shows the dialog for the given datasets and analysis view.
        /// </summary>
        public static void Open(IDataset initialDataset, IDataset modifiedDataset, AnalysisView analysisView,
            string account, string project, Window owner)
        {
            // All values are set through the private setters before ShowDialog, so they are in
            // place before OnInitialized and OnLoaded read them.
            SendSaveDialog form = new SendSaveDialog();
            form.SetSourceDataset(initialDataset);
            form.SetTargetDataset(modifiedDataset);
            form.SetAnalysisView(analysisView);
            form.SetSourceName(account);
            form.SetTargetName(project);
            form.Owner = owner;
            // ShowDialog blocks until the dialog closes, and the result is not passed back to the
            // caller.
            form.ShowDialog();
        }
        #endregion

        #region Protected methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing stops WPF from sizing the window to its content, so the size restored
            // by InitFormLocation is kept.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;

            // The options must be added before any selection is made, because SelectedSaveLocation
            // reads the option panel's index.
            InitOptions();
            InitFormLocation();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // A close during a server export or issue submission is cancelled, and the early
            // return also skips saving the window placement and location.
            if (SelectedSaveLocation() == ExecutionLevel.Server && serverPanel.IsBusy())
            {
                e.Cancel = true;
                return;
            }

            if (SelectedSaveLocation() == ExecutionLevel.RaiseIssue && raiseIssuePanel.IsBusy())
            {
                e.Cancel = true;
                return;
            }

            // On a close that is allowed, the server and issue panels are told to drop any pending
            // work before the window goes away.
            serverPanel.Cancel2();
            raiseIssuePanel.CancelPending();

            // This runs on every completed close, including those caused by setting DialogResult,
            // so the next Open restores this placement and location.
            SaveFormLocation();
            base.OnClosing(e);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Chooses the first screen. With a modified dataset the user must pick a dataset in the
        /// summary grid before any location is shown; otherwise the panels are filled and the
        /// stored location is selected right away.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Send or save the changes
            if (_ModifiedDataset != null)
            {
                WpfUtil.SetVisibility(true, summaryGrid);
                WpfUtil.SetVisibility(false, selectionGrid);

                // Builds the selector text from two dataset counts; the initial dataset's count
                // comes first and the modified one's second, matching IsSelectGridState's reading
                // of index 1 as the altered dataset.
                modeSelector.ItemsText = $"{ResourceStrings.ResolveString(548408768)}{ContractsUtil.QuantityString(_InitialDataset.Length, ResourceStrings.ResolveString(548499058))}" +
                                         $"{ResourceStrings.ResolveString(548408811)}{ContractsUtil.QuantityString(_ModifiedDataset.Length, ResourceStrings.ResolveString(548499058))}" +
                                         $"{ResourceStrings.ResolveString(548627618)}";
            }
            else
            {
                SetSaveLocationValues();
                NavigateSaveLocation();
            }
            // Runs in both branches so the action button's enabled state and panel visibility
            // match the current selection.
            ValidateButtons();
        }
        private void SetSaveLocationValues()
        {
            // Pushes the current _InitialDataset and the view into every location panel. It runs
            // after any dataset choice, so the panels get whichever dataset the user kept.
            sandboxPanel.SetDataset(_InitialDataset);
            sandboxPanel.SetAnalysisView(_AnalysisView);

            modulePanel.SetDataset(_InitialDataset);
            modulePanel.SetAnalysisView(_AnalysisView);

            filePanel.SetDataset(_InitialDataset);
            filePanel.SetAnalysisView(_AnalysisView);
            filePanel.SetExportName(_AccountValue);
            filePanel.SetExportDirectory(_ProjectValue);

            clipboardPanel.SetDataset(_InitialDataset);

            serverPanel.SetDataset(_InitialDataset);
            serverPanel.SetAnalysisView(_AnalysisView);
            serverPanel.SetExportName(_AccountValue);

            raiseIssuePanel.SetDataset(_InitialDataset);
            raiseIssuePanel.SetAnalysisView(_AnalysisView);
            raiseIssuePanel.SetTitlePrefix(_AccountValue);
            // The issue form is reset every time the values are pushed, so a second pass through
            // this method starts the form afresh.
            raiseIssuePanel.ResetForm();
            // Updates the action button text for whatever location is selected when this runs.
            SetContractType();
        }
        /// <summary>
        /// Runs when the selected location changes: panel visibility and button state are refreshed
        /// first, then the server panel is set up when Server is chosen and not yet active; the
        /// else branch calls Cancel2 on it.
        /// </summary>
        private void OnModeChanged(object sender, EventArgs e)
        {
            ValidateButtons();
            if (SelectedSaveLocation() == ExecutionLevel.Server && !serverPanel.IsActive())
            {
                serverPanel.Setup();
            }
            else
            {
                serverPanel.Cancel2();
            }
            SetContractType();
        }
        /// <summary>
        /// Both sandbox and module panels can trigger the same send path as the action button.
        /// </summary>
        private void OnSandboxAccepted(object? sender, EventArgs e)
        {
            SendSave();
        }
        private void OnModuleAccepted(object? sender, EventArgs e)
        {
            SendSave();
        }
        /// <summary>
        /// The module and issue panels can finish on their own; setting DialogResult then closes
        /// the modal dialog.
        /// </summary>
        private void OnModuleCompleted(object? sender, EventArgs e)
        {
            DialogResult = true;
        }
        private void OnServerStateChanged(object? sender, EventArgs e)
        {
            ValidateButtons();
        }
        /// <summary>
        /// While the server or issue panel is busy the action button is disabled so a second send
        /// cannot start; the matching end handlers enable it again.
        /// </summary>
        private void OnServerBusyStarted(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(false, actionButton);
        }
        private void OnServerBusyEnded(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(true, actionButton);
        }
        private void OnIssueBusyStarted(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(false, actionButton);
        }
        private void OnIssueBusyEnded(object? sender, EventArgs e)
        {
            WpfUtil.EnableControls(true, actionButton);
        }
        private void OnIssueCompleted(object? sender, EventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// Applies the dataset choice from the summary grid, swaps the summary for the location
        /// grid, and fills the panels. The location is selected before SetSaveLocationValues so its
        /// final SetContractType call sees the restored location.
        /// </summary>
        private void OnSelectionConfirmed(object sender, RoutedEventArgs e)
        {
            if (IsSelectGridState())
            {
                // Index 1 in the selector is the modified dataset, so from here on it is treated
                // as the dataset to send.
                _InitialDataset = _ModifiedDataset;
            }

            WpfUtil.SetVisibility(false, summaryGrid);
            WpfUtil.SetVisibility(true, selectionGrid);
            NavigateSaveLocation();
            SetSaveLocationValues();
        }
        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            SendSave();
        }
        /// <summary>
        /// Saves the analysis to a file and switches the dialog to its closing state.
        /// </summary>
        private void SaveToFile()
        {
            // The dialog stays open after a file save. On success the content and action button
            // are hidden; on an exception the error panel replaces the content. The file panel's
            // UpdateOutputState decides success.
            try
            {
                if (filePanel.UpdateOutputState())
                {
                    WpfUtil.SetVisibility(false, contentBorder, actionButton);
                }
            }
            catch (Exception e)
            {
                errorPanel.ShowError(e, null, ResourceStrings.ResolveString(548408720));
                WpfUtil.SetVisibility(false, contentBorder, filePanel, actionButton);
                WpfUtil.SetVisibility(true, errorPanel);
            }

            // Runs whether the save succeeded, failed or returned false, so the remaining button
            // always shows the same resource text and becomes the one Enter activates.
            defaultButton.Content = ResourceStrings.ResolveString(548651664);
            defaultButton.IsDefault = true;
        }
        /// <summary>
        /// Activates the client send analysis process.
        /// </summary>
        private async void SendSave()
        {
            // Dispatches on the selected location. Setting DialogResult on a modal WPF window
            // closes it, which triggers OnClosing. File and RaiseIssue never set it here; they
            // leave the dialog open in a finished state instead.
            switch (SelectedSaveLocation())
            {
                case ExecutionLevel.Sandbox:
                {
                    if (sandboxPanel.TryCreateSandbox())
                    {
                        // The dialog closes only when the sandbox panel reports success; a false
                        // result leaves it open for the user to correct input.
                        DialogResult = true;
                    }
                }
                    break;

                case ExecutionLevel.Module:
                {
                    // Send the analysis to another module
                    if (modulePanel.TrySendToModule(out InputAction navigateToAction))
                    {
                        // DialogResult is set before navigating, so the dialog closes as part of
                        // moving to the returned action.
                        DialogResult = true;
                        Morph.Global.WorkArea.NavigateToAction(navigateToAction);
                    }
                }
                    break;

                case ExecutionLevel.File:
                    SaveToFile();
                    break;

                case ExecutionLevel.Clipboard:
                {
                    if (await SendToClipboard())
                    {
                        DialogResult = true;
                    }
                }
                    break;

                case ExecutionLevel.Server:
                {
                    if (await SendToServer())
                    {
                        DialogResult = true;
                    }
                }
                    break;

                case ExecutionLevel.RaiseIssue:
                    // Issue submission runs in its own async void method, so SendSave does not
                    // wait for it.
                    SetRaiseIssueButton();
                    break;
            }
        }
        /// <summary>
        /// Contains logic for raising an issue to a server.
        /// </summary>
        private async void SetRaiseIssueButton()
        {
            // A successful submission hides the form and action button. A cancellation is ignored
            // and leaves the form as it was. Any other exception swaps the form for the error
            // panel. The finished paths also set up the default button the same way as SaveToFile.
            try
            {
                // Checks the raise issue has completed successfully.
                bool isIssueRaised = await raiseIssuePanel.SubmitAsync();

                if (isIssueRaised)
                {
                    WpfUtil.SetVisibility(false, contentBorder, actionButton);
                    defaultButton.Content = ResourceStrings.ResolveString(548651664);
                    defaultButton.IsDefault = true;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                errorPanel.ShowError(e, null, ResourceStrings.ResolveString(548408895));
                WpfUtil.SetVisibility(false, contentBorder, raiseIssuePanel, actionButton);
                WpfUtil.SetVisibility(true, errorPanel);
                defaultButton.Content = ResourceStrings.ResolveString(548651664);
                defaultButton.IsDefault = true;
            }
        }
        /// <summary>
        /// Copy the analysis to the clipboard.
        /// </summary>
        private async Task<bool> SendToClipboard()
        {
            try
            {
                // Returns the panel's result unchanged. On an exception the error panel is shown
                // and false is returned, so SendSave does not close the dialog over the error.
                return await clipboardPanel.CopyAsync();
            }
            catch (Exception e)
            {
                errorPanel.ShowError(e, null, ResourceStrings.ResolveString(548409004));
                WpfUtil.SetVisibility(false, contentBorder, clipboardPanel, actionButton);
                WpfUtil.SetVisibility(true, errorPanel);
                defaultButton.Content = ResourceStrings.ResolveString(548651664);
                defaultButton.IsDefault = true;
                return false;
            }
        }
        /// <summary>
        /// Send the analysis to another server.
        /// </summary>
        private async Task<bool> SendToServer()
        {
            try
            {
                // Awaits the export. A cancellation returns false without any message, leaving the
                // dialog open. Any other exception shows the error panel, hides the server panel
                // and returns false.
                return await serverPanel.RunExportAsync();
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                errorPanel.ShowError(e, null, ResourceStrings.ResolveString(548408953));
                WpfUtil.SetVisibility(false, contentBorder, serverPanel, actionButton);
                WpfUtil.SetVisibility(true, errorPanel);
                defaultButton.Content = ResourceStrings.ResolveString(548651664);
                defaultButton.IsDefault = true;
                return false;
            }
        }
        /// <summary>
        /// Returns the type corresponding to the selected Send or Save option.
        /// </summary>
        private ExecutionLevel SelectedSaveLocation()
        {
            // The option panel's index is read directly as an ExecutionLevel, so the order of the
            // PopulateSaveOption calls decides which location each option stands for.
            return (ExecutionLevel) modePanel.SelectedIndex;
        }
        /// <summary>
        /// Selects the Send or Save option of the given type.
        /// </summary>
        private void SetSelectedSaveLocation(ExecutionLevel location)
        {
            modePanel.SelectedIndex = (int) location;
        }
        /// <summary>
        /// Returns if the altered dataset is chosen.
        /// </summary>
        private bool IsSelectGridState()
        {
            // Index 0 is the original dataset and 1 the altered one, following the order of the
            // selector text built in OnLoaded.
            return modeSelector.SelectedIndex == 1;
        }
        /// <summary>
        /// Chooses the altered or the original dataset.
        /// </summary>
        private void SetSelectGridState(bool value)
        {
            modeSelector.SelectedIndex = value ? 1 : 0;
        }
        /// <summary>
        /// Prepares the list of save locations.
        /// </summary>
        private void InitOptions()
        {
            // Each call appends one option, and its position becomes its ExecutionLevel value
            // through SelectedSaveLocation, so these calls must stay in location order.
            PopulateSaveOption(ResourceStrings.ResolveString(548408664), ResourceStrings.ResolveString(548408642));
            PopulateSaveOption(ResourceStrings.ResolveString(548408684), ResourceStrings.ResolveString(548408599));
            PopulateSaveOption(ResourceStrings.ResolveString(548408636), ResourceStrings.ResolveString(548471631));
            PopulateSaveOption(ResourceStrings.ResolveString(548408617), ResourceStrings.ResolveString(548666172));
#pragma warning disable CA1416
            if (ServerLinkManager.GetSelectedServerLink()?.IsConfigured ?? false)
            {
                PopulateSaveOption(ResourceStrings.ResolveString(548408529), ResourceStrings.ResolveString(548408572));
                PopulateSaveOption(ResourceStrings.ResolveString(548408479), ResourceStrings.ResolveString(548408461));
            }
#pragma warning restore CA1416
        }
        private void InitFormLocation()
        {
            // Restores position and size from the same configuration instance that
            // SaveFormLocation writes to.
            ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.SendSaveDialogConfiguration.GetInstance());
        }
        /// <summary>
        /// Selects the last used save location, falling back to the sandbox when no server is configured.
        /// </summary>
        private void NavigateSaveLocation()
        {
            // A stored Server or RaiseIssue location falls back to Sandbox when no configured server
            // link is selected, because those options were not added in that case. The location is
            // read from configuration twice, once to check it and once to apply it.
            if (HelperUtil.IsOneOf(Morph.Global.Configuration.SendSaveDialogConfiguration.GetLocation(), ExecutionLevel.Server, ExecutionLevel.RaiseIssue))
            {
                if (ServerLinkManager.GetSelectedServerLink()?.IsConfigured != true)
                {
                    SetSelectedSaveLocation(ExecutionLevel.Sandbox);
                    return;
                }
            }
            SetSelectedSaveLocation(Morph.Global.Configuration.SendSaveDialogConfiguration.GetLocation());
        }
        private void SaveFormLocation()
        {
            // Both placement and selected location are stored; NavigateSaveLocation reads the
            // location back on the next Open.
            ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.SendSaveDialogConfiguration.GetInstance());
            Morph.Global.Configuration.SendSaveDialogConfiguration.SetLocation(SelectedSaveLocation());
        }
        /// <summary>
        /// Shows the panel of the selected save location and updates the Send button.
        /// </summary>
        private void ValidateButtons()
        {
            // Exactly one panel is visible for any location listed here; for example, selecting
            // File shows only filePanel.
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.Sandbox, sandboxPanel);
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.Module, modulePanel);
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.File, filePanel);
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.Clipboard, clipboardPanel);
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.Server, serverPanel);
            WpfUtil.SetVisibility(SelectedSaveLocation() == ExecutionLevel.RaiseIssue, raiseIssuePanel);
            // Server enables the action button only while serverPanel, which is set up for that
            // location alone, reports a connection. RaiseIssue checks the connection itself when it
            // submits, and the other locations always enable the button.
            WpfUtil.EnableControls(SelectedSaveLocation() != ExecutionLevel.Server ||
                                   serverPanel.IsServerConnected(), actionButton);
        }
        /// <summary>
        /// Sets the display text of the Send button.
        /// </summary>
        private void SetContractType()
        {
            // Locations outside the listed cases leave the button text unchanged. Sandbox and
            // Module share the same text.
            switch (SelectedSaveLocation())
            {
                default:
                    return;

                case ExecutionLevel.Sandbox:
                case ExecutionLevel.Module:
                    actionButton.Content = ResourceStrings.ResolveString(548600935);
                    return;

                case ExecutionLevel.File:
                    actionButton.Content = ResourceStrings.ResolveString(548474391);
                    return;

                case ExecutionLevel.Clipboard:
                    actionButton.Content = ResourceStrings.ResolveString(548664008);
                    return;

                case ExecutionLevel.Server:
                    actionButton.Content = ResourceStrings.ResolveString(548471654);
                    return;

                case ExecutionLevel.RaiseIssue:
                    actionButton.Content = ResourceStrings.ResolveString(548408479);
                    return;
            }
        }
        /// <summary>
        /// Adds an option and icon to the save locations panel.
        /// </summary>
        private void PopulateSaveOption(string text, string iconKey)
        {
            // Every option is appended with the same fixed layout values, so options differ only
            // in text and icon.
            modePanel.AddImageButton(text, ResourceLoader.GetImage(iconKey), 70, 75, 28, 28, true, Orientation.Vertical, null);
        }
        #endregion
    }
}
