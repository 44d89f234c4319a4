/*
 * Edits the server port while the service is stopped. Port holds the last value read or applied.
 * ReadSettings fills it from ServerSettings, ShowSettings copies it into numPort, and HasChanges
 * compares the field against it. SetAvailabilityOfControls locks the field while the service runs
 * and enables Apply only when stopped with a change; Apply only raises ApplyRequested. Validate
 * checks the field and probes the port before ApplySettings reads numPort.IntValue.Value and
 * writes it back.
 */
using Morph.CSContracts.Localization;
using Morph.Server.BusinessLogic.Model;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Controls;
using System.Windows.Input;
using static Morph.CSContracts.Localization.Localizer;
using static Morph.Wpf.Common.Utils.MessageBoxUtil;
using static Morph.CSContracts.Util.WpfUtil;

namespace Morph.Server.Monitor.Controls
{
    public partial class SettingsControl : UserControl
    {
		public int Port { get; set; }
		public Func<bool> IsServiceRunningCallback { get; set; }

		public SettingsControl() 
		{
			InitializeComponent();            
        }

        public void ShowSettings()
        {
            numPort.Value = Port;
        }

        public void SetAvailabilityOfControls(bool? isServiceRunning = null)
        {
            // A null argument asks the callback instead. With no callback it stays null, and
            // GetValueOrDefault treats that as stopped, so the controls are enabled.
            isServiceRunning ??= IsServiceRunningCallback?.Invoke();

            EnableControls(!isServiceRunning.GetValueOrDefault(), numPort);
            btnApply.IsEnabled = !isServiceRunning.GetValueOrDefault() && HasChanges;
        }

        private void btnApply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnApplyRequested(EventArgs.Empty);
        }

		public bool ReadSettings(ServerSettings serverSettings)
		{
			Port = serverSettings.Port;

			// Port is assigned even when invalid; zero or a negative port only makes the result
			// false.
			return Port > 0;
		}

		private void numPort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
            SetAvailabilityOfControls();
		}

		private void pnlPortMessageHandler_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The panel catches clicks over the disabled field, so the user learns why it cannot
			// be edited.
			var isServiceRunning = IsServiceRunningCallback?.Invoke() ?? false;
			if (isServiceRunning)
			{
                _ = InformationMessageBox(Localize("The port can be changed only when the service is stopped."), 
					owner: System.Windows.Window.GetWindow(this)
				);
			}
		}

		/// <summary>
		/// Checks the active TCP listeners, then probes by briefly binding a listener on each address
		/// resolved for localhost. Only a SocketException counts as in use; other exceptions propagate.
		/// </summary>
		private static bool IsPortAvailable(int port)
		{
			try
			{
				// The first check looks at existing listeners, which is cheap and catches ports
				// already bound by another process.
				foreach (var endPoint in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
				{
					if (endPoint.Port == port) return false;
				}

				foreach (var ip in Dns.GetHostEntry("localhost").AddressList)
				{
					var tcpListener = new TcpListener(ip, port);
					tcpListener.Start();
					tcpListener.Stop();
				}
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public bool HasChanges
		{
			get
			{
				// An empty or unparsable field counts as no change, which keeps Apply disabled.
				if (numPort.IntValue == null) return false;
                return !(numPort.IntValue.Value == Port);
            }
		}

        public bool Validate(Action beforeMessageCallback = null)
        {
            if (!numPort.Validate("Port", beforeMessageCallback))
                return false;

            // The callback runs before the error box, and focus returns to the field so the user
            // can correct it.
            if (!IsPortAvailable(numPort.IntValue.Value))
            {
                beforeMessageCallback?.Invoke();
                numPort.Focus();
                _ = ErrorMessageBox(Localize("This port is currently in use by other application."), owner: System.Windows.Window.GetWindow(this));
                return false;
            }
            return true;
        }

         public void ApplySettings(ServerSettings serverSettings)
		{
			Port = numPort.IntValue.Value;
			serverSettings.Port = Port;
		}

        public event EventHandler ApplyRequested;
        protected virtual void OnApplyRequested(EventArgs e)
        {
            ApplyRequested?.Invoke(this, e);
        }

        /// <summary>
        /// A null localization result becomes an empty string.
        /// </summary>
        private string Localize(string str) => Localizer.Localize(this, str) ?? string.Empty;
	}
}
