using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The number of items in a collection and the item, as <see cref="QuantityString(int, string)"/>
        /// writes them: 3 columns.
        /// </summary>
        public static string QuantityString<T>(this IEnumerable<T> items, string item)
        {
            return QuantityString(items.Count(), item);
        }
    }
}
