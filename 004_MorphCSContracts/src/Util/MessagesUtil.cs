using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Names a list of items in a message, in the singular or the plural form: Worksheet "A"; Worksheets "A", "B".
    /// </summary>
    public static class MessagesUtil
    {
        public static string ItemNames(IEnumerable<string> items, string single, string plural, Func<string, string> format = null)
        {
            List<string> names = items.Select(format ?? (x => x)).ToList();
            return (names.Count == 1 ? single : plural) + " " + string.Join(", ", names);
        }

        public static string ItemNamesWithHave(IEnumerable<string> items, string single, string plural, Func<string, string> format = null)
        {
            return WithVerb(items, single, plural, format, "has", "have");
        }

        /// <summary>
        /// The names followed by the verb form the caller passes for one item or for several: "A" is; "A", "B" are.
        /// </summary>
        public static string ItemNamesWithBe(IEnumerable<string> items, string single, string plural, Func<string, string> format = null)
        {
            List<string> names = items.Select(format ?? (x => x)).ToList();
            return string.Join(", ", names) + " " + (names.Count == 1 ? single : plural);
        }

        /// <summary>
        /// The first of the counted items and how many more there are: Row 5 was affected; Row 5 and 3 more rows
        /// were affected.
        /// </summary>
        public static string ItemNamesWithWas(int firstItem, int count, string single, string plural, Func<int, string> format)
        {
            string first = single + " " + format(firstItem);
            if (count <= 1)
            {
                return first + " was affected.";
            }

            int more = count - 1;
            return first + " and " + more + " more " + (more == 1 ? single.ToLowerInvariant() : plural) + " were affected.";
        }

        private static string WithVerb(IEnumerable<string> items, string single, string plural, Func<string, string> format, string singleVerb, string pluralVerb)
        {
            List<string> list = items.ToList();
            return ItemNames(list, single, plural, format) + " " + (list.Count == 1 ? singleVerb : pluralVerb);
        }
    }
}
