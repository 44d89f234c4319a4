/*
 * Builds the settings page data, pairing the running server version with licensing status, and
 * serializes both with string escaping through ToJson.
 */
using System;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class SettingsViewModel
    {
        /// <summary>
        /// Read from the executing assembly's version each time a model is created.
        /// </summary>
        public string ServerVersion { get; } = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public SettingsViewModel()
        {
            // Defaults to empty text, no details and all flags false until a caller fills it in.
            LicensingStatus = new LicensingStatusVM();
        }

        public string ToJson() => JsonHelper.SerizalizeWithStringEscape(this);

        public LicensingStatusVM LicensingStatus { get; set; }

    }

    public class LicensingStatusVM
    {
        public string LicenseStatusText { get; set; } = string.Empty;
        public string[] LicenseDetails { get; set; } = new string[] { };
        public bool IsLicenseValid { get; set; }
        public bool CanRefreshLicense { get; set; }
        public bool CanShowDetails { get; set; }
        public bool IsActiveDirectoryAllowed { get; set; }
    }
}
