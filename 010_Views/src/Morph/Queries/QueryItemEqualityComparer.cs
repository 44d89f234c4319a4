using System;
using System.Collections.Generic;

namespace Morph.Queries
{
    /// <summary>
    /// Tells whether two query builder items give the same result column: the query grid keeps the data it shows
    /// only while the items it was produced for are equal, item by item. What makes the result is the column or
    /// expression (name, kind, expression text), whether and where it is selected, its sort order and its
    /// aggregation; its width and the type read from the database do not.
    /// </summary>
    internal sealed class QueryItemEqualityComparer : IEqualityComparer<QueryBuilderItem>
    {
        public bool Equals(QueryBuilderItem x, QueryBuilderItem y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.Name == y.Name
                && x.Type == y.Type
                && x.Expression == y.Expression
                && x.IsIncluded == y.IsIncluded
                && x.ModelOrdinal == y.ModelOrdinal
                && x.SortOrder == y.SortOrder
                && x.Aggregation == y.Aggregation;
        }

        public int GetHashCode(QueryBuilderItem obj)
        {
            return obj == null ? 0 : HashCode.Combine(obj.Name, obj.Type, obj.IsIncluded, obj.SortOrder, obj.Aggregation);
        }
    }
}
