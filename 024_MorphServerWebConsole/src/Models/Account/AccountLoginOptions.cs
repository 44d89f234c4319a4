/*
 * Holds login options and serializes itself to JSON through JsonHelper.SerizalizeWithStringEscape.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Models.Account
{
    public class AccountLoginOptions
    {
        public bool IsSpacesListingEnabled { get; set; }

        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
