using System.Security.Cryptography;
using Morph.CSContracts.Encryption;

/// <summary>
/// The state fields of AppState (the main window field stands in AppBootstrap.cs, with the start-up that creates it).
/// </summary>
internal static partial class AppState
{
  private static Morph.Launcher.Configuration configuration;
  private static ServerConfigurationReader serverConfigurationReader;
  private static Morph.Scheduler.Scheduler<ScheduledJob> scheduler;
  private static bool isStarted;
  private static Morph.CSContracts.Network.SslManagerConfiguration sslConfiguration;
  private static bool isClosing;
  private static readonly IDesktopCredentialVault credentialVault = new DesktopCredentialVault(GetCredentialsFolder(), "CredentialVault");
}
