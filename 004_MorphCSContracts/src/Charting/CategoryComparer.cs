/*
 * Compares chart categories by value: two are equal when their column names match in the same
 * order and all selection and sort settings match. GetHashCode hashes those same fields, and the
 * non-generic interface lets untyped collections use the same rules.
 */
using System.Linq;

namespace Morph.CSContracts.Charting
{
    public class CategoryComparer : System.Collections.Generic.IEqualityComparer<Category>, System.Collections.IEqualityComparer
    {
        public CategoryComparer()
        {
        }

        public bool Equals(Category? x, Category? y)
        {
            return
                x is not null &&
                y is not null &&
                x.ColumnNames.SequenceEqual(y.ColumnNames) &&
                x.SelectedColumnIndex == y.SelectedColumnIndex &&
                x.SortType == y.SortType &&
                x.SortOrder == y.SortOrder &&
                x.SortSeriesIndex == y.SortSeriesIndex &&
                x.SortColumnName == y.SortColumnName &&
                x.SortColumnAggregation == y.SortColumnAggregation;
        }

        public int GetHashCode(Category obj)
        {
            var hash = new System.HashCode();
            // Names are hashed in sequence, mirroring SequenceEqual, so reordering them changes
            // the hash.
            foreach (var name in obj.ColumnNames)
                hash.Add(name);
            hash.Add(obj.SelectedColumnIndex);
            hash.Add(obj.SortType);
            hash.Add(obj.SortOrder);
            hash.Add(obj.SortSeriesIndex);
            hash.Add(obj.SortColumnName);
            hash.Add(obj.SortColumnAggregation);
            return hash.ToHashCode();
        }

        /// <summary>
        /// A non-category argument becomes null through as, which makes the result false.
        /// </summary>
        bool System.Collections.IEqualityComparer.Equals(object? a, object? b) =>
            Equals(a as Category, b as Category);

        /// <summary>
        /// Non-category objects fall back to their own hash.
        /// </summary>
        int System.Collections.IEqualityComparer.GetHashCode(object a) =>
            a is Category category ? GetHashCode(category) : a.GetHashCode();
    }
}
