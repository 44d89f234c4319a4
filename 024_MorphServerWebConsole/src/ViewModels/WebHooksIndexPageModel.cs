/*
 * Passes the webhooks page the preferences current at construction, serialized with string
 * escaping through ToJson.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public sealed class WebHooksIndexPageModel
    {
        public G11Preferences G11Preferences { get; set; }

        public WebHooksIndexPageModel()
        {
            G11Preferences = G11Preferences.Current;
        }

        public string ToJson() => JsonHelper.SerizalizeWithStringEscape(this);
    }
}
