/*
 * A WPF property editor for a Teams bot action: it copies the action's connector, channel, content
 * type and text into controls, reports each value that differs as a property change, and writes
 * the values back in Apply. The channel picker fetches its list on demand through
 * PickChannelFromList, which signs in interactively when the action holds no token string and
 * retries once after a UI-required sign-in error. PickChannelFromList and Authorize share one
 * cancellation source, which Authorize expects to have been created already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.TeamsBot;
using Morph.DataServices;
using Morph.Parameters;
using Morph.Wpf.Common.Auth;
using Views;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for TeamsBotActionControl.xaml
    /// </summary>
    internal partial class TeamsBotActionControl
    {
        /// <summary>
        /// Created anew by each channel fetch and shared with Authorize; cancelling it, either from
        /// the blocking dialog or from a cancelled sign-in, makes the fetch return null.
        /// </summary>
        private CancellationTokenSource? _cts;

        public TeamsBotActionControl()
        {
            InitializeComponent();
            // The picker calls PickChannelFromList when it needs the list of channels.
            ctlSelectedChannel.SetChannelsProvider(PickChannelFromList);
        }

        public TeamsBotAction CastedAction => (TeamsBotAction)Action;

        public override void ShowPropertiesOverride()
        {
            // Auto-selection acts on the action's own definition before the control receives a
            // clone, so later edits in the control stay off the action until Apply.
            ConnectorSelection.AutoSelectConnector<TeamsBotDataConnector>(CastedAction.DataConnectorDefinition, false);
        
            ctlDataConnector.Initialize(DataConnectorControlsGroup.TeamsBot, GetProject(), CastedAction.DataConnectorDefinition.Clone());        

            // Cloned so that editing the selection leaves the action's channel unchanged until
            // Apply; the setter also passes the first input to the picker.
            Channel = CastedAction.Channel.Clone();

            ContentType = CastedAction.ContentType; 
            ParameterizedText = CastedAction.ParameterizedText;

            SetAvailabilityOfControls();
            RaisePropertyChanged(EventArgs.Empty);
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            // Each value is compared with the action's current one, and only the differing ones
            // are added, each with its old and new value.
            if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
            {
                propertyChanges.AddItem(nameof(TeamsBotAction.DataConnectorDefinition), CastedAction.DataConnectorDefinition, DataConnectorDefinition);
            }
            if (!Channel.Equals(CastedAction.Channel))
            {
                propertyChanges.AddItem(nameof(TeamsBotAction.Channel), CastedAction.Channel, Channel);
            }
            if (ContentType!=CastedAction.ContentType)
            {
                propertyChanges.AddItem(nameof(TeamsBotAction.ContentType), CastedAction.ContentType, ContentType);
            }
            if (ParameterizedText != CastedAction.ParameterizedText)
            {
                propertyChanges.AddItem(nameof(TeamsBotAction.ParameterizedText), CastedAction.ParameterizedText, ParameterizedText);
            }
        }

        public override void Apply()
        {
            // Cloned because the getter returns the connector control's live definition object.
            CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
            CastedAction.Channel = Channel;
            CastedAction.ContentType = ContentType;
            CastedAction.ParameterizedText = ParameterizedText;
        }

        private void SetAvailabilityOfControls()
        {
            Container.Resize();
        }

        public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

        private TeamsBotContentType ContentType
        {
            // A checked first-row button gives FirstRowAsMessage; an unchecked one gives
            // ParameterizedText. The null-forgiving access expects IsChecked to hold a value.
            get => rbFirstRow.IsChecked!.Value ? TeamsBotContentType.FirstRowAsMessage : TeamsBotContentType.ParameterizedText;
            set
            {
                // Any value other than FirstRowAsMessage selects the parameterized-text button.
                if (value == TeamsBotContentType.FirstRowAsMessage)
                {
                    rbFirstRow.IsChecked = true;
                }
                else 
                {
                    rbParameterizedText.IsChecked = true;
                }
            }
        }

        private string ParameterizedText
        {
            get => ctlParameterizedText.Text;
            set => ctlParameterizedText.Text = value;
        }

        private TeamsBotChannelSelection? Channel
        {
            get => ctlSelectedChannel.Item;
            set => ctlSelectedChannel.Initialize(value, GetFirstInput());
        }

        private void ctlDataConnector_LayoutChanged(object? sender, EventArgs e)
        {
            Container.Resize();
        }

        private void rbContentType_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Skipped while isRefreshing is set, so loading values does not trigger resizing.
            if (!isRefreshing)
                SetAvailabilityOfControls();
        }

        private async Task<List<Tuple<string, string>>?> PickChannelFromList()
        {
            // Returns null without contacting the service when the connector fails its
            // required-field check.
            if (!ctlDataConnector.ValidateRequired())
                return null;

            TeamsBotDataConnector dataConnector = ctlDataConnector.GetDataConnector<TeamsBotDataConnector>();

            bool isReAuthenticated = false;
            _cts = new CancellationTokenSource();

            // In practice at most two passes: the first signs in only if no token string is
            // stored; if the driver then throws MsalUiRequiredException, the flag forces a fresh
            // sign-in on the second pass, and any further failure returns null.
            while (true)
            {
                if (string.IsNullOrEmpty(CastedAction.Msal) || isReAuthenticated)
                {
                    await Authorize();
                }

                try
                {
                    // A sign-in cancelled in Authorize has already cancelled the token, so the
                    // fetch stops here before showing the dialog.
                    if (_cts.IsCancellationRequested)
                        return null;

                    DialogLauncher.ShowBlockingDialog("Connecting...", _cts, null, 200);

                    using TeamsBotDriver driver = new(CastedAction.Msal!, dataConnector.ClientId);
                    var channels = await driver.GetListOfChannels(_cts.Token);

                    // A null or empty result is treated as a failure and reported by the catch
                    // below.
                    if (channels == null || !channels.Any())
                        throw new Exception("Cannot get list of the channels");

                    DialogLauncher.OnDialogClosed();

                    return channels;
                }
                catch (Exception ex)
                {
                    if (!isReAuthenticated && ex.GetType().Name == "MsalUiRequiredException")
                    {
                        DialogLauncher.OnDialogClosed();
                        isReAuthenticated = true;
                    }
                    else
                    {           
                        DialogLauncher.OnDialogClosed();

                        // When the user cancelled, the dialog simply closes without an error
                        // message.
                        if(!_cts.IsCancellationRequested)
                            ExceptionDialog.ShowException(ex, $"Failed to load list of the channels", Window.GetWindow(this));

                        return null; // Vyskakující okno již obsahuje detailní informace o chybě.
                    }
                }
            }
        }

        private async Task Authorize()
        {
            try
            {
                var dataConnector = ctlDataConnector.GetDataConnector<TeamsBotDataConnector>();

                var result = await TeamsBotAuthenticator.AuthenticateInteractiveAsync(
                    new AzureAdAuthenticationRequest { ClientId = dataConnector.ClientId },
                    WpfAzureInteractiveAuthFeature.Instance,
                    _cts!.Token);

                // The token string is written directly to the action rather than through Apply, so
                // later fetches reuse it without signing in again.
                CastedAction.Msal = result.MsalString;
            }
            catch (OperationCanceledException)
            {
                // Cancelling the shared source tells PickChannelFromList to give up on its next
                // check.
                _cts!.Cancel();
            }
            catch (Exception ex)
            {
                // Other sign-in errors are shown, the stored token string is left unchanged, and
                // the caller still goes on to try the fetch.
                ExceptionDialog.ShowException(ex, "Cannot retrieve access token", Window.GetWindow(this));
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the hyperlink's absolute URI through ProcessLauncher.
            ProcessLauncher.OpenTarget(((Hyperlink)sender).NavigateUri.AbsoluteUri, null);
        }
    }
}
