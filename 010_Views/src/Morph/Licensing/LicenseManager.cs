/*
 * Holds the desktop app's current licence state in static members and keeps it in step with the
 * engine's LicensingService. InitializeAsync has to run before the other calls that use the
 * service: it sets the service up with the refresh interval and environment info, subscribes to
 * its updates, then applies a first configuration. ApplyConfigurationAsync sends a configuration
 * to the service and stores the result as LicenseInfo. ChangeCurrentLicenseAsync also persists
 * that configuration to the app settings, and InstallLicenseKeyAsync first writes the key bytes to
 * a new file. Service updates and RefreshLicenseInfo replace LicenseInfo and raise
 * LicenseInfoUpdated with a null sender.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.Engine.Licensing;
using Morph.FSContracts.LicensingTypes;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Licensing
{
    internal static class LicenseManager
    {
        // These licensing restrictions apply to unregistered versions.
        public const int MaxActionsInFreeVersion = 20;
        public const int MaxReportPagesInFreeVersion = 3;

        /// <summary>
        /// Passed to LicensingService.Initialize as the interval between licence refreshes.
        /// </summary>
        private static TimeSpan LicenseRefreshInterval = TimeSpan.FromDays(1);

        public static EnvironmentInfo EnvironmentInfo { get; }
            = LicensingUtil.GetDesktopEnvironmentInfo(AppUtil.GetApplicationVersionString(null), Global.Campaign);

        /// <summary>
        /// Starts as NoLicense and changes only after the service has accepted a configuration; the
        /// log description below reads it.
        /// </summary>
        private static LicenseConfiguration Configuration { get; set; }
            = LicenseConfiguration.NoLicense;

        public static LicenseInfo LicenseInfo { get; private set; }
            = LicenseInfo.CreateDefalut(LicenseManager.EnvironmentInfo);

        public static event EventHandler<LicenseInfo> LicenseInfoUpdated;


        public static Task InitializeFromConfigAsync(bool commandLineMode = false)
            => InitializeAsync(CreateConfigurationFromConfig(), commandLineMode);

        public static async Task InitializeAsync(LicenseConfiguration configuration, bool commandLineMode = false)
        {
            ArgumentNullException.ThrowIfNull(configuration, "Argument 'configuration'");

            LicensingService.Initialize(LicenseRefreshInterval, EnvironmentInfo);
            LicensingService.GetInstance().LicenseUpdated += OnLicenseUpdate;

            await ApplyConfigurationAsync(configuration, CancellationToken.None);

            // In command line mode, or before the main window exists (nothing listens yet), there is no title to
            // update; the workflow app control updates it when told of the licence.
            if (commandLineMode == false)
            {
                LicenseInfoUpdated?.Invoke(null, LicenseInfo);
            }
        }


        public static async Task ApplyConfigurationAsync(
            LicenseConfiguration configuration,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(configuration, "Argument 'configuration'");

            // Configuration and LicenseInfo are assigned only after this call completes, so if it
            // throws or is cancelled the previous state stays in place.
            var result = await LicensingService.GetInstance().ChangeConfigurationAsync(configuration, cancellationToken);

            Configuration = configuration;
            LicenseInfo = new LicenseInfo(result);
        }

        public static async Task ChangeCurrentLicenseAsync(
            LicenseConfiguration configuration,
            CancellationToken cancellationToken = default)
        {
            await ApplyConfigurationAsync(configuration, cancellationToken);
            // Persisted only after the service accepted the configuration, so a rejected
            // configuration is not written to the settings.
            SaveConfiguration(configuration); // also to config
        }

        public static async Task RefreshLicenseInfo(CancellationToken cancellationToken = default)
        {
            // Replaces the stored info with a freshly resolved one and notifies listeners even
            // when nothing changed.
            LicenseInfo = await LicenseInfo.ResolveCurrentLicenseInfoAsync(cancellationToken);
            LicenseInfoUpdated?.Invoke(null, LicenseInfo);
        }

        private static void OnLicenseUpdate(
            object sender,
            (EnvironmentInfo env, Morph.Engine.Licensing.Types.LicenseResultForClients result) result)
        {
            // Handler for the service's LicenseUpdated event; only the result part of the tuple is
            // used and the environment part is ignored.
            LicenseInfo = new LicenseInfo(result);
            LicenseInfoUpdated?.Invoke(null, LicenseInfo);
        }


        public static Task InstallLicenseKeyAsync(byte[] data)
        {
            // Picks a name not yet used in the licence keys folder, with the prefix "License_" and
            // the extension ".key", so earlier key files are not overwritten.
            var path = FileSystemUtil.GetUniqueFileNameInFolder(Global.LicenseKeysPath, "License_", ".key");
            File.WriteAllBytes(path, data);

            return ChangeCurrentLicenseAsync(LicenseConfiguration.NewKeyFilePath(path), CancellationToken.None);
        }


        private static void SaveConfiguration(LicenseConfiguration config)
        {
            // Cleared first so that every mode except UseKey is saved without a leftover key path.
            Global.Configuration.LicenseKeyFilePath = string.Empty;

            if (config.IsNoLicense)
            {
                Global.Configuration.LicenseMode = LicenseMode2.NoKey;

            }
            else if (config.IsKeyFilePath)
            {
                Global.Configuration.LicenseMode = LicenseMode2.UseKey;
                Global.Configuration.LicenseKeyFilePath = ((LicenseConfiguration.KeyFilePath)config).Item;

            }
            else if (config.IsLeaseFromServer)
            {
                Global.Configuration.LicenseMode = LicenseMode2.Lease;

            }
            else
            {
                // Thrown before Global.SaveConfiguration runs, so nothing is written to disk,
                // although the in-memory key path has already been cleared.
                throw new ArgumentException(Localizer.Localize("Unsupported license configuration"), nameof(config));
            }

            Global.SaveConfiguration();
        }


        public static LicenseConfiguration CreateConfiguration(
            LicenseMode2 mode,
            string keyFilePath = null)
        {
            if (mode == LicenseMode2.NoKey)
            {
                return LicenseConfiguration.NoLicense;
            }
            else if (mode == LicenseMode2.UseKey)
            {
                // A UseKey mode with a null or empty path falls back to NoLicense. For example,
                // mode UseKey with path "" returns NoLicense rather than a key-file configuration.
                if (string.IsNullOrEmpty(keyFilePath))
                {
                    return LicenseConfiguration.NoLicense;
                }
                else
                {
                    return LicenseConfiguration.NewKeyFilePath(keyFilePath);
                }
            }
            else if (mode == LicenseMode2.Lease)
            {
                // The server link data is wrapped in a lambda, so the selected server link is read
                // each time the delegate is invoked, not when this configuration is created.
                return LicenseConfiguration.NewLeaseFromServer(
                    () => Morph.CSContracts.ServerLink.ServerLink.CreateServerLinkData(ServerLinkManager.GetSelectedServerLink()));
            }
            else
            {
                throw new UnsupportedEnumValueException(mode);
            }
        }

        public static LicenseConfiguration CreateConfigurationFromConfig()
            => CreateConfiguration(
                Global.Configuration.LicenseMode,
                Global.Configuration.LicenseKeyFilePath);


        public static string GetSignature() => Morph.Engine.Licensing.Signature.Generate(EnvironmentInfo);
        public static string GetDesktopAccountString() => LicensingUtil.GetUserLogonName();

        public static string GetLicenseConfigurationDescriptionForLogs()
        {
            if (Configuration.IsNoLicense)
            {
                return Localizer.Localize("No License");
            }
            else if (Configuration.IsKeyFilePath)
            {
                var configuration = Configuration as LicenseConfiguration.KeyFilePath;
                // Appends the key file path directly after the localized label, or the text "No
                // License" when the path is empty.
                return Localizer.Localize("License Key") + (!string.IsNullOrEmpty(configuration.Item) ? configuration.Item : "No License");
            }
            else if (Configuration.IsLeaseFromServer)
            {
                return Localizer.Localize("License Server");
            }

            // Reached only when the configuration is none of the three known kinds.
            return Localizer.Localize("Unknown");
        }


        /// <summary>
        /// Returns false when LicenseInfo is null.
        /// </summary>
        public static bool IsFreeVersion()
            => LicenseInfo?.IsFreeVersion() ?? false;

        /// <summary>
        /// True when either check holds. Each check is false when LicenseInfo is null.
        /// </summary>
        public static bool IsFreeOrDemoLicense()
            => (LicenseInfo?.IsFreeVersion() ?? false) || (LicenseInfo?.IsDemoLicense() ?? false);
    }
}
