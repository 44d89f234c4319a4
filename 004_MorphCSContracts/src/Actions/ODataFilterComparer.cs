using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Equality of two OData filters as the OData and Dataverse import pages compare their filter lists: the same
    /// type, linking operator, field, comparison, value and custom condition, and equal nested filters in the same
    /// order.
    /// </summary>
    public class ODataFilterComparer : IEqualityComparer<ODataFilter>
    {
        public ODataFilterComparer() { }

        public bool Equals(ODataFilter x, ODataFilter y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.FilterType == y.FilterType
                   && x.FilterOperator == y.FilterOperator
                   && x.Condition == y.Condition
                   && string.Equals(x.SelectedField, y.SelectedField)
                   && Equals(x.ComparisonValue, y.ComparisonValue)
                   && Equals(x.CustomFilterConditionText, y.CustomFilterConditionText)
                   && (x.GroupFilter ?? new List<ODataFilter>()).SequenceEqual(y.GroupFilter ?? new List<ODataFilter>(), this);
        }

        public int GetHashCode(ODataFilter obj)
        {
            return obj == null ? 0 : (obj.FilterType, obj.FilterOperator, obj.Condition, obj.SelectedField).GetHashCode();
        }
    }
}
