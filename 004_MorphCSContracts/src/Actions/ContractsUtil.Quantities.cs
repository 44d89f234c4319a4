using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The quantity text of a number taken from a column (TypifiedNumber.ToQuantityString): {0} is the item
        /// and the column name follows.
        /// </summary>
        public const string ColumnSuffix = "{0} given by the first value in";

        /// <summary>
        /// The number of items in a collection and the item, as <see cref="QuantityString(int, string)"/>
        /// writes them: 3 columns.
        /// </summary>
        public static string QuantityString<T>(this IEnumerable<T> items, string item)
        {
            return QuantityString(items.Count(), item);
        }

        /// <summary>
        /// A count as a tab or badge shows it: up to max as it is, above max as max with a plus (150 with max 99
        /// gives "99+").
        /// </summary>
        public static string FormatNumberWithPlus(int count, int max)
        {
            return count > max ? max + "+" : count.ToString();
        }
    }
}
