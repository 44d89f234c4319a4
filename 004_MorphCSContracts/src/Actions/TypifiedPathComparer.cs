/*
 * Lets hashed collections and set operations compare TypifiedPath values by handing equality and
 * hashing to the type's own overrides.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class TypifiedPathComparer : IEqualityComparer<TypifiedPath>
    {
        public TypifiedPathComparer()
        {

        }

        public bool Equals(TypifiedPath x, TypifiedPath y)
        {
            if (x == null && y == null)
            {
                return false;
            }

            // Reached with a null x only when y is non-null, giving false.
            return x?.Equals(y) ?? y == null;
        }

        public int GetHashCode(TypifiedPath obj)
        {
            // obj must be non-null, or this throws.
            return obj.GetHashCode(); ;
        }
    }
}
