namespace App.Controls
{
    /// <summary>
    /// The reloads the desktop asks of the launcher window through LauncherService after it changed the configuration
    /// file both share (010 LauncherClient): the configuration is read again, then applied as at start-up.
    /// </summary>
    internal sealed partial class MainWindow
    {
        /// <summary>
        /// After the desktop changed its licence (a key file or a lease from a server): the licence configuration is
        /// applied to the licensing service again.
        /// </summary>
        public async void LoadLicenseInformation()
        {
            AppState.GetServerConfigurationReader().LoadConfiguration();
            await AppState.ChangeLicenseConfigurationAsync();
        }

        /// <summary>
        /// After the desktop changed its SSL settings: the SSL configuration is taken again (from the server when one
        /// is configured, from the network settings otherwise).
        /// </summary>
        public async void LoadSecuritySettings()
        {
            AppState.GetServerConfigurationReader().LoadConfiguration();
            await AppState.UpdateSslConfigurationAsync();
        }
    }
}
