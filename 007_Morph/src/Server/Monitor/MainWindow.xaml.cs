using System;
using System.IO.Abstractions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Services;
using Morph.Server.Monitor.Controls;
using Morph.Server.Monitor.Services;
using Morph.Wpf.Common.Utils;

namespace Morph.Server.Monitor
{
	/// <summary>
	/// The monitor's window: the server service's state with its start and stop buttons, the system
	/// folder, the server port (read from and written to the server's settings.xml, then applied to the
	/// firewall and the certificate key access), the master keys of the server vault, and the server log
	/// with its search.
	/// </summary>
	internal partial class MainWindow : Window
	{
		/// <summary>
		/// The Windows service of the server, as the endpoint configurator names it.
		/// </summary>
		private const string ServiceName = "TordaNixServer";

		/// <summary>
		/// The log file the server writes into its server log folder (LoggerBuilder).
		/// </summary>
		private const string ServerLogFileName = "TordaNixServer.log";

		private readonly WindowsServiceController _service = new WindowsServiceController(ServiceName);
		private readonly DispatcherTimer _tmrStatus;
		private readonly VaultManipulationService _vaultService = new VaultManipulationService();
		private HubRegistryService _hubRegistry;
		private ArrowHintingAdorner _exportKeyHint;

		private ServerSettings _settings;
		private string _settingsFilePath;

		public MainWindow()
		{
			InitializeComponent();

			ctlSettings.IsServiceRunningCallback = _service.IsRunning;
			ctlSystemFolder.IsServiceRunningCallback = _service.IsRunning;
			ctlMasterKeys.IsServiceRunningCallback = _service.IsRunning;
			ctlSettings.ApplyRequested += ctlSettings_ApplyRequested;

			ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);
			ReadServerSettings();

			_tmrStatus = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			_tmrStatus.Tick += (sender, e) => ShowServiceStatus();
			_tmrStatus.Start();
			ShowServiceStatus();
			Loaded += (sender, e) => ShowExportKeyHint();
		}

		protected override void OnClosed(EventArgs e)
		{
			_tmrStatus.Stop();
			if (WindowState == WindowState.Normal)
			{
				ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);
			}
			base.OnClosed(e);
		}

		/// <summary>
		/// Reads the server settings from the system folder the service uses (TORDANIX_SYSFOLDER).
		/// </summary>
		private void ReadServerSettings()
		{
			try
			{
				var fileSystem = new FileSystem();
				var systemFolderRoot = new SystemFolderProvider(fileSystem, null, isWebConsole: false).Root;
				var pathResolver = new SystemPathResolver(fileSystem, Global.ExeFolderPath, systemFolderRoot);
				_settingsFilePath = pathResolver.GetSettingsXmlPath();
				_vaultService.UseServerVault(pathResolver.PasswordVaultPath);
				_hubRegistry = new HubRegistryService(systemFolderRoot);
				ctlMasterKeys.UseServerVault(_vaultService);
				ctlMasterKeys.UseHubRegistry(_hubRegistry);
				_settings = ServerSettings.ReadFromXml(XDocument.Load(_settingsFilePath), systemFolderRoot);

				ctlSettings.ReadSettings(_settings);
				ctlSettings.ShowSettings();
				ctlMasterKeys.ReadSettings(_settings);

				ctlServerLog.LogsFolder = _settings.LogsFolder;
				ctlServerLog.LogFileName = ServerLogFileName;
				ctlServerLog.Start();
			}
			catch (Exception ex)
			{
				Global.HandleException(ex, "read server settings");
			}
		}

		private async void ctlSettings_ApplyRequested(object sender, EventArgs e)
		{
			if (_settings == null || !ctlSettings.Validate())
			{
				return;
			}

			try
			{
				ctlSettings.ApplySettings(_settings);
				_settings.ToXml().Save(_settingsFilePath);
				ctlMasterKeys.ReadSettings(_settings);
				ctlSettings.SetAvailabilityOfControls();
				// The saved port is opened in the firewall, and under HTTPS the service account gets the
				// certificate's private key.
				await new KestrelEndpointConfigurator().ApplyAsync(_settings);
			}
			catch (Exception ex)
			{
				Global.HandleException(ex, "save server settings");
			}
		}

		private async void btnStart_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var task = _service.TryStartAsync();
				ShowServiceStatus();
				await task;
			}
			catch (Exception ex)
			{
				_service.SetError(ex.Message);
			}
			ShowServiceStatus();
		}

		private async void btnStop_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var task = _service.TryStopAsync();
				ShowServiceStatus();
				await task;
			}
			catch (Exception ex)
			{
				_service.SetError(ex.Message);
			}
			ShowServiceStatus();
		}

		private void btnSearchLog_Click(object sender, RoutedEventArgs e)
		{
			if (_settings != null)
			{
				LogSearchDialog.ShowLogSearchDialog(_settings.ServerLogsFolder, ServerLogFileName, this);
			}
		}

		/// <summary>
		/// Points at the export button while the active master key of the vault has not been exported; the
		/// hint goes once the button is pressed.
		/// </summary>
		private void ShowExportKeyHint()
		{
			if (_hubRegistry == null || !MasterKeyExportReminder.ShouldRemind(_vaultService, _hubRegistry))
			{
				return;
			}

			var layer = AdornerLayer.GetAdornerLayer(ctlMasterKeys.btnExportKey);
			_exportKeyHint = new ArrowHintingAdorner(ctlMasterKeys.btnExportKey, gridRoot);
			layer?.Add(_exportKeyHint);
			ctlMasterKeys.btnExportKey.Click += (sender, e) => layer?.Remove(_exportKeyHint);
		}

		/// <summary>
		/// Shows the service state and lets the settings be edited only while the service is stopped.
		/// </summary>
		private void ShowServiceStatus()
		{
			var status = _service.GetDisplayStatus();
			tbServiceStatus.Text = status.ErrorMessage == null ? status.Kind.ToString() : $"{status.Kind}: {status.ErrorMessage}";

			var isRunning = status.Kind == ServiceDisplayStatus.Running;
			btnStart.IsEnabled = status.Kind == ServiceDisplayStatus.NotRunning || status.Kind == ServiceDisplayStatus.Error;
			btnStop.IsEnabled = isRunning;
			ctlSettings.SetAvailabilityOfControls(isRunning);
			ctlSystemFolder.SetAvailabilityOfControls(isRunning);
			ctlMasterKeys.SetAvailabilityOfControls(isRunning);
		}
	}
}
