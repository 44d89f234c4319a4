/*
 * Compares TypifiedTextPair values item by item, so two pairs match when both Item1 and Item2 are
 * equal.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class TypifiedTextPairComparer : IEqualityComparer<TypifiedTextPair>
    {
        public TypifiedTextPairComparer()
        {

        }

        public bool Equals(TypifiedTextPair x, TypifiedTextPair y)
        {
            if (x == null && y == null)
            {
                return false;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Within a pair, two null items count as equal, while a null on one side only does
            // not.
            var _x = x.Item1?.Equals(y.Item1) ?? y.Item1 == null;
            var _y = x.Item2?.Equals(y.Item2) ?? y.Item2 == null;

            return _x && _y;
        }

        public int GetHashCode(TypifiedTextPair obj)
        {
            unchecked
            {
                // Unchecked lets the multiply wrap on overflow; for example, item hashes 1 and 0
                // give 397, and a null Item1 with an Item2 hash of 5 gives 5.
                return ((obj.Item1?.GetHashCode() ?? 0) * 397) ^ (obj.Item2?.GetHashCode() ?? 0);
            }
        }
    }
}
