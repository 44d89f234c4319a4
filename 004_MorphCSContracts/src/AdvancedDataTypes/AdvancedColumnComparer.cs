/*
 * Treats two columns as equal only when both are non-null and every field matches, with property
 * values compared pairwise in order; hashing uses the name alone, which equal columns always
 * share.
 */
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.AdvancedDataTypes
{
    public class AdvancedColumnComparer : IEqualityComparer<AdvancedColumn>
    {
        public bool Equals(AdvancedColumn x, AdvancedColumn y)
        {
            return
                x != null 
                && y != null
                && x.Name == y.Name
                && x.IsCustom == y.IsCustom
                && x.Definition == y.Definition
                && x.DataTypeName == y.DataTypeName
                && x.IsNotNull == y.IsNotNull
                && x.IsUnique == y.IsUnique
                && x.PropertyValues.SequenceEqual(y.PropertyValues, new DataTypePropertyValueComparer())
                ;
        }

        public int GetHashCode(AdvancedColumn obj)
        {
            return obj == null || obj.Name == null ? 0 : obj.Name.GetHashCode();
        }
    }
}
