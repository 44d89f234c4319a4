/*
 * A modal dialog that sends a dataset to one destination, chosen by tab: Sandbox, Module, File,
 * Clipboard or, when configured, Server. The static Show method fills the private fields before
 * ShowDialog, and the Loaded handler then reads them. OnInitialized builds the tabs and restores
 * the window geometry. When a target dataset is supplied, a choice panel comes first, and Browse
 * swaps to the confirm panel and fills the destination panels. StartUpload sends the work to the
 * selected panel, and a true result sets DialogResult. OnClosing blocks closing during a server
 * upload and otherwise saves geometry and the chosen destination.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Global.Configuration;

namespace App.Dialogs
{
    internal sealed partial class SendSaveDialog
    {
        /// <summary>
        /// Dataset handed to every destination panel; BrowseClickHandler replaces it with the
        /// target dataset when ModeSelector index 1 is chosen.
        /// </summary>
        private IDataset _source;
        /// <summary>
        /// A non-null value makes the Loaded handler show the choice panel instead of going
        /// straight to the destination panels.
        /// </summary>
        private IDataset _destination;
        private AnalysisView _view;

        public SendSaveDialog()
        {
            InitializeComponent();
        }

        public IDataset GetSourceDataset()
        {
            return _source;
        }

        private void SetSourceDataset(IDataset value)
        {
            _source = value;
        }

        public IDataset GetTargetDataset()
        {
            return _destination;
        }

        private void SetTargetDataset(IDataset value)
        {
            _destination = value;
        }

        public AnalysisView GetAnalysis()
        {
            return _view;
        }

        private void SetAnalysis(AnalysisView value)
        {
            _view = value;
        }

        public string GetSourceName()
        {
            return _sourceName;
        }
        /// <summary>
        /// Starts empty so FilePanel receives a string even when Show is never used; passed on as
        /// the file table name.
        /// </summary>
        private string _sourceName = string.Empty;

        private void SetSourceName(string value)
        {
            _sourceName = value;
        }
        public string GetTargetName()
        {
            return _targetName;
        }
        /// <summary>
        /// Passed to FilePanel as the mapping name.
        /// </summary>
        private string _targetName = string.Empty;

        private void SetTargetName(string value)
        {
            _targetName = value;
        }

        public bool GetIsDirty()
        {
            return _isDirty;
        }
        private bool _isDirty;

        /// <summary>
        /// Tabs are added here, before Loaded runs, so the tab selection made in the Loaded handler
        /// has pages to select.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing stops WPF from resizing the window to fit its content over the size
            // read back from configuration.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
            ConfigureDestinationTabs();
            LoadWindowSizeAndLocation();
        }

        /// <summary>
        /// Setting DialogResult in WPF closes the window, so successful uploads also pass through
        /// here and save geometry and destination.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // disallow the user from closing the dialog with
            // the close box on the titlebar while the upload
            // process is ongoing
            if (DetermineDestination() == SendTarget.Server && ServerPanel.IsUploading())
            {
                // Returning early skips WillClose and the configuration save, so a refused close
                // leaves the server panel and stored settings untouched.
                e.Cancel = true;
                return;
            }

            // inform the server destination control that the
            // dialog is about to be closed
            ServerPanel.WillClose();

            // remember the window's size and location for the next
            // time the dialog opens
            SaveWindowSizeAndLocation();

            base.OnClosing(e);
        }


        // === EVENTS ============================================================

        private void SendSaveDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // remove minimize and maximize buttons
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // with a target dataset, show the choice panel first
            bool going_back = _destination != null;
            if (going_back)
            {
                WpfUtil.SetVisibility(true, ChoicePanel);
                WpfUtil.SetVisibility(false, ConfirmPanel);
                // Length is read from both datasets, so callers passing a target must also pass a
                // non-null source.
                ModeSelector.Text =
                    "Uploading from " +
                    ContractsUtil.QuantityString(GetSourceDataset().Length, "item")
                    + " into "
                    + ContractsUtil.QuantityString(GetTargetDataset().Length, "item")
                    + ".";
            }
            else
            {
                // let the right tab take focus
                ConfigureWindowTabsHelper();
                // update the destination controls with the datasets and view
                UpdateDestinationControl();
            }

            // Runs in both branches so only the panel matching the currently selected tab is
            // visible and the OK button's state is set.
            ConfigureDestinationControls();
        }
        /// <summary>
        /// Pushes the current source dataset, view and names into the destination panels, then
        /// updates the OK caption. Browse calls it again after a possible source swap.
        /// ClipboardPanel gets no view, and only FilePanel gets the names.
        /// </summary>
        private void UpdateDestinationControl()
        {
            SandboxPanel.SetDatasetList(GetSourceDataset());
            SandboxPanel.SetView(GetAnalysis());
            ModulePanel.SetDatasetList(GetSourceDataset());
            ModulePanel.SetView(GetAnalysis());
            FilePanel.SetDatasetList(GetSourceDataset());
            FilePanel.SetView(GetAnalysis());
            FilePanel.SetTableName(GetSourceName());
            FilePanel.SetMappingName(GetTargetName());
            ClipboardPanel.SetDatasetList(GetSourceDataset());
            ServerPanel.SetDatasetList(GetSourceDataset());
            ServerPanel.SetView(GetAnalysis());
            ConfigureOkButton();
        }

        /// <summary>
        /// Activate runs only when Server is selected and its panel is not yet activated. Every
        /// other case calls WillClose, including reselecting an already activated Server tab.
        /// </summary>
        private void RunTabPage_Selected(object sender, EventArgs e)
        {
            ConfigureDestinationControls();
            if (DetermineDestination() == SendTarget.Server && !ServerPanel.IsActivated())
            {
                ServerPanel.Activate();
            }
            else
            {
                ServerPanel.WillClose();
            }
            ConfigureOkButton();
        }

        private void SandboxUploadRequestedHandler(object sender, EventArgs e)
        {
            StartUpload();
        }

        private void ModuleUploadRequestedHandler(object sender, EventArgs e)
        {
            StartUpload();
        }

        /// <summary>
        /// OK stays disabled until ConfigureDestinationControls runs again, for example through
        /// SelectionCompletedHandler, and re-checks readiness.
        /// </summary>
        private void ServerValidatingHandler(object sender, EventArgs e)
        {
            WpfUtil.EnableControls(false, OkButton);
        }

        private void ClipboardValidatingHandler(object sender, EventArgs e)
        {
            WpfUtil.EnableControls(false, OkButton);
        }

        private void SelectionCompletedHandler(object sender, EventArgs e)
        {
            ConfigureDestinationControls();
        }

        /// <summary>
        /// Assigning DialogResult ends ShowDialog and goes through OnClosing.
        /// </summary>
        private void UploadCompletedHandler(object sender, EventArgs e)
        {
            DialogResult = true;
        }


        // === UPLOAD HELPERS ============================================================

        private void BrowseClickHandler(object sender, RoutedEventArgs e)
        {
            // Swapping happens before UpdateDestinationControl, so the panels receive the target
            // dataset as their upload source.
            if (UseTargetAsSource())
            {
                SetSourceDataset(GetTargetDataset());
            }

            WpfUtil.SetVisibility(false, ChoicePanel);
            WpfUtil.SetVisibility(true, ConfirmPanel);
            ConfigureWindowTabsHelper();
            UpdateDestinationControl();
        }

        private void UploadClickHandler(object sender, RoutedEventArgs e)
        {
            StartUpload();
        }

        /// <summary>
        /// async void because it is started from event handlers. Each branch sets complete only
        /// from its panel's own result, so failures keep the dialog open.
        /// </summary>
        private async void StartUpload()
        {
            bool complete = false;

            // ask the selected destination to upload the dataset
            // to the selected destination
            switch (DetermineDestination())
            {
                case SendTarget.Sandbox:
                    complete = SandboxPanel.Upload();
                    break;

                case SendTarget.Module:
                    complete = ModulePanel.Upload();
                    break;

                // complete stays false, so the dialog stays open to show the script editor or the
                // error view that UploadFromFile switches to.
                case SendTarget.File:
                    UploadFromFile();
                    break;

                case SendTarget.Clipboard:
                    complete = await OpenClipboardScriptEditorAsync();
                    break;

                case SendTarget.Server:
                    complete = await OpenScriptEditorAsync();
                    break;

                // An unmatched destination does nothing and leaves the dialog open.
                default:
                    break;
            }

            // if the upload was done successfully, dismiss the dialog
            if (complete)
            {
                // Closes the modal dialog; OnClosing then saves geometry and the destination.
                DialogResult = true;
            }

        }


        // === HELPER ROUTINES ============================================================

        private void UploadFromFile()
        {
            // A null or empty script changes nothing on screen. Exceptions from
            // GetReadyToRunScript or LoadScript go to the error view instead.
            try
            {
                string script = FilePanel.GetReadyToRunScript();
                if (!string.IsNullOrEmpty(script))
                {
                    // load the script into the script editor
                    ResultView.LoadScript(script);

                    // hide right side of dialog and show script editor
                    WpfUtil.SetVisibility(false, StatusBorder, FilePanel, OkButton);
                    WpfUtil.SetVisibility(true, ResultView);

                    // make the remaining button the default
                    DefaultButton.Content = StringTable.Get(1113221778);
                    // OkButton has just been hidden, so Enter goes to the one remaining button.
                    DefaultButton.IsDefault = true;
                }
            }

            catch (Exception error)
            {
                ErrorView.SetProblem(error, null, StringTable.Get(1113080572));

                // hide right side of dialog and show error display
                WpfUtil.SetVisibility(false, StatusBorder, FilePanel, OkButton);
                WpfUtil.SetVisibility(true, ErrorView);

                // make the remaining button the default
                DefaultButton.Content = StringTable.Get(1113221778);
                DefaultButton.IsDefault = true;
            }
        }


        // this method must be async because another async
        // method is awaited on inside
        private async Task<bool> OpenScriptEditorAsync()
        {
            // Returns the panel's own success flag. Any exception is shown in ErrorView and yields
            // false, so StartUpload does not close the dialog.
            try
            {
                return await ServerPanel.TryRunScriptAsync();
            }

            catch (Exception error)
            {
                ErrorView.SetProblem(error, null, StringTable.Get(1113081174));

                // hide controls and show error display
                WpfUtil.SetVisibility(false, StatusBorder, ServerPanel, OkButton);
                WpfUtil.SetVisibility(true, ErrorView);

                // make the remaining button the default
                DefaultButton.Content = StringTable.Get(1113221778);
                DefaultButton.IsDefault = true;
                return false;
            }
        }

        // this method must be async because another async
        // method is awaited on inside
        private async Task<bool> OpenClipboardScriptEditorAsync()
        {
            // Same pattern as OpenScriptEditorAsync, using ClipboardPanel and its own error
            // message.
            try
            {
                return await ClipboardPanel.TryRunScriptAsync();
            }

            catch (Exception error)
            {
                ErrorView.SetProblem(error, null, StringTable.Get(1113081115));

                // hide controls and show error display
                WpfUtil.SetVisibility(false, StatusBorder, ClipboardPanel, OkButton);
                WpfUtil.SetVisibility(true, ErrorView);

                // make the remaining button the default
                DefaultButton.Content = StringTable.Get(1113221778);
                DefaultButton.IsDefault = true;
                return false;
            }
        }

        /// <summary>
        /// DetermineDestination casts the selected tab index to SendTarget, so the order of these
        /// AddTabPage calls fixes which destination each tab stands for. Server is added last so
        /// leaving it out does not shift the other indices.
        /// </summary>
        private void ConfigureDestinationTabs()
        {
            TargetList.AddTabPage(
                StringTable.Get(1113080372),
                ResourceKeys.GetImage(StringTable.Get(1113080334)),
                70d,
                75d,
                true,
                Orientation.Vertical,
                null);
            TargetList.AddTabPage(
                StringTable.Get(1113080344),
                ResourceKeys.GetImage(StringTable.Get(1113080437)),
                70d,
                75d,
                true,
                Orientation.Vertical,
                null);
            TargetList.AddTabPage(
                StringTable.Get(1113080392),
                ResourceKeys.GetImage(StringTable.Get(1113285354)),
                70d,
                75d,
                true,
                Orientation.Vertical,
                null);
            TargetList.AddTabPage(
                StringTable.Get(1113080743),
                ResourceKeys.GetImage(StringTable.Get(1113080767)),
                70d,
                75d,
                true,
                Orientation.Vertical,
                null);

            // don't offer the Server destination if it isn't configured
            var server_destination = Licensing.GetServerConfiguration();
            // A null configuration or an unconfigured one both yield false, so no Server tab
            // exists.
            if (server_destination?.IsConfigured ?? false)
            {
                TargetList.AddTabPage(
                    StringTable.Get(1113080727),
                    ResourceKeys.GetImage(StringTable.Get(1113080815)),
                    70d,
                    75d,
                    true,
                    Orientation.Vertical,
                    null);
            }
        }

        /// <summary>
        /// Exactly one panel is visible, the one matching the selected tab.
        /// </summary>
        private void ConfigureDestinationControls()
        {
            // turn on/off different pages depending on which server/module is selected
            WpfUtil.SetVisibility(DetermineDestination() == SendTarget.Sandbox, SandboxPanel);
            WpfUtil.SetVisibility(DetermineDestination() == SendTarget.Module, ModulePanel);
            WpfUtil.SetVisibility(DetermineDestination() == SendTarget.File, FilePanel);
            WpfUtil.SetVisibility(DetermineDestination() == SendTarget.Clipboard, ClipboardPanel);
            WpfUtil.SetVisibility(DetermineDestination() == SendTarget.Server, ServerPanel);

            // enable or disable the OK button on the editor pane depending on
            // whether the selected database server control has a valid
            // configuration to let it save or not
            bool server_destination_enabled =
                (DetermineDestination() != SendTarget.Server) ||
                (ServerPanel.IsDatasetReady());
            WpfUtil.EnableControls(server_destination_enabled, OkButton);
        }

        private void ConfigureOkButton()
        {
            // change the veneer of the OK button based
            // on where the data will be going
            switch (DetermineDestination())
            {
                case SendTarget.Sandbox:
                case SendTarget.Module:
                    OkButton.Content = StringTable.Get(1113268432);
                    break;

                case SendTarget.File:
                    OkButton.Content = StringTable.Get(1113085401);
                    break;

                case SendTarget.Clipboard:
                    OkButton.Content = StringTable.Get(1113213435);
                    break;

                case SendTarget.Server:
                    OkButton.Content = StringTable.Get(1113285331);
                    break;
            }
        }

        /// <summary>
        /// The tab index is cast directly, so a tab order that does not match the SendTarget order
        /// would send data to the wrong destination.
        /// </summary>
        private SendTarget DetermineDestination()
        {
            return (SendTarget)TargetList.GetSelectedTab();
        }

        /// <summary>
        /// Index 1 of ModeSelector means upload from the target dataset; any other index keeps the
        /// original source.
        /// </summary>
        private bool UseTargetAsSource()
        {
            return ModeSelector.SelectedIndex == 1;
        }

        private void LoadWindowSizeAndLocation()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(
                this,
                SendSaveDialogConfiguration.GetThis());
        }

        /// <summary>
        /// A remembered Server destination is only honoured while the server is configured.
        /// Otherwise Sandbox is selected, because ConfigureDestinationTabs added no Server tab to
        /// select.
        /// </summary>
        private void ConfigureWindowTabsHelper()
        {
            var default_tab = SendSaveDialogConfiguration.GetDestination();
            if (default_tab == SendTarget.Server)
            {
                var configAdapter = Licensing.GetServerConfiguration();
                var configured = configAdapter?.IsConfigured ?? false;
                if (configured)
                {
                    ConfigureWindowTabs(default_tab);
                }
                else
                {
                    ConfigureWindowTabs(SendTarget.Sandbox);
                }
            }
            else
            {
                ConfigureWindowTabs(default_tab);
            }
        }


        private void ConfigureWindowTabs(SendTarget destination)
        {
            TargetList.SetSelectedTab((Int32)destination);
        }

        /// <summary>
        /// Runs on every close that OnClosing does not cancel, including successful uploads.
        /// </summary>
        private void SaveWindowSizeAndLocation()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(
                this,
                SendSaveDialogConfiguration.GetThis());

            // record what kind of destination this user is using
            // so that we can open with that server control the next
            // time the dialog is shown
            SendSaveDialogConfiguration.SetDestination(
                DetermineDestination());
        }


        // === PUBLIC STATIC ROUTINES ============================================================

        public static void Show(
            IDataset source,
            IDataset destination,
            AnalysisView view,
            string sourceName,
            string targetName,
            Window owner)
        {
            // All setters must run before ShowDialog, because the Loaded handler reads these
            // values as soon as the window appears. ShowDialog blocks until DialogResult is set or
            // the window is closed.
            var dialog = new SendSaveDialog();
            dialog.SetSourceDataset(source);
            dialog.SetTargetDataset(destination);
            dialog.SetAnalysis(view);
            dialog.SetSourceName(sourceName);
            dialog.SetTargetName(targetName);

            dialog.Owner = owner;
            dialog.ShowDialog();
        }
    }
}
