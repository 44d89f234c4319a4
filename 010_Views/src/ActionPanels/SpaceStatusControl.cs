/*
 * Shows one of four prebuilt views for the application's phase, read from AppState.fdy(): a busy
 * indicator while Starting, a name line while Running, an icon-and-text panel with an error
 * tooltip when Failed, and plain text when Stopped. The constructor builds all the views once, and
 * UpdateContent only swaps Content between them. RunRefreshAsync renders immediately, passes its
 * status and Space handlers to AppState.fec and fee, then awaits AppState.fdv with a token that
 * CancelRefresh can cancel. SubscribeEvents passes the same handlers to fed and fef.
 */
using System.Threading.Tasks;
using static ActionPanels.Workspace2;
using static ActionPanels.ResourceStrings;
using static ControlFactory;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActionPanels
{
    /// <summary>
    /// The control that indicates whether or not the server is running, 
    /// as well as the name of the current Space.
    /// </summary>
    internal sealed class SpaceStatusControl : UserControl
    {
        public SpaceStatusControl()
        {
            this.busyPanel = bgj(Orientation.Horizontal, default(Thickness?), default(double?));
            // busyIndicator is set by its field initializer, which runs before this constructor
            // body, so it is not null here.
            this.busyPanel.Children.Add(this.busyIndicator);
            this.busyPanel.Children.Add(bfz(alk(-1450426161), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false));

            this.errorPanel = bgj(Orientation.Horizontal, default(Thickness?), default(double?));
            this.errorPanel.Children.Add(bgd(aqk(), 16.0, 16.0, default(Thickness?), HorizontalAlignment.Left, VerticalAlignment.Center, default(bool?)));
            this.errorPanel.Children.Add(bfz(alk(-1450426126), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false));

            // Starts empty; UpdateContent fills it each time the Running phase is shown.
            this.spaceNameText = bfz(string.Empty, default(Thickness?), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false);
            this.notRunningText = bfz(alk(-1450426090), default(Thickness?), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false);
            this.notRunningText.ToolTip = alk(-1450426064);
        }

        private StackPanel busyPanel;
        private StackPanel errorPanel;
        private TextBlock spaceNameText;
        private TextBlock notRunningText;

        /// <summary>
        /// Null until RunRefreshAsync runs, so calling CancelRefresh before then does nothing.
        /// </summary>
        private CancellationTokenSource refreshCancellation;
        private BusyIndicator busyIndicator = new BusyIndicator();


        /// <summary>
        /// Shows the current status and keeps it updated whenever the status or the Space changes.
        /// </summary>
        public async Task RunRefreshAsync()
        {
            this.UpdateContent();

            AppState.fec(this.OnStatusChanged);
            AppState.fee(this.OnSpaceChanged);

            // Each call makes a new source, replacing the one that CancelRefresh would cancel.
            this.refreshCancellation = new CancellationTokenSource();
            await AppState.fdv(this.refreshCancellation.Token);
        }


        public void CancelRefresh()
        {
            refreshCancellation?.Cancel();
        }


        public void SubscribeEvents()
        {
            AppState.fed(this.OnStatusChanged);
            AppState.fef(this.OnSpaceChanged);
        }


        private void OnStatusChanged(object sender, EventArgs e) { this.UpdateContent(); }
        private void OnSpaceChanged(object sender, EventArgs e) { this.UpdateContent(); }


        private void UpdateContent()
        {
            // Every phase except Starting calls hdg() on the indicator; only Starting calls hdf().
            if (AppState.fdy() != AppPhase.Starting) { busyIndicator.hdg(); }

            switch (AppState.fdy())
            {
                case AppPhase.Stopped:
                    this.Content = notRunningText;
                    break;
                case AppPhase.Starting:
                    busyIndicator.hdf();
                    this.Content = this.busyPanel;
                    break;
                case AppPhase.Running:
                    this.spaceNameText.Text = alk(-1450426048) +
                        AppState.fdm().SelectedSpaceName;
                    this.Content = this.spaceNameText;
                    break;
                case AppPhase.Failed:
                    // The tooltip is read again from AppState.fdw() on every update in the Failed
                    // phase.
                    this.errorPanel.ToolTip = AppState.fdw();
                    this.Content = this.errorPanel;
                    break;
                // Any other phase leaves the previous Content in place.
                default:
                    break;
            }
        }


    }
}
