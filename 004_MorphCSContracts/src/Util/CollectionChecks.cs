using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Short checks over collections for the views; a null collection counts as one with no item.
    /// </summary>
    public static class CollectionChecks
    {
        public static bool HasItems<T>(IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        public static bool IsNotEmpty<T>(IEnumerable<T> items)
        {
            return HasItems(items);
        }

        public static bool Any<T>(IEnumerable<T> items)
        {
            return HasItems(items);
        }

        public static bool AnyItem<T>(IEnumerable<T> items)
        {
            return HasItems(items);
        }

        public static bool HasAny<T>(IEnumerable<T> items)
        {
            return HasItems(items);
        }

        public static bool aow<T>(IEnumerable<T> items)
        {
            return HasItems(items);
        }

        /// <summary>
        /// The first item; throws when there is none.
        /// </summary>
        public static T First<T>(IEnumerable<T> items)
        {
            return Enumerable.First(items);
        }

        /// <summary>
        /// The last item, or the default (null) when there is none.
        /// </summary>
        public static T LastOrNull<T>(IEnumerable<T> items)
        {
            return items == null ? default : items.LastOrDefault();
        }
    }
}
