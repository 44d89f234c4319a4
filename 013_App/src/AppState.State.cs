/// <summary>
/// The state AppState holds for the process (its configuration, server configuration reader, main window, scheduler
/// and SSL configuration): the accessors its start-up and its callers use. The main window accessors stand in
/// AppState.MainWindow.cs.
/// </summary>
internal static partial class AppState
{
  public static Morph.Launcher.Configuration GetConfiguration()
  {
    return configuration;
  }

  public static ServerConfigurationReader GetServerConfigurationReader()
  {
    return serverConfigurationReader;
  }

  public static void SetServerConfigurationReader(ServerConfigurationReader value)
  {
    serverConfigurationReader = value;
  }

  public static Morph.Scheduler.Scheduler<ScheduledJob> GetScheduler()
  {
    return scheduler;
  }

  public static void SetScheduler(Morph.Scheduler.Scheduler<ScheduledJob> value)
  {
    scheduler = value;
  }

  public static Morph.CSContracts.Network.SslManagerConfiguration GetSslConfiguration()
  {
    return sslConfiguration;
  }

  public static void SetSslConfiguration(Morph.CSContracts.Network.SslManagerConfiguration value)
  {
    sslConfiguration = value;
  }
}
