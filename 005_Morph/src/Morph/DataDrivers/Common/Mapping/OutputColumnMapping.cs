using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Common.Mapping
{
    /// <summary>
    /// Which column of the input dataset feeds a field of a request. Identity takes the column of the field's
    /// name; Override renames the listed fields and keeps the others; Explicit takes only the listed fields.
    /// </summary>
    public sealed class OutputColumnMapping
    {
        private readonly Dictionary<string, string> fieldToColumn;
        private readonly bool explicitOnly;

        private OutputColumnMapping(Dictionary<string, string> fieldToColumn, bool explicitOnly)
        {
            this.fieldToColumn = fieldToColumn;
            this.explicitOnly = explicitOnly;
        }

        public static OutputColumnMapping Identity { get; } = new OutputColumnMapping(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), false);

        /// <summary>Only the listed fields are sent, each from the column paired with it (column, field).</summary>
        public static OutputColumnMapping Explicit(IEnumerable<(string column, string field)> pairs) => Build(pairs, true);

        /// <summary>The listed fields come from the paired columns (column, field); any other field keeps its name.</summary>
        public static OutputColumnMapping Override(IEnumerable<(string column, string field)> pairs) => Build(pairs, false);

        /// <summary>The input column of a field, or null when an explicit mapping leaves the field out.</summary>
        public string GetResultingColumnName(string fieldName)
        {
            if (fieldName != null && fieldToColumn.TryGetValue(fieldName, out var column))
            {
                return column;
            }
            return explicitOnly ? null : fieldName;
        }

        private static OutputColumnMapping Build(IEnumerable<(string column, string field)> pairs, bool explicitOnly)
        {
            if (pairs == null)
            {
                throw new ArgumentNullException(nameof(pairs));
            }
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (column, field) in pairs.Where(p => p.field != null))
            {
                map[field] = column;
            }
            return new OutputColumnMapping(map, explicitOnly);
        }
    }
}
