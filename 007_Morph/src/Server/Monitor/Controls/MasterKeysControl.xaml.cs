/*
 * Lets the user export the active vault key to a password-protected file and import one back, each
 * through a save or open dialog followed by PasswordInputDialog. The owner must hand in the vault
 * service with UseServerVault before either button is used, and may hand in a hub registry that
 * records the hash of each exported key. SetAvailabilityOfControls disables both buttons while
 * IsServiceRunningCallback reports the service as running, and import asks that callback again
 * when clicked. Failures in the dialogs and vault calls are caught and shown as a localized error
 * box owned by the enclosing window.
 */
using System;
using System.Windows;

using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using Morph.Server.Monitor.Services;
using System.Windows.Controls;
using Microsoft.Win32;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.Monitor.Controls
{
    /// <summary>
    /// Interaction logic for MasterKeysControl.xaml
    /// </summary>
    internal partial class MasterKeysControl : UserControl
    {
        /// <summary>
        /// Set by UseServerVault; without it a click fails inside the try block and ends in the
        /// error box.
        /// </summary>
        private VaultManipulationService _vaultService;
        /// <summary>
        /// Optional; null skips recording the exported key hash.
        /// </summary>
        private HubRegistryService _hubRegistry;
        public int Port { get; set; }
        /// <summary>
        /// Callback that returns true if the Windows service is currently running.
        /// </summary>
        public Func<bool> IsServiceRunningCallback { get; set; }

        public MasterKeysControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no argument the state comes from IsServiceRunningCallback; if that is also null the
        /// value stays null, counts as not running and leaves both buttons enabled. Passing true
        /// disables them, false enables them.
        /// </summary>
        public void SetAvailabilityOfControls(bool? isServiceRunning = null)
        {
            if (isServiceRunning == null)
            {
                isServiceRunning = IsServiceRunningCallback?.Invoke();
            }
            WpfUtil.EnableControls(!isServiceRunning.GetValueOrDefault(), btnExportKey, btnImportKey);
        }

        private void BtnExportKey_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "TordaNix Master Key files (*.emkey)|*.emkey|All files (*.*)|*.*",
                    FilterIndex = 1,
                    FileName = $"masterkey_{DateTime.Now:yyyyMMddHHmmss}.emkey"
                };
                if (!dialog.ShowDialog().GetValueOrDefault())
                    return;

                // AskForPassword returns null on cancel, which cancels the export.
                var password = PasswordInputDialog.AskForPassword(Localize("Enter password for the key"));
                if (password == null)
                    return;
                // The returned hash reaches the registry only after the export call returns; an
                // exception from it skips the recording.
                string hash = _vaultService.ExportActiveKey(password, dialog.FileName);
                _hubRegistry?.NoteExportedMasterKey(hash);
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ErrorMessageBox(Localize("Failed to export master key. ") + ex.Message, owner: Window.GetWindow(this));
            }
        }

        private void BtnImportKey_OnClick(object sender, RoutedEventArgs e)
        {
            // Checked at click time, so an import is refused even if the buttons were left enabled
            // after the service started.
            if (IsServiceRunningCallback?.Invoke() ?? false)
            {
                MessageBoxUtil.ErrorMessageBox(Localize("Cannot import master key while the Hub is running. Please, stop the Hub first."), owner: Window.GetWindow(this));
                return;
            }

            try
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "TordaNix Master Key files (*.emkey)|*.emkey|All files (*.*)|*.*",
                    FilterIndex = 1
                };
                if (!dialog.ShowDialog().GetValueOrDefault())
                    return;

                var password = PasswordInputDialog.AskForPassword(Localize("Enter password for the key"));
                if (password == null)
                    return;
                _vaultService.ImportKey(password, dialog.FileName);
                MessageBoxUtil.InformationMessageBox(Localize("Master key imported successfully."), owner: Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ErrorMessageBox(Localize("Failed to import master key. ") + ex.Message, owner: Window.GetWindow(this));
            }
        }

        public bool ReadSettings(ServerSettings serverSettings)
        {
            Port = serverSettings.Port;
            return Port > 0;
        }

        string Localize(string str)
        {
            return Localizer.Localize(this, str) ?? string.Empty;
        }

        public void UseServerVault(VaultManipulationService vaultService)
        {
            _vaultService = vaultService;
        }

        public void UseHubRegistry(HubRegistryService hubRegistry)
        {
            _hubRegistry = hubRegistry;
        }
    }
}
