/*
 * Shows or hides parts of the incoming request editor according to the server link connection
 * state. When no server link is configured, a row with a button for configuring one is shown;
 * otherwise the populate button is shown, and it opens a dialog for the action. OnInitialized
 * subscribes to connection state changes, and Dispose removes that subscription.
 */
using Morph.CSContracts.Actions;
using Morph.ServerLink;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using Views;

namespace Morph.Actions;

/// <summary>
/// Represents the control for Incoming HTTP request action properties
/// </summary>
internal partial class IncomingHttpRequestActionControl: ActionEditorBase
{
    #region Constructors

    public IncomingHttpRequestActionControl()
    {
        InitializeComponent();

        // Adds a button to the lblServerLink row and attaches btnServerLink_Click to it.
        lblServerLink.AddRowButton(ResourceStrings.GetString(548619133), 75, 5, HorizontalAlignment.Center,
                                       btnServerLink_Click);
    }

    #endregion

    #region Properties

    public IncomingHttpRequestAction CastedAction => (IncomingHttpRequestAction)Action;

    #endregion

    #region Overridden methods

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // Dispose removes this same handler.
        ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
    }

    public override void ShowPropertiesOverride()
    {
        SetAvailabilityOfControls();
    }

    public override void Dispose()
    {
        ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
    }

    #region Helper methods

    /// <summary>
    /// Both overrides are left empty, so this editor subscribes to no property changes.
    /// </summary>
    protected override void SubscribePropertyChanged()
    {
        // No property changed operations
    }

    protected override void UnsubscribePropertyChanged()
    {
        // No property changed operations
    }
    #endregion

    #endregion

    #region Instance methods

    #region Helper methods

    private void SetAvailabilityOfControls()
    {
        // The two visibilities are always opposite: NotConfigured shows only lblServerLink, and
        // any other state shows only btnPopulate.
        WpfUtil.SetVisibility(ServerLinkManager.GetConnectionState() == ConnectionState.NotConfigured, lblServerLink);

        // Button populate visible when there's valid server link
        WpfUtil.SetVisibility(ServerLinkManager.GetConnectionState() != ConnectionState.NotConfigured, btnPopulate);
    }

    #endregion

    private void serverLinkManager_StatusChanged(object sender, EventArgs e)
    {
        SetAvailabilityOfControls();
    }

    private async void btnServerLink_Click(object sender, RoutedEventArgs e)
    {
        // This method does not update visibility itself; that is left to
        // serverLinkManager_StatusChanged.
        await ServerLinkPanel.ConfigureServerLink(false, Window.GetWindow(this));
    }

    private void btnPopulate_Click(object sender, RoutedEventArgs e)
    {
        // Passes the live action and the Container to the dialog.
        IncomingHttpRequestDialog.ShowDialog(CastedAction, Container);
    }

    #endregion
}
