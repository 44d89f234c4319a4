using System;
using System.Collections.Generic;
using System.Linq;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using Morph.DataDrivers.Xml;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.CSContracts.Exceptions;

namespace Morph.DataDrivers.Xml.Parser
{
    /// <summary>
    /// A container for proto columns with parsed values
    /// </summary>
    public class ProtoColumnsRegister
    {
        private readonly Dictionary<string, ProtoColumn> _protoColumns;
        private readonly string _path;
        private readonly XmlParserOptions _parserOptions;
        private int _rowsCount;

        /// <summary>
        /// Construct a new proto-column register and populate with proto columns based on column names
        /// </summary>
        /// <param name="columnNames">Names of columns in a logical table</param>
        public ProtoColumnsRegister(IEnumerable<string> columnNames, string path, XmlParserOptions parserOptions)
        {
            if (columnNames == null) throw new ArgumentNullException(nameof(columnNames));
            if (path == null) throw new ArgumentNullException(nameof(path));
            // ToDictionary throws on a duplicate column name, so the names must be unique. Every
            // row later writes one entry into each of these columns.
            _protoColumns = columnNames.ToDictionary(a => a, a => new ProtoColumn(a));
            _path = path;
            _parserOptions = parserOptions;
            _rowsCount = 0;
        }

        /// <summary>
        /// Get number of rows added to proto columns using 'AddRow' method
        /// </summary>
        public int RowsCount => _rowsCount;

        /// <summary>
        /// Add a new row of values
        /// </summary>
        /// <param name="elementValues">A dictionary of values by column name</param>
        /// <param name="childValues">
        /// Optional group of child values by column name
        /// For example a row at a path /invoices/invoice could be returned with child values
        /// /invoice/number,
        /// /invoice/date,
        /// /invoice/customer/@id,
        /// /invoice/customer/name,
        /// /invoice/customer/email,
        /// /invoice/customer/address
        /// </param>
        public void AddRow(Dictionary<string, string> elementValues, Dictionary<string, string> childValues = null)
        {
            // Every proto column receives exactly one entry per row: a value, an error or nothing.
            // This keeps all columns the same length as RowsCount.
            foreach (var kv in _protoColumns)
            {
                var columnName = kv.Key;
                var protoColumn = kv.Value;
                // Element values take precedence over child values when both hold the same column
                // name.
                if (elementValues.ContainsKey(columnName))
                {
                    // In the value dictionaries, an empty string means the node is present but
                    // empty and is stored as empty text, not parsed. Null means a missing node
                    // that was recorded as an error, and absence of the key means the column has
                    // no value in this row.
                    if (elementValues[columnName] == String.Empty) protoColumn.Add(String.Empty);
                    else if (elementValues[columnName] == null) protoColumn.AddError("Missing XML element " + XmlUtils.GetElementPathForChildren(columnName, _path));
                    else if (_parserOptions.ParseAllAsText)
                        protoColumn.Add(elementValues[columnName]);
                    else
                        protoColumn.AddParse(elementValues[columnName], _parserOptions.CultureInfo, _parserOptions.DecimalSeparator);
                }
                else if (childValues != null && childValues.ContainsKey(columnName))
                {
                    if (childValues[columnName] == String.Empty) protoColumn.Add(String.Empty);
                    else if (childValues[columnName] == null) protoColumn.AddError("Missing XML element " + XmlUtils.GetElementPathForChildren(columnName, _path));
                    else if (_parserOptions.ParseAllAsText)
                        protoColumn.Add(childValues[columnName]);
                    else
                        protoColumn.AddParse(childValues[columnName], _parserOptions.CultureInfo, _parserOptions.DecimalSeparator);
                }
                else
                {
                    // The column has no value in this row, but an entry is still added to keep it
                    // in line with the others.
                    protoColumn.AddNothing();
                }
            }
            var rc = this.RowsCount;
            this._rowsCount = rc + 1;
        }

        /// <summary>
        /// Gets all proto columns in the register
        /// </summary>
        public ProtoColumn[] GetProtoColumns()
        {
            return _protoColumns.Values.ToArray();
        }
    }
}
