/*
 * Hosts a shared connector-management control in a resizable modal window and adds window-level
 * behaviour around it. The constructor restores the saved location, size and control settings,
 * wires the shared control's selection callback and subscribes to clipboard changes. On Loaded,
 * the requested class filter and connector selection are applied. Closing removes the subscription
 * and saves settings, and asks the launcher to reload connectors only when the shared control
 * reports changes. The static ShowDataConnectorsDialog entry point shows the window modally and
 * then raises DataConnectorsChanged for every caller, whether or not anything changed.
 */
using Morph.CSContracts.DataConnectors;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using Views;

namespace Morph.DataConnectors
{
    /// <summary>
    /// Interaction logic for DataConnectorsDialog.xaml
    /// </summary>
    internal partial class DataConnectorsDialog : DialogWindowBase
    {
        /// <summary>
        /// Both are set through the object initializer in ShowDataConnectorsDialog, which runs
        /// after the constructor, so they can only be used once the window has loaded. An empty
        /// value means no filter or no preselection.
        /// </summary>
        public string SelectedClass { get; set; } = string.Empty;
        public string SelectedName { get; set; } = string.Empty;

        public DataConnectorsDialog()
        {
            InitializeComponent();
            ReadSettings();
            // Re-evaluates the Query button whenever the shared control's selection changes.
            ctlShared.SelectionChangedCallback = SetAvailabilityOfControls;
            // A handler on a static singleton keeps this window reachable until OnClosed removes
            // it again.
            ClipboardMonitor.Instance.ClipboardChanged += clipboardMonitor_ClipboardChanged;
        }

        protected override bool HasMaximizeButton
        {
            get { return true; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing lets the size restored by ReadSettings stand instead of being
            // recomputed from the content.
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosed(EventArgs e)
        {
            ctlShared.Close();
            DataConnectorRepositoryManager.Cancel();
            ClipboardMonitor.Instance.ClipboardChanged -= clipboardMonitor_ClipboardChanged;
            SaveSettings();
            // The reload is skipped when nothing was edited, while DataConnectorsChanged is still
            // raised by ShowDataConnectorsDialog after every close.
            if (ctlShared.HasChanges)
            {
                LauncherClient.ReloadDataConnectors();
            }

            base.OnClosed(e);
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            FilterAndSelect();
            SetAvailabilityOfControls();
        }

        private void clipboardMonitor_ClipboardChanged(object? sender, EventArgs e)
        {
            ctlShared.SetAvailabilityOfControls();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenDataConnectorsHelp();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveConnector != null)
            {
                Close();
                // Only the connector's name is passed on: both the remembered selection and the
                // query window refer to the connector by name.
                ConnectorSelection.RememberConnector(ActiveConnector.Name, true);
                Queries.QueryWindow.ShowQueryWindow(ActiveConnector.Name, true, false);
            }
        }

        private void SetAvailabilityOfControls()
        {
            // Only database connectors can be queried. With no selection the is test is false, so
            // the button stays disabled.
            WpfUtil.EnableControls(ActiveConnector is DbDataConnectorBase, btnQuery);
        }

        private DataConnectorBase? ActiveConnector
        {
            get { return ctlShared.ActiveConnector; }
        }

        private void FilterAndSelect()
        {
            if (!string.IsNullOrEmpty(SelectedClass))
            {
                ctlShared.Filter(SelectedClass);
            }

            if (!string.IsNullOrEmpty(SelectedName))
            {
                ctlShared.Select(SelectedName);
            }
        }

        private void ReadSettings()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.DataConnectorsDialogConfiguration.GetValues());
            ctlShared.ReadSettings();
        }

        private void SaveSettings()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.DataConnectorsDialogConfiguration.GetValues());
            ctlShared.SaveSettings();
        }

        #region DataConnectorsChanged event

        /// <summary>
        /// Occurs after the data connectors dialog has been closed.
        /// </summary>
        public static event EventHandler? DataConnectorsChanged;

        /// <summary>
        /// Raises the DataConnectorsChanged event.
        /// </summary>
        public static void OnDataConnectorsChanged(object? sender, EventArgs e)
        {
            if (DataConnectorsChanged != null)
            {
                DataConnectorsChanged(sender, e);
            }
        }

        #endregion

        public static void ShowDataConnectorsDialog(Window? owner = null)
        {
            ShowDataConnectorsDialog(string.Empty, string.Empty, owner);
        }

        public static void ShowDataConnectorsDialog(string selectedClass, string selectedName, Window? owner = null)
        {
            var DataConnectorsDialog = new DataConnectorsDialog { SelectedClass = selectedClass, SelectedName = selectedName };
            // Falls back to the main window when no owner is given.
            DataConnectorsDialog.Owner = owner ?? Global.MainWindow;
            DataConnectorsDialog.ShowDialog();
            // ShowDialog blocks until the window closes, so subscribers are notified only after
            // OnClosed has saved settings and possibly reloaded connectors.
            OnDataConnectorsChanged(DataConnectorsDialog, EventArgs.Empty);
        }
    }
}
