using System.Configuration;

namespace Morph.Wpf.Common.Properties
{
    /// <summary>
    /// The user settings of the desktop programs (the settings class their project generates): the tag that a job
    /// carries to show under every tag of the tag list (013 TagSelector). No default value is named anywhere.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        public string TagForAll
        {
            get => (string)this[nameof(TagForAll)];
            set => this[nameof(TagForAll)] = value;
        }
    }
}
