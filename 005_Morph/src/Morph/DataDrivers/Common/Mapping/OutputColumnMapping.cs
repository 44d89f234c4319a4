using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Common.Mapping
{
    /// <summary>
    /// Which field of a request a column of the input dataset feeds. Identity keeps the column's name; Override
    /// renames the listed columns and keeps the others; Explicit takes only the listed columns.
    /// </summary>
    public sealed class OutputColumnMapping
    {
        private readonly Dictionary<string, string> columnToField;
        private readonly bool explicitOnly;

        private OutputColumnMapping(Dictionary<string, string> columnToField, bool explicitOnly)
        {
            this.columnToField = columnToField;
            this.explicitOnly = explicitOnly;
        }

        public static OutputColumnMapping Identity { get; } = new OutputColumnMapping(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), false);

        /// <summary>Only the listed columns are sent, each as the field paired with it (column, field).</summary>
        public static OutputColumnMapping Explicit(IEnumerable<(string column, string field)> pairs) => Build(pairs, true);

        /// <summary>The listed columns are sent as the paired fields (column, field); any other column keeps its name.</summary>
        public static OutputColumnMapping Override(IEnumerable<(string column, string field)> pairs) => Build(pairs, false);

        /// <summary>The field an input column is sent as, or null when an explicit mapping leaves the column out.</summary>
        public string GetResultingColumnName(string columnName)
        {
            if (columnName != null && columnToField.TryGetValue(columnName, out var field))
            {
                return field;
            }
            return explicitOnly ? null : columnName;
        }

        private static OutputColumnMapping Build(IEnumerable<(string column, string field)> pairs, bool explicitOnly)
        {
            if (pairs == null)
            {
                throw new ArgumentNullException(nameof(pairs));
            }
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (column, field) in pairs.Where(p => p.column != null))
            {
                map[column] = field;
            }
            return new OutputColumnMapping(map, explicitOnly);
        }
    }
}
