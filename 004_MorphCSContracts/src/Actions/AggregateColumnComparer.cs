/*
 * Treats two aggregate specs as equal when their column and aggregation match and, for
 * Concatenate, their separator and distinct flag also match; a null on either side is never equal.
 */
using System.Collections.Generic;

namespace Morph.CSContracts.Actions
{
	public class AggregateColumnComparer : IEqualityComparer<AggregateColumn>
	{
		public AggregateColumnComparer()
		{
		}

		public bool Equals(AggregateColumn x, AggregateColumn y)
		{
			bool retVal = x != null && y != null && x.ColumnName == y.ColumnName && x.Aggregation == y.Aggregation;
			if (retVal && x.Aggregation == Aggregation.Concatenate)
			{
				retVal = x.Separator == y.Separator && x.IsDistinct == y.IsDistinct;
			}
			return retVal;
		}

		public int GetHashCode(AggregateColumn obj)
		{
			if (obj == null)
			{
				return 0;
			}
			// Hashes only the column and the aggregation, which equal specs always share, so
			// Concatenate specs that differ in separator land in the same bucket.
			return (obj.ColumnName ?? string.Empty).GetHashCode() ^ obj.Aggregation.GetHashCode();
		}
	}
}
