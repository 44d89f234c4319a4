/*
 * Equality comparer for TableauFilter that treats two filters as equal when their Name, TypeHint
 * and Value all match.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Commands
{
    public class TableauFilterComparer : IEqualityComparer<TableauFilter>
    {
        public TableauFilterComparer()
        {
        }


        public bool Equals(TableauFilter? x, TableauFilter? y)
        {
            // A null on either side, or a null Value on x, makes the pair unequal, so two null
            // filters never match.
            return x is not null && y is not null && x.Name == y.Name && x.TypeHint == y.TypeHint && x.Value?.Equals(y.Value) == true;
        }


        public int GetHashCode(TableauFilter obj)
        {
            // Value is left out of the hash; filters that are equal under Equals still share Name
            // and TypeHint, so their hashes agree.
            return HashCode.Combine(obj.Name, obj.TypeHint);
        }
    }
}
