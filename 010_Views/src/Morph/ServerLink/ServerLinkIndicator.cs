/*
 * Shows the current server connection by swapping one prebuilt element into Content: a panel with
 * an animated icon while connecting, a failure panel whose tooltip holds the connection message, a
 * text naming the selected space when connected, or a "not configured" text. The constructor
 * builds all four once. Initialize draws the current state and then subscribes to connection-state
 * and selected-space changes, and both handlers redraw through the same method.
 * UnsubscribeFromServerLinkManagerEvents removes exactly those two handlers, so it pairs with
 * Initialize.
 */
using Morph.CSContracts;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Views;

namespace Morph.ServerLink
{
  internal class ServerLinkIndicator : UserControl
  {
    #region Fields

    private readonly StackPanel _pnlConnecting;
    private readonly StackPanel _pnlFailed;
    private readonly TextBlock _tbConnected;
    private readonly TextBlock _tbNotConfigured;

    /// <summary>
    /// One icon instance is reused across every state change, so its animation keeps running until
    /// ShowServerLinkStatus stops it when the state is no longer Connecting.
    /// </summary>
    private readonly AssetTypeIcon _imgRefresh = new AssetTypeIcon();

    #endregion

    #region Public methods

    public ServerLinkIndicator()
    {
      // Connecting
      _pnlConnecting = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
      _pnlConnecting.Children.Add(_imgRefresh);
      _pnlConnecting.Children.Add(ControlFactory.CreateTextBlock(Morph.CSContracts.Localization.Localizer.Localize(TextIds.Connecting), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null));

      // Failed
      _pnlFailed = ControlFactory.CreateStackPanel(Orientation.Horizontal, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch);
      _pnlFailed.Children.Add(ControlFactory.CreateImage(Global.OverlayInvalidImageSource, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null));
      _pnlFailed.Children.Add(ControlFactory.CreateTextBlock(Morph.CSContracts.Localization.Localizer.Localize(TextIds.FailedToConnect), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null));

      // Connected to ...
      _tbConnected = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);

      // Not configured
      _tbNotConfigured = ControlFactory.CreateTextBlock(Morph.CSContracts.Localization.Localizer.Localize(TextIds.NotConfigured), null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);
      _tbNotConfigured.ToolTip = Morph.CSContracts.Localization.Localizer.Localize(TextIds.ConfigureServerLink);
    }

    public void Initialize()
    {
      // Drawing before subscribing means the indicator is correct even if no change event ever
      // arrives.
      ShowServerLinkStatus();

      ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);

      ServerLinkManager.AddSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
    }

    /// <summary>
    /// Removes the same two handlers that Initialize added; without this call they stay registered
    /// with ServerLinkManager.
    /// </summary>
    public void UnsubscribeFromServerLinkManagerEvents()
    {
      ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
      ServerLinkManager.RemoveSelectedSpaceChanged(serverLinkManager_SelectedSpaceNameChanged);
    }

    #endregion

    #region Event handlers

    private void serverLinkManager_StatusChanged(object sender, EventArgs e)
    {
      ShowServerLinkStatus();
    }

    private void serverLinkManager_SelectedSpaceNameChanged(object sender, EventArgs e)
    {
      ShowServerLinkStatus();
    }

    #endregion

    #region Non-public methods

    private void ShowServerLinkStatus()
    {
      // Stop the animation of the indicator that shows "Connecting".
      if (ServerLinkManager.GetConnectionState() != ConnectionState.Connecting) _imgRefresh.StopAnimation();

      // The state is read again for the switch. Each listed case replaces Content, and any other
      // value leaves the previous content on screen.
      switch (ServerLinkManager.GetConnectionState())
      {
        case ConnectionState.Connecting:
          _imgRefresh.StartAnimation();
          Content = _pnlConnecting;
          break;

        case ConnectionState.Connected:
          // If the selected space is accessible, the ConnectedAsX text is used as the format,
          // otherwise the Host text. In both cases the localized selected space name fills the
          // placeholder.
          var format = ServerLinkManager.HasAccessToSpace(ServerLinkManager.GetSelectedServerLink().SelectedSpaceName) ? Morph.CSContracts.Localization.Localizer.Localize(TextIds.ConnectedAsX) : Morph.CSContracts.Localization.Localizer.Localize(TextIds.Host);
          _tbConnected.Text = string.Format(format, Morph.CSContracts.Localization.Localizer.Localize(ServerLinkManager.GetSelectedServerLink().SelectedSpaceName));
          Content = _tbConnected;
          break;

        case ConnectionState.Failed:
          // The tooltip is set on every redraw while Failed, so it always shows the most recent
          // connection message.
          _pnlFailed.ToolTip = ServerLinkManager.GetConnectionMessage();
          Content = _pnlFailed;
          break;

        case ConnectionState.NotConfigured:
          Content = _tbNotConfigured;
          break;
      }
    }

    #endregion
  }
}
