/*
 * Edits the settings of a Teams bot data connector, letting the user pick either a default bot or
 * a custom one with its own client ID and secret. ShowProperties copies the connector's values
 * into the form, Validate checks the custom fields, and Apply writes the form back to the
 * connector. Test runs a connection check against a temporary connector built from the current
 * form, so it does not change the edited one. The radio button and text change handlers show or
 * hide the custom fields and raise OnChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.TeamsBot;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.DataConnectors
{
    internal partial class TeamsBotDataConnectorControl : DataConnectorEditor
    {
        /// <summary>
        /// Token source for the running connection test. Cancel and the blocking dialog both use it
        /// to stop the test.
        /// </summary>
        private CancellationTokenSource? _cts;

        public TeamsBotDataConnectorControl() => InitializeComponent();

        /// <summary>
        /// Null when the editor was given a connector of a different type, and every method then
        /// does nothing.
        /// </summary>
        private TeamsBotDataConnector? CastedDataConnector => DataConnector as TeamsBotDataConnector;

        public override void ShowProperties()
        {
            if (CastedDataConnector is not null)
            {
                // The form shows the stored ID and secret only for a custom bot, so the default
                // values never appear in the text boxes.
                UseCustomBot = !CastedDataConnector.IsDefaultClientId;

                if (UseCustomBot)
                {
                    ClientId = CastedDataConnector.ClientId;
                    ClientSecret = CastedDataConnector.ClientSecret;
                }

                SetAvailabilityOfControls();
            }
        }

        public override bool Validate()
        {
            if (UseCustomBot)
            {
                // Checked only for a custom bot, because the default choice takes its values from
                // ApplyTo instead of from these fields.
                if (!txtClientId.ValidateInput(ResourceStrings.ResolveString(548484266), false, null, false)) return false;
                if (!txtClientSecret.ValidateInput(ResourceStrings.ResolveString(548484189), false, null, false)) return false;
            }

            return true;
        }

        public override void Apply() => ApplyTo(CastedDataConnector);

        public override void Cancel() => _cts?.Cancel();

        private void ApplyTo(TeamsBotDataConnector? dataConnector)
        {
            if (dataConnector is null) return;

            // With the default bot chosen, any text left in the custom fields is ignored and the
            // fixed default values are stored.
            dataConnector.ClientId = UseCustomBot ? ClientId : "<default-client-id>";
            dataConnector.ClientSecret = UseCustomBot ? ClientSecret : "<default-client-secret>";
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so testing is allowed either when the default bot is
        /// chosen or when both trimmed fields are non-empty. For example, a custom bot with a
        /// secret of only spaces cannot be tested.
        /// </summary>
        public override bool CanTest => !String.IsNullOrEmpty(ClientId) && !String.IsNullOrEmpty(ClientSecret) || !UseCustomBot;

        public override async Task Test()
        {
            if (CastedDataConnector is not null)
            {
                // Cancels any test that is still running before a new token source replaces the
                // old one.
                Cancel();

                _cts = new CancellationTokenSource();
                DialogLauncher.ShowBlockingDialog(Localize("Testing connection to the Microsoft Teams bot…"), _cts, GetOwnerWindow(), 200);

                try
                {
                    // The test uses a throwaway connector, so a test with unsaved edits leaves
                    // CastedDataConnector unchanged until Apply is called.
                    var dataConnector = new TeamsBotDataConnector();
                    ApplyTo(dataConnector);

                    using (var driver = new TeamsBotDriver(dataConnector))
                    {
                        // The driver is disposed before the result dialog opens, whether the test
                        // succeeds or fails.
                        await driver.TestConnectionAsync(_cts.Token);
                    }

                    DialogLauncher.OnDialogClosed();
                    MessageDialogs.ShowInformation(Localize("The connection is OK."), this);
                }
                catch (OperationCanceledException) when (_cts.IsCancellationRequested)
                {
                    // Do nothing
                }
                catch (Exception error)
                {
                    Loggers.Connectors.Error(error, "Tesing the connection to the Microsoft Teams bot failed");
                    DialogLauncher.OnDialogClosed();
                    ExceptionDialog.ShowException(error, "The connection test failed." + Environment.NewLine + "If you use the default Morph bot, " +
                        "the relevant Morph server may be down or experiencing issues.", Window.GetWindow(this));
                }
            }
        }

        /// <summary>
        /// The custom ID and secret grid is visible only while the custom bot option is checked.
        /// </summary>
        private void SetAvailabilityOfControls() => WpfUtil.SetVisibility(UseCustomBot, grdCustomBot);

        private string ClientId
        {
            // Trimmed, so leading or trailing spaces are never stored or tested.
            get => txtClientId.Text.Trim();
            set => txtClientId.Text = value;
        }

        private string ClientSecret
        {
            get => txtClientSecret.Text.Trim();
            set => txtClientSecret.Text = value;
        }

        private bool UseCustomBot
        {
            // Assumes IsChecked is never null, which is true as long as the radio button is not
            // three-state.
            get => rbUseCustomBot.IsChecked!.Value;
            // Checking either radio button fires its Checked handler, which updates the custom
            // grid's visibility and raises OnChanged.
            set { if (value) rbUseCustomBot.IsChecked = true; else rbUseTordaNixBot.IsChecked = true; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Called from WPF")]
        private void rbUseTordaNixBot_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            OnChanged(EventArgs.Empty);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Called from WPF")]
        private void rbUseCustomBot_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
            OnChanged(EventArgs.Empty);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Called from WPF")]
        private void TxtClientId_OnTextChanged(object sender, TextChangedEventArgs e) => OnChanged(EventArgs.Empty);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Called from WPF")]
        private void TxtClientSecret_OnTextChanged(object sender, TextChangedEventArgs e) => OnChanged(EventArgs.Empty);
    }
}
