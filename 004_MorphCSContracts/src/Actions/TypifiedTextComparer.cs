/*
 * Lets hashed collections and set operations compare TypifiedText values by handing equality and
 * hashing to the type's own overrides.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
    public class TypifiedTextComparer : IEqualityComparer<TypifiedText>
    {
        public TypifiedTextComparer()
        {

        }

        public bool Equals(TypifiedText x, TypifiedText y)
        {
            if (x == null && y == null)
            {
                return false;
            }

            // Reached with a null x only when y is non-null, giving false.
            return x?.Equals(y) ?? y == null;
        }

        public int GetHashCode(TypifiedText obj)
        {
            // obj must be non-null, or this throws.
            return obj.GetHashCode(); ;
        }
    }
}
