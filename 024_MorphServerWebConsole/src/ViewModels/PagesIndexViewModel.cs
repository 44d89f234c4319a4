/*
 * Holds a space name, a relative page path and site and frame prefixes for a pages view. ToJson
 * serializes them; with no constructor, each value is null until set.
 */
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ViewModels
{
    public sealed class PagesIndexViewModel
    {
        public string SpaceName { get; set; }

        public string PageRelativePath { get; set; }

        public string SitePrefix { get; set; }

        public string FramePrefix { get; set; }

        
        public string ToJson()
        {
            return JsonHelper.SerizalizeWithStringEscape(this);
        }
    }
}
