/*
 * Shows a status line for the file-system link and offers buttons to reconfigure the link or
 * return to the start screen. RefreshStatusText checks the shared computation monitor first and
 * then the link manager's status.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using static Morph.Global;
using Morph.DataDrivers.Computations;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ServerLinkStatusView.xaml
    /// </summary>
    internal sealed partial class ServerLinkStatusView : UserControl
    {
        public ServerLinkStatusView()
        {
            InitializeComponent();
        }

        private async void m_setupButton_Click(object sender, RoutedEventArgs e)
        {
            // The start screen is shown only after the configuration reset has finished.
            await ServerLinkManager.ResetConfigAsync(CancellationToken.None);
            MainWindow.ExplorerAppControl.ShowStartScreen();
        }

        private void m_browseButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ExplorerAppControl.SetStartPageVisible(true);
            MainWindow.ExplorerAppControl.ShowStartScreen();
        }

        public void RefreshStatusText()
        {
            string statusText = "Browsing file system: ";

            // A monitor failure takes priority over any link status. Its detail text is ensured to
            // end with a period.
            if (ComputationMonitorHost.GetMonitor().State == ComputationMonitor.MonitorState.Failed)
            {
                statusText += StringUtil.AppendIfNotEndsWith(ComputationMonitorHost.GetMonitor().ErrorStateDetail, ".", false);
            }
            else if (ServerLinkManager.Status == ConnectionState.NotConfigured)
            {
                statusText += "Filesystem not configured";
            }
            else if (ServerLinkManager.Status == ConnectionState.Failed)
            {
                statusText += "Error checking filesystem";
                if (!String.IsNullOrEmpty(ServerLinkManager.GetStatusMessage()))
                {
                    statusText = statusText + ": " + StringUtil.AppendIfNotEndsWith(ServerLinkManager.GetStatusMessage(), ".", false);
                }
            }

            // In any state other than these three, only the "Browsing file system: " prefix is
            // shown.
            StatusText.Text = statusText;
        }

        public void ClearStatus()
        {
            StatusText.Text = String.Empty;
        }
    }
}
