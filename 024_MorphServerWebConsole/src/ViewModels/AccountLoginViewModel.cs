/*
 * Carries four login-page flags, covering admin password and login, Active Directory and spaces
 * listing, serialized together with string escaping by ToJson.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class AccountLoginViewModel
    {
        public bool AdminPasswordRequired { get; set; }
        public bool AdminCanLogin { get; set; }
        public bool IsActiveDirectoryAllowed { get; set; }
        public bool IsSpacesListingEnabled { get; set; }

        public string ToJson() => JsonHelper.SerizalizeWithStringEscape(this);
    }
}
