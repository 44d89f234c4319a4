using System.Collections.Generic;

namespace Morph.CSContracts.Util
{
    public static partial class CollectionUtil
    {
        /// <summary>
        /// The first item that equals an earlier one (in enumeration order), or the default value
        /// (null for texts) when all items differ.
        /// </summary>
        public static T FindFirstDuplicate<T>(this IEnumerable<T> items)
        {
            var seen = new HashSet<T>();
            foreach (var item in items)
            {
                if (!seen.Add(item))
                {
                    return item;
                }
            }
            return default;
        }
    }
}
