/*
 * Describes which columns a query should return and carries extra filter values keyed by type.
 * None accepts every column name, while UsingColumnNames limits Contains to the given set.
 * Filtering properties are stored under their non-nullable type, so int and int? share one slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Integrators
{
    public class FilterArgs
    {
        private readonly HashSet<string> columnNames = new HashSet<string>();
        /// <summary>
        /// By default every key is accepted; the column-list constructor replaces this test with a
        /// set lookup.
        /// </summary>
        private readonly Func<string, bool> containsKey = key => true;
        private readonly Dictionary<Type, object> filteringProperties = new Dictionary<Type, object>();

        protected FilterArgs() { }

        protected FilterArgs(IEnumerable<string> columnNames)
        {
            this.columnNames = new HashSet<string>();
            this.containsKey = key => false;
            this.filteringProperties = new Dictionary<Type, object>();
            // Duplicate names collapse into one, and a null sequence makes the HashSet constructor
            // throw.
            this.columnNames = new HashSet<string>(columnNames);
            this.containsKey = this.ContainsKeyForEntities;
        }

        public IReadOnlyCollection<string> ColumnNames => columnNames;

        /// <summary>
        /// Each access creates a new instance, so filtering properties set on one instance are not
        /// shared with the next.
        /// </summary>
        public static FilterArgs None => new FilterArgs();

        public static FilterArgs UsingColumnNames(IEnumerable<string> columnNames)
        {
            return new FilterArgs(columnNames);
        }

        public void SetFilteringProperty<TProp>(TProp value)
        {
            // Example: SetFilteringProperty<int?>(5) stores 5 under int, so
            // GetFilteringProperty<int>() returns 5; a null value is stored as well.
            this.filteringProperties[Nullable.GetUnderlyingType(typeof(TProp)) ?? typeof(TProp)] = value;
        }

        public TProp GetFilteringProperty<TProp>()
        {
            var type = Nullable.GetUnderlyingType(typeof(TProp)) ?? typeof(TProp);
            // A missing or mismatched entry returns default, such as null for int? or 0 for int. A
            // stored null also gives default, because null is not TProp.
            return this.filteringProperties.TryGetValue(type, out var value) && value is TProp
                ? (TProp)value
                : default;
        }

        public bool Contains(string key)
        {
            return this.containsKey(key);
        }

        private bool ContainsKeyForEntities(string key)
        {
            return this.columnNames.Contains(key);
        }
    }
}
