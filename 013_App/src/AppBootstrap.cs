using System.Security.Cryptography;
using Morph.CSContracts.Encryption;

/// <summary>
/// The main application class.
/// </summary>
internal static partial class AppState
{
  private static App.Controls.MainWindow mainWindow;

  #region MainApp Events

  /// <summary>
  /// OnMainLauncherApp startup.
  /// </summary>
  public static async System.Threading.Tasks.Task OnMainLauncherAppAsync(bool startHidden)
  {
    // Exception handlers are registered first so failures during the rest of startup are caught.
    RegisterExceptionHandlers();
    InitializeFolders();
    InitializeCredentials();
    // The reader must be set and loaded before licensing and SSL setup, which both read from it.
    SetServerConfigurationReader(new ServerConfigurationReader());

    // Ensure that the server configuration is loaded
    GetServerConfigurationReader().LoadConfiguration();

    // Initialize LicensingService so that we can use it for trial info, etc.
    Morph.DataDrivers.Tableau.TableauExportDriver.LogsFolder = GetLogsFolder();
    // The licensing service is set up with a 24 hour interval and an empty environment info
    // string.
    Morph.Engine.Licensing.LicensingService.Initialize(System.TimeSpan.FromHours(24),
        Morph.CSContracts.Util.LicensingUtil.GetDesktopEnvironmentInfo(GetProductVersion(), environmentInfo: string.Empty));
    // The handler is async void in effect, so exceptions from OnLicenseUpdatedAsync do not return
    // to the caller that raised the event.
    Morph.Engine.Licensing.LicensingService.GetInstance().LicenseUpdated += async (id, serverLicenseLinkDataFunc) => await OnLicenseUpdatedAsync();

    // Get SSL configuration from the server.
    await UpdateSslConfigurationAsync();
    // The licence the configuration names is applied (the licensing service holds no licence until then), after the
    // SSL configuration, with which a lease is taken from the server.
    await ChangeLicenseConfigurationAsync();

    SetMainWindow(new App.Controls.MainWindow());
    // The main window becomes the default owner for windows created later.
    App.Controls.BaseWindow.SetDefaultOwner(GetMainWindow());
    MainWindowState.Initialize(GetMainWindow());

    if (startHidden)
    {
      GetMainWindow().Hide();
    }
    else
    {
      GetMainWindow().Show();
    }

    // The launcher service starts only after the window is shown or hidden.
    LauncherService.Start();
    isStarted = true;
  }

  #endregion
}
