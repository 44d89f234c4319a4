using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts.ActionSearch;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    /// <summary>
    /// The keyword search of the "Help me choose" dialog's two lists (Views.CapabilityBrowser and
    /// Views.CapabilityBrowserView call it with the typed text). A capability or system is found when
    /// every word of the text, or one of its synonyms, appears in order in one of its texts: its
    /// description, its name, or one of its keywords (SystemCapabilityKeywords).
    /// </summary>
    public partial class CapabilityQueryService
    {
        public ActionCapability[] FindCapabilitiesByKeyword(string keyword, CancellationToken canceled)
        {
            var searchWords = ActionSearchUtils.TokenizeExpandQuery(keyword ?? string.Empty).ToList();
            return GetAllCapabilities()
                .Where(cap => InternalMatch(searchWords, SearchTexts(cap, SystemCapabilityKeywords.CapabilityKeywordMap), canceled))
                .ToArray();
        }

        public KnownSystem[] FindSystemsByKeyword(string keyword, CancellationToken canceled)
        {
            var searchWords = ActionSearchUtils.TokenizeExpandQuery(keyword ?? string.Empty).ToList();
            return GetAllSystems()
                .Where(system => InternalMatch(searchWords, SearchTexts(system, SystemCapabilityKeywords.SystemKeywordMap), canceled))
                .ToArray();
        }

        private static IEnumerable<string> SearchTexts<T>(T value, Dictionary<T, string[]> keywordMap) where T : struct, System.Enum
        {
            yield return EnumUtil.GetEnumDescription(value);
            yield return value.ToString();
            if (keywordMap.TryGetValue(value, out var keywords) && keywords != null)
            {
                foreach (var k in keywords)
                    yield return k;
            }
        }
    }
}
