using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Serilog.Events;

namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// The desktop's configuration; null until ReadConfiguration has run (the server link manager checks that).
        /// </summary>
        public static DesktopConfiguration Configuration { get; private set; }

        /// <summary>
        /// TordaNix.config.xml in the desktop data folder, the file the launcher reads too.
        /// </summary>
        public static string ConfigurationFilePath => Path.Combine(DesktopDataPath, "TordaNix.config.xml");

        /// <summary>
        /// Reads the configuration file. A file that cannot be read is logged and the defaults stay, so that the desktop
        /// and the command-line run still start.
        /// </summary>
        public static void ReadConfiguration()
        {
            var configuration = new DesktopConfiguration();
            try
            {
                configuration.Read(ConfigurationFilePath);
            }
            catch (Exception ex)
            {
                Loggers.App.Error(ex, "Could not read the configuration file {file}", ConfigurationFilePath);
                configuration = new DesktopConfiguration();
            }
            Configuration = configuration;

            RecentProjectsManager = new PathRecentItems(Configuration, nameof(DesktopConfiguration.RecentProjects));
            RecentRepositoriesManager = new PathRecentItems(Configuration, nameof(DesktopConfiguration.RecentRepositories));
            RecentDataConnectorsManager = new RecentItemsManager(Configuration, nameof(DesktopConfiguration.RecentDataConnectors));
            RecentQueriesManager = new RecentItemsManager(Configuration, nameof(DesktopConfiguration.RecentQueries));
            FavoriteProjectsManager = new FavoriteProjectsManager(Configuration, nameof(DesktopConfiguration.FavoriteProjects));
        }

        /// <summary>
        /// The recent projects and repositories (file paths: those that no longer exist are dropped when read), data
        /// connectors and queries; made by ReadConfiguration from the configuration's lists, which they keep up to date.
        /// </summary>
        public static RecentItemsManager RecentProjectsManager { get; private set; }

        public static RecentItemsManager RecentRepositoriesManager { get; private set; }

        public static RecentItemsManager RecentDataConnectorsManager { get; private set; }

        public static RecentItemsManager RecentQueriesManager { get; private set; }

        public static FavoriteProjectsManager FavoriteProjectsManager { get; private set; }

        /// <summary>
        /// Puts the saved window placements back to their defaults and saves the configuration (the preferences
        /// dialog's reset of the dialog positions passes false: the main window keeps its placement).
        /// </summary>
        public static void ResetWindowLocationsAndSizes(bool includeMainWindow)
        {
            Configuration.ResetWindowLocationsAndSizes(includeMainWindow);
            SaveConfiguration();
        }

        /// <summary>
        /// Saves the configuration; a failure is shown and logged (HandleException), the settings in memory stay.
        /// </summary>
        public static void SaveConfiguration()
        {
            if (Configuration == null)
            {
                return;
            }
            try
            {
                Configuration.Save(ConfigurationFilePath);
            }
            catch (Exception ex)
            {
                HandleException(ex, "save configuration", ConfigurationFilePath);
            }
        }

        /// <summary>
        /// Run as the desktop closes (Bootstrapper.OnExit): the windows keep their placements and settings in the
        /// configuration as they close, and this saves it.
        /// </summary>
        public static void Exit()
        {
            SaveConfiguration();
        }

        /// <summary>
        /// Applies the preferences that hold for the whole process: the trace log preference (the preferences dialog
        /// names it CollectTraceLog) sets the log level to Verbose, and back to the default when it is off.
        /// </summary>
        public static void ApplyPreferences()
        {
            LogConfiguration.SetupLogLevelSwitch(Configuration.Preferences.GetShowTotals() ? LogEventLevel.Verbose : null, null);
        }

        /// <summary>
        /// The user's consent to the third-party services (the extended action search, the AI descriptions): given
        /// once, in the preferences or when asked here, it is kept in the configuration.
        /// </summary>
        public static bool GetUserThirdPartyConsent(Window owner)
        {
            if (!Configuration.ThirdPartyServicesConsentGiven
                && MessageDialogs.ConfirmYesNo(Localizer.Localize("Allow the use of third-party services?"), owner))
            {
                Configuration.ThirdPartyServicesConsentGiven = true;
                SaveConfiguration();
            }
            return Configuration.ThirdPartyServicesConsentGiven;
        }

        /// <summary>
        /// Hands the configured SSL settings (protocols, invalid certificate handling) to the process-wide SSL manager.
        /// </summary>
        public static Task UpdateSslManagerConfiguration()
        {
            SslManager.Instance.Update(Configuration.SslManagerConfiguration);
            return Task.CompletedTask;
        }
    }
}
