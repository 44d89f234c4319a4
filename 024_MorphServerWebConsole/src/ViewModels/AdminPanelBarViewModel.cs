/*
 * Holds a space name for the admin panel bar and returns it as a string through JsonHelper.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class AdminPanelBarViewModel
    {
        public string SpaceName {get; set;} 

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
