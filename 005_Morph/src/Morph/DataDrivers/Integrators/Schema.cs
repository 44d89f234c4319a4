/*
 * Describes the columns a table is expected to have, in one of two modes. A dynamic schema accepts
 * any column name. A fixed schema keeps its required names and a normalized lookup set that
 * ContainsColumn checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.Integrators
{
    public class Schema
    {

        public static Schema Dynamic => new Schema();


        /// <summary>
        /// A dynamic schema leaves TableName null and both column collections empty.
        /// </summary>
        private Schema()
        {
            this.IsFixed = false;
        }


        public static Schema Fixed(string tableName, IEnumerable<string> columnNames, bool caseSensitive)
        {
            return new Schema(tableName, columnNames, caseSensitive);
        }

        private Schema(string tableName, IEnumerable<string> columnNames, bool caseSensit)
        {
            IsFixed = true;
            TableName = tableName;
            CaseSensitive = caseSensit;

            // A null columnNames gives an empty array, so the fixed schema then matches no column.
            RequiredColumnNames = columnNames?.ToArray() ?? Array.Empty<string>();
            // When not case sensitive, names are stored lowercased with the invariant culture so
            // they line up with the lookup in ContainsColumn. For example, "CustomerId" is stored
            // as "customerid", and a lookup of "CUSTOMERID" lowers to the same key.
            this.ConformedColumnNames = new HashSet<string>(RequiredColumnNames.Select(a => caseSensit == false ? a?.ToLowerInvariant() : a));
         
        }


        public bool CaseSensitive { get; }

        public bool IsFixed { get; }

        public string[] RequiredColumnNames { get; } = Array.Empty<string>();

        public HashSet<string> ConformedColumnNames { get; } = new HashSet<string>();


        public string TableName { get; }

        private Dictionary<string, string> CustomPropertiesField = new Dictionary<string, string>();


        public Dictionary<string, string> CustomProperties => CustomPropertiesField;


        public bool ContainsColumn(string columnName)
        {
            // Dynamic schemas accept every name.
            if (!IsFixed)
            {
                return true;
            }
            // A null name becomes the empty string, so lowering it cannot throw.
            columnName = columnName ?? String.Empty;
            
            return ConformedColumnNames.Contains(CaseSensitive ? columnName : columnName.ToLowerInvariant());
        }


        public bool HasCustomProperty(string propertyName)
        {
            return CustomProperties.ContainsKey(propertyName);
        }

        
    }
}
