using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.Integrators;

internal sealed partial class ColumnScope
{
    /// <summary>
    /// The columns of the given table and of all its nested tables.
    /// </summary>
    private static IEnumerable<DynamicProtoColumn> EnumerateColumns(ColumnScope scope)
    {
        return scope.m_columns.Values.Concat(scope.m_nestedTables.Values.SelectMany(EnumerateColumns));
    }
}
