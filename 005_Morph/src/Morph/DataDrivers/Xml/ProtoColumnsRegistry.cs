/*
 * Collects rows of cells into one ProtoColumn per column name, keyed by name. Each AddRow appends
 * to every column, either the row's cell or an empty slot, so all columns grow by one per row.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;

namespace Morph.DataDrivers.Xml
{
    public class ProtoColumnsRegistry
    {
        private Dictionary<string, ProtoColumn> _protoColumns;

        private int _rowsCount;

        public ProtoColumnsRegistry(IEnumerable<string> columnNames)
        {
            // Duplicate column names make ToDictionary throw an ArgumentException.
            _protoColumns = columnNames.ToDictionary(c => c, c => new ProtoColumn());

            _rowsCount = 0;
        }

        public void AddRow(Dictionary<string, Cell> values)
        {
            foreach (var pair in _protoColumns)
            {
                var path = pair.Key;
                var pc = pair.Value;

                if (values.ContainsKey(path))
                {
                    pc.Add(values[path]);
                }
                else
                {
                    pc.AddNothing();
                }
            }

            _rowsCount++;
        }

        /// <summary>
        /// Columns come in dictionary enumeration order.
        /// </summary>
        public ProtoColumn[] GetProtoColumns()
        {
            return _protoColumns.Values.ToArray();
        }
    }
}
