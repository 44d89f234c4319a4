using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for the server connection settings window.
    /// </summary>
    internal sealed partial class ServerLinkDialog : BaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerLinkDialog" /> class.
        /// </summary>
        public ServerLinkDialog()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Initialize view.
        /// </summary>
        private void Init()
        {
            try
            {
                // server connection autodial
                SetAutoDial(StringUtil.StringStartsWithCaseInsensitive((string)Registry.GetValue(ResourceStrings.GetString(-1182759916), ResourceStrings.GetString(-1182759846), string.Empty), AppState.GetServerProgramPath()));
                SetHideTagsPanel(AppState.GetConfiguration().HideTagsPanel);
                SetRadioDefaultServer(AppState.GetConfiguration().UseDefaultServerLink);

                // init space combo
                serverList.SelectedItemChanged -= OnServerListSelectionChanged;
                // When the default link is used, empty host and space names are passed so no list
                // entry is preselected.
                serverList.LoadServers(AppState.GetServerConfigurationReader().ReadServerLinks(), AppState.GetConfiguration().UseDefaultServerLink ? string.Empty : AppState.GetConfiguration().ServerHostAndPort, AppState.GetConfiguration().UseDefaultServerLink ? string.Empty : AppState.GetConfiguration().SpaceName);

                // hook event after init call
                serverList.SelectedItemChanged += OnServerListSelectionChanged;
            }
            catch (Exception e)
            {
                MessageDialogs.ShowException(e, "Initialize server connection settings window", null);
            }
        }

        /// <summary>
        /// Save server connection changes and close dialog.
        /// </summary>
        public void Save()
        {
            // Failing validation leaves the dialog open and writes nothing to the registry or the
            // settings.
            if (!ValidateComboSpace())
            {
                return;
            }

            try
            {
                // The registry is written before the settings, so an exception in a later step
                // still leaves the autodial change in place.
                SaveAutoDialScriptLocations();

                // server connection hidden tags
                AppState.GetConfiguration().HideTagsPanel = GetHideTagsPanel();

                // property change
                var settingsChanged = SaveServerSpaceSelection();

                // store in settings class
                AppState.SaveConfiguration();

                // The monitor is only restarted when the server link actually changed; changing
                // only the tags option or autodial keeps the current connection.
                if (settingsChanged)
                {
                    // dispose connection and connect again
                    AppState.GetInstance().SyncServerAsync();
                }

                DialogResult = true;
            }
            catch (Exception e)
            {
                MessageDialogs.ShowException(e, "Saving changes to server connection", null);
            }
        }

        /// <summary>
        /// Validates the server space selection.
        /// </summary>
        /// <returns>True if the default server is used or a server space is selected.</returns>
        private bool ValidateComboSpace()
        {
            // EnsureSelected only runs when the other server option is chosen, so the default
            // link never needs a selected space.
            return RadioDefaultServer() || serverList.EnsureSelected("Selection server space", null);
        }

        /// <summary>
        /// Saves the server space selection. Returns true if and only if settings have changed.
        /// </summary>
        /// <returns>True if the settings have changed.</returns>
        private bool SaveServerSpaceSelection()
        {
            var oldUseDefaultServerLink = AppState.GetConfiguration().UseDefaultServerLink;
            var oldServerHostAndPort = AppState.GetConfiguration().ServerHostAndPort;
            var oldSpaceName = AppState.GetConfiguration().SpaceName;
            AppState.GetConfiguration().UseDefaultServerLink = RadioDefaultServer();
            // With the default link the stored host and space are kept unchanged, so they only
            // count as changed through the flag.
            if (!RadioDefaultServer())
            {
                AppState.GetConfiguration().ServerHostAndPort = GetServerSpace().ServerHostAndPort;
                AppState.GetConfiguration().SpaceName = GetServerSpace().Name;
            }

            return oldUseDefaultServerLink != AppState.GetConfiguration().UseDefaultServerLink ||
                oldServerHostAndPort != AppState.GetConfiguration().ServerHostAndPort ||
                oldSpaceName != AppState.GetConfiguration().SpaceName;
        }

        /// <summary>
        /// Store server connection after selections.
        /// </summary>
        private void SaveAutoDialScriptLocations()
        {
            if (GetAutoDial())
            {
                // create key, if needed
                Registry.SetValue(ResourceStrings.GetString(-1182759916), ResourceStrings.GetString(-1182759846), AppState.GetServerProgramPath() + ResourceStrings.GetString(-1182759709));
            }
            else
            {
                // remove key, if needed
                using (var k = Registry.CurrentUser.OpenSubKey(ResourceStrings.GetString(-1182759691), true))
                {
                    // Deleting is skipped when the key or the value is missing, so turning off an
                    // autodial that is already off does nothing.
                    if (k != null && k.GetValueNames().Contains(ResourceStrings.GetString(-1182759846)))
                    {
                        k.DeleteValue(ResourceStrings.GetString(-1182759846));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the OK button.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Selects the other server option when the server space selection changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnServerListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a space switches away from the default server, because
            // SetRadioDefaultServer(false) checks defaultLinkRadio.
            SetRadioDefaultServer(false);
        }

        /// <summary>
        /// Get autodial widget value.
        /// </summary>
        /// <returns>The value.</returns>
        private bool GetAutoDial()
        {
            return defaultLinkToggle.IsChecked.Value;
        }

        /// <summary>
        /// Sets the autodial widget value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetAutoDial(bool value)
        {
            defaultLinkToggle.IsChecked = value;
        }

        /// <summary>
        /// Gets the hide tags panel widget value.
        /// </summary>
        /// <returns>The value.</returns>
        private bool GetHideTagsPanel()
        {
            return hideTagsToggle.IsChecked.Value;
        }

        /// <summary>
        /// Sets the hide tags panel widget value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetHideTagsPanel(bool value)
        {
            hideTagsToggle.IsChecked = value;
        }

        /// <summary>
        /// Gets the default server button value.
        /// </summary>
        /// <returns>The value.</returns>
        private bool RadioDefaultServer()
        {
            // This reads customLinkRadio, which SetRadioDefaultServer checks for true, so the two
            // stay consistent even though the names look swapped.
            return customLinkRadio.IsChecked.Value;
        }

        /// <summary>
        /// Sets the default server button value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetRadioDefaultServer(bool value)
        {
            if (value)
            {
                customLinkRadio.IsChecked = true;
            }
            else
            {
                defaultLinkRadio.IsChecked = true;
            }
        }

        /// <summary>
        /// Gets the selected server space.
        /// </summary>
        /// <returns>The value.</returns>
        private ServerSpace GetServerSpace()
        {
            return serverList.GetCurrentSelection();
        }

        /// <summary>
        /// Shows the server connection dialog.
        /// </summary>
        /// <returns>True if and only if the settings have been saved.</returns>
        public static bool ShowServerLinkDialog()
        {
            // Closing without saving leaves DialogResult null, which is read as false.
            return new ServerLinkDialog().ShowDialog().GetValueOrDefault();
        }
    }
}
