using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.Integrators;
using Morph.FSContracts;

/// <summary>
/// A set of proto-columns, possibly dynamic, together with nested sets of further columns.
/// </summary>
internal sealed partial class DynamicColumnSet
{
    /// <summary>
    /// Generates mapped columns for all columns of this set and its nested sets.
    /// Columns sharing a name are kept apart by suffixing "#n" to the names of the static ones.
    /// </summary>
    /// <param name="skipDynamic">whether columns of dynamic sets are left out</param>
    /// <param name="withFields">whether the mapped columns carry their fields</param>
    internal IEnumerable<MappedColumn> GetMappedColumns(bool skipDynamic, bool withFields)
    {
        // Yields a set's own columns before those of its children, depth first. When skipDynamic
        // is set, a dynamic set's own columns are dropped, but its children are still visited.
        IEnumerable<(string, bool, ProtoColumn, DynamicProtoColumn.MappingTypeHint)> Flatten(DynamicColumnSet set)
        {
            foreach (var pair in set.columns)
            {
                if (set.IsDynamic() && skipDynamic)
                    continue;
                yield return (pair.Key, set.IsDynamic(), (ProtoColumn)pair.Value, pair.Value.TypeHint);
            }
            foreach (var column in set.children.Values.SelectMany(Flatten))
            {
                yield return column;
            }
        }

        // Any set with a non-null mapping always throws here, so only unmapped sets are flattened.
        if (mapping != null)
            throw new Exception("this may be verified on M3 only.");

        // Group columns that were mapped
        var mappedColumns = Flatten(this).GroupBy(col => col.Item1).ToArray();

        // Dynamic pairs require special handling
        foreach (var mappedColumnDefn in mappedColumns)
        {
            var columns = mappedColumnDefn.ToArray();
            // A name used by only one column keeps that name unchanged, whether the column is
            // static or dynamic.
            if (columns.Length == 1)
            {
                var m = columns[0];
                yield return new MappedColumn(withFields ? m.Item3.ToField() : null, m.Item1, m.Item4);
            }
            else
            {
                // Within one name, at most one dynamic column is allowed, and it keeps the plain
                // name.
                var dynamicColumns = columns.Where(a => a.Item2).ToArray();
                var staticColumns = columns.Where(a => !a.Item2).ToArray();
                if (dynamicColumns.Length > 1)
                    throw new Exception($"multiple dynamic column mapping together into {dynamicColumns.Length} to match {mappedColumnDefn.Key}" + ", yet mapping itself contains only 1 output property");

                foreach (var d in dynamicColumns)
                {
                    yield return new MappedColumn(withFields ? d.Item3.ToField() : null, d.Item1, d.Item4);
                }

                for (var i = 0; i < staticColumns.Length; i++)
                {
                    var t = staticColumns[i].Item3.ToField();
                    // Static columns are numbered from 2, so three static columns named "x" become
                    // "x#2", "x#3" and "x#4", and none is left named "x".
                    var newJointName = $"{mappedColumnDefn.Key}#{i + 2}";
                    yield return new MappedColumn(withFields ? new Field(newJointName, t.Column, t.MetaColumn) : null, newJointName, staticColumns[i].Item4);
                }
            }
        }
    }
}
