using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.ServerLink;
using Morph.FSContracts.LicensingTypes;

/// <summary>
/// The start-up steps of AppState that OnMainLauncherAppAsync (AppBootstrap.cs) and its callers name: the folders of
/// the launcher (its data folder in the local application data, as the older launcher had it: logs and tasks beneath
/// it; the credential vault is the desktop's), the exception handlers, the product version and the licence configuration.
/// </summary>
internal static partial class AppState
{
  private static string GetAppDataFolder()
  {
    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix", "Launcher");
  }

  /// <summary>
  /// The desktop's credential vault folder (Morph.Global.CredentialVault): the vault keeps the sessions per server and
  /// per consumer so that the clients on one machine share it (IDesktopCredentialVault), and the launcher reads what
  /// the desktop saved there (the repository read password, the server sign-in credentials).
  /// </summary>
  public static string GetCredentialsFolder()
  {
    return Path.Combine(Morph.Global.DesktopDataPath, "Credentials");
  }

  public static string GetLogsFolder()
  {
    return Path.Combine(GetAppDataFolder(), "Logs");
  }

  public static string GetTasksFolder()
  {
    return Path.Combine(GetAppDataFolder(), "Tasks");
  }

  /// <summary>
  /// The context text of the run errors (the run tab hands it to its error list between the project and the events):
  /// the desktop temp folder beneath the product's local application data, which the desktop and the older launcher
  /// set on their error lists as TempPath.
  /// </summary>
  public static string GetEnvironment()
  {
    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TordaNix", "Temp");
  }

  /// <summary>
  /// The data folder and the folders beneath it exist before anything reads or writes there.
  /// </summary>
  public static void InitializeFolders()
  {
    Directory.CreateDirectory(GetAppDataFolder());
    Directory.CreateDirectory(GetLogsFolder());
    Directory.CreateDirectory(GetTasksFolder());
    Directory.CreateDirectory(GetCredentialsFolder());
  }

  /// <summary>
  /// The credential vault, which keeps the server sessions and credentials encrypted (ServerConnectionHolder).
  /// </summary>
  public static IDesktopCredentialVault GetMorphEncryptionCertificate()
  {
    return credentialVault;
  }

  /// <summary>
  /// Opens the credential vault at the start (its database file, schema and master keys), as the server monitor opens
  /// its vault with Touch, so that a vault that cannot be opened shows under the exception handlers registered first.
  /// </summary>
  public static void InitializeCredentials()
  {
    ((CredentialVault)credentialVault).Touch();
  }

  public static string GetProductVersion()
  {
    return AppUtil.GetApplicationVersionString(null);
  }

  /// <summary>
  /// An exception nothing caught is shown and ends the program (exit code 1 from another thread), as the older
  /// launcher did; the configuration is then read-only (IsConfigurationReadOnly).
  /// </summary>
  public static void RegisterExceptionHandlers()
  {
    AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
    Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
  }

  private static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
  {
    Application.Current.Dispatcher.Invoke(() =>
    {
      Mouse.OverrideCursor = null;
      MessageDialogs.ShowException((Exception)e.ExceptionObject, null);
      isErrorShutdown = true;
      Application.Current.Shutdown(1);
    });
  }

  private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
  {
    Mouse.OverrideCursor = null;
    e.Handled = true;
    MessageDialogs.ShowException(e.Exception, null);
    isErrorShutdown = true;
    Application.Current?.Shutdown();
  }

  /// <summary>
  /// The licence the configuration names: a key file (ServerConfigurationReader.ReadLicenseKey gives it only in the
  /// key mode), else a lease from the selected server link (given only in the lease mode), else none. The key or
  /// the lease is checked by the licensing service; nothing here grants a licence.
  /// </summary>
  public static LicenseConfiguration CreateLicenseConfiguration(string licenseKey, ServerLink serverLink)
  {
    if (!string.IsNullOrEmpty(licenseKey))
    {
      return LicenseConfiguration.NewKeyFilePath(licenseKey);
    }
    if (serverLink != null)
    {
      return LicenseConfiguration.NewLeaseFromServer(() => ServerLink.CreateServerLinkData(serverLink));
    }
    return LicenseConfiguration.NoLicense;
  }

  private static string GetConfigurationFilePath()
  {
    return Path.Combine(GetAppDataFolder(), WpfUtil.GetApplicationProductName() + ".config.xml");
  }

  /// <summary>
  /// What the process sets before its start-up (SingleInstanceApp.OnStartup), as the older launcher Global.Initialize
  /// did: the network settings, the user interface language of the system and the default font; and the launcher
  /// configuration, which GetConfiguration gives from then on (a file that cannot be read is shown, and the
  /// defaults stay).
  /// </summary>
  public static void Initialize()
  {
    NetworkUtil.ConfigureNetwork();
    FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(
        XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
    TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(new FontFamily("Segoe UI")));

    configuration = new Morph.Launcher.Configuration();
    try
    {
      configuration.Read(GetConfigurationFilePath());
    }
    catch (Exception ex)
    {
      MessageDialogs.ShowException(ex, null);
    }
  }

  /// <summary>
  /// At the exit the configuration is saved, unless the process ends as a second instance (exit code 100), which
  /// leaves the file of the running one as it is.
  /// </summary>
  public static void Exit()
  {
    isClosing = true;
    if (Environment.ExitCode != 100)
    {
      SaveConfiguration();
    }
  }

  public static void SaveConfiguration()
  {
    try
    {
      configuration?.Save(GetConfigurationFilePath());
    }
    catch (Exception ex)
    {
      MessageDialogs.ShowException(ex, null);
    }
  }

  /// <summary>
  /// Opens a project in the desktop program (its path stands in the registry, as the older launcher read it); the
  /// path is quoted so that a path with spaces stays one argument, and further arguments follow after one space.
  /// A failure is shown.
  /// </summary>
  public static void OpenProject(string projectFileName, string args, Window owner)
  {
    try
    {
      string desktopExePath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\TordaNix", "ApplicationPath", string.Empty);
      string projectArg = StringUtil.InDoubleQuotes(projectFileName);
      if (!string.IsNullOrEmpty(args))
      {
        projectArg += StringUtil.PrependIfNotStartsWith(args, " ");
      }
      System.Diagnostics.Process.Start(desktopExePath, projectArg);
    }
    catch (Exception ex)
    {
      MessageDialogs.ShowException(ex, owner);
    }
  }
}
