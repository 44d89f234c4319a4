/*
 * Holds a token and a space name; ToJson passes the whole instance to
 * JsonHelper.SerizalizeWithStringEscape.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class ExternalAuthWindowsViewModel
    {
        public string Token { get; set; }
        public string SpaceName { get; set; }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
