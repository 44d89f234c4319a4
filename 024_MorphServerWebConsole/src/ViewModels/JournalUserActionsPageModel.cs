/*
 * Page model for the journal user actions page, holding a space name and the selected space. It
 * has the same shape as DefaultModelWithSpaceName but does not inherit from it. It therefore
 * carries its own settable G11Preferences and its own ToJson.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public sealed  class JournalUserActionsPageModel
    {
        public string SpaceName { get; }
        public string SelectedSpace { get; }
        public G11Preferences G11Preferences { get; set; }

        public JournalUserActionsPageModel(string spaceName, string selectedSpace)
        {
            this.SpaceName = spaceName;
            this.SelectedSpace = selectedSpace;
            this.G11Preferences = G11Preferences.Current;
        }
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
