/*
 * Carries no properties, so ToJson serializes an empty model with string escaping.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public class WebHookEndpointCreateViewModel
    {
        public string ToJson() => JsonHelper.SerizalizeWithStringEscape(this);
    }
}
