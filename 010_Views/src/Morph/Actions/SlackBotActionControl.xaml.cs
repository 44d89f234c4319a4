/*
 * Edits a Slack bot action: ShowPropertiesOverride loads the action's connector, channel, content
 * type and text into the controls, GetPropertyChangesOverride reports which of those four differ
 * from the action, and Apply writes them back. The channel control gets its channel list on demand
 * through PickChannelFromList. That method uses the connector currently chosen in the connector
 * control and shows a cancelable blocking dialog while a SlackBotDriver fetches the list.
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
using Morph.DataDrivers.SlackBot;
using Morph.DataDrivers.SlackBot.Dto;
using Views;

namespace Morph.Actions;

internal partial class SlackBotActionControl
{
    private CancellationTokenSource _cts;

    public SlackBotActionControl()
    {
        InitializeComponent();
        // The channel control calls PickChannelFromList whenever it needs the list of channels to
        // choose from.
        ctlSelectedChannel.SetChannelLoader(PickChannelFromList);
    }

    public SlackBotAction CastedAction => (SlackBotAction)Action;

    public override void ShowPropertiesOverride()
    {
        ConnectorSelection.AutoSelectConnector<SlackBotDataConnector>(CastedAction.DataConnectorDefinition, false);
        // The connector control gets a Clone of the action's definition rather than the action's
        // own instance.
        ctlDataConnector.Initialize(SlackBotDataConnector.ClassName,
                                    GetProject(),
                                    CastedAction.DataConnectorDefinition.Clone());
        Channel = CastedAction.Channel.Clone();
        ContentType = CastedAction.ContentType;
        ParameterizedText = CastedAction.ParameterizedText;
        SetAvailabilityOfControls();
        // Raised once, after all four values are loaded.
        RaisePropertyChanged(EventArgs.Empty);
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        // Only values that differ are added, each with its name, the action's current value and
        // the edited value. Connector and channel use Equals; content type and text use
        // inequality, which for strings is ordinal.
        if (!DataConnectorDefinition.Equals(CastedAction.DataConnectorDefinition))
        {
            propertyChanges.AddItem(nameof(CastedAction.DataConnectorDefinition),
                                    CastedAction.DataConnectorDefinition, DataConnectorDefinition);
        }

        if (!Channel.Equals(CastedAction.Channel))
        {
            propertyChanges.AddItem(nameof(CastedAction.Channel),
                                    CastedAction.Channel, Channel);
        }


        if (ContentType != CastedAction.ContentType)
        {
            propertyChanges.AddItem(nameof(CastedAction.ContentType),
                                    CastedAction.ContentType, ContentType);
        }

        if (ParameterizedText != CastedAction.ParameterizedText)
        {
            propertyChanges.AddItem(nameof(CastedAction.ParameterizedText),
                                    CastedAction.ParameterizedText, ParameterizedText);
        }
    }

    public override void Apply()
    {
        // Only the connector definition is cloned on the way back; the other three values are
        // assigned as read from the controls.
        CastedAction.DataConnectorDefinition = DataConnectorDefinition.Clone();
        CastedAction.Channel = Channel;
        CastedAction.ContentType = ContentType;
        CastedAction.ParameterizedText = ParameterizedText;
    }

    private void SetAvailabilityOfControls()
    {
        Container.Resize();
    }

    private void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
    {
        Container.Resize();
    }

    private void rbContentType_Checked(object sender, RoutedEventArgs e)
    {
        // Skipped while isRefreshing is set, so checking a radio button while loading does not
        // trigger a resize.
        if (!isRefreshing)
        {
            SetAvailabilityOfControls();
        }
    }

    public DataConnectorDefinition DataConnectorDefinition => ctlDataConnector.DataConnectorDefinition;

    private SlackBotContentType ContentType
    {
        // Any state other than rbFirstRow checked maps to ParameterizedText.
        get => rbFirstRow.IsChecked.Value ? SlackBotContentType.FirstRow : SlackBotContentType.ParameterizedText;
        set
        {
            // Any value other than FirstRow selects the parameterized text option.
            if (value == SlackBotContentType.FirstRow)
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

    private SlackBotChannelSelection Channel
    {
        get => ctlSelectedChannel.GetSelection();
        // The selection is initialized together with the result of GetFirstInput.
        set => ctlSelectedChannel.Initialize(value, GetFirstInput());
    }

    private async Task<List<SlackChannel>> PickChannelFromList()
    {
        // A new token source is made for each call and is passed to the blocking dialog, so
        // cancelling the dialog cancels the driver's request.
        _cts = new CancellationTokenSource();
        try
        {
            SlackBotDataConnector dataConnector = ctlDataConnector.GetDataConnector<SlackBotDataConnector>();
            // A null connector is reported to the user, and the method returns null before any
            // dialog is shown.
            if (dataConnector == null)
            {
                MessageDialogs.ShowError(string.Format(Localize("Den valgte datakilde har ændret type.")), this);
                return null;
            }

            DialogLauncher.ShowBlockingDialog("Henter liste af kanaler...",
                                              _cts, null, 200);
            using (var driver = new SlackBotDriver(dataConnector))
            {
                List<SlackChannel> channels = await driver.GetListOfChannels(_cts.Token);
                DialogLauncher.OnDialogClosed();

                // A null or empty list is thrown as an exception so the catch block closes the
                // dialog and shows the message; the caller then gets null.
                if (channels == null || !channels.Any())
                {
                    throw new Exception("Der er ingen kanaler at vælge imellem!");
                }

                return channels;
            }
        }
        catch (Exception ex)
        {
            // The dialog is closed here too because the exception can occur before the
            // OnDialogClosed call in the try block. When the user cancelled, no error is shown and
            // null is returned.
            DialogLauncher.OnDialogClosed();
            if (!_cts.IsCancellationRequested)
            {
                ExceptionDialog.ShowException(ex, "Der opstod en fejl ved visning af kanalerne",
                                              Window.GetWindow(this));
            }

            return null;
        }
    }

    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // Opens the link's absolute URI.
        ProcessLauncher.OpenTarget(((Hyperlink)sender).NavigateUri.AbsoluteUri, null);
    }
}
