/*
 * Holds a space name and the last folder location; ToJson passes the whole instance to
 * JsonHelper.SerizalizeWithStringEscape.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class FilesIndexViewModel
    {
        public string SpaceName { get; set; }
        public string LastFolderLocation { get; set; }
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }

        /// <summary>
        /// Set from G11Preferences.Current when each instance is created.
        /// </summary>
        public G11Preferences G11Preferences { get; set; } = G11Preferences.Current;
    }
}
