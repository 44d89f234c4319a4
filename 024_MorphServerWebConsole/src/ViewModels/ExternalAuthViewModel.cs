/*
 * Carries the token, space name and return URL for the external auth page. ToJson serializes the
 * model through JsonHelper's string-escaping serializer.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels;

public class ExternalAuthViewModel
{
    public string Token { get; set; }
    public string SpaceName { get; set; }
    public string ReturnUrl { get; set; }

    public string ToJson()
    {
        return JsonHelper.SerizalizeWithStringEscape(this);
    }
}
