/*
 * Holds the metadata objects that connectors pass around: columns with a dialect-resolved type,
 * column comments, schema-qualified tables, datasets paired with typed column lists, and table
 * definitions ready for creation. Columns and comments are built from catalog query results
 * through FromDataRow and FromDataReader, which hand the native type text to a SqlDialectBase for
 * classification. Tables are matched either by formatted full name or, in hash-based collections,
 * by DbTableComparer on schema and name. DbTableDefinition.Create turns export or advanced column
 * lists into name and type-text pairs for one dialect.
 */
using Morph.CSContracts.DataConnectors.SqlDialects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Describes one column by name, a type category chosen by a dialect, the raw native type text
    /// and a flag for an absent column; the type fields can only be set through the constructors.
    /// </summary>
    public class DbColumn
    {
        private DbColumnType _dataType;
        private bool _isMissing = false;

        private string _name = string.Empty;
        private string _dataTypeName = string.Empty;
        private string _nativeType = string.Empty;


        public DbColumn() { }
        public DbColumn(string name) { Name = name; }
        /// <summary>
        /// DataTypeName comes from the enum description of the type, so columns built by the
        /// shorter constructors keep an empty DataTypeName and a default DataType.
        /// </summary>
        public DbColumn(string name, DbColumnType dataType) { Name = name; SetDataType(dataType); SetDataTypeName(Util.EnumUtil.GetEnumDescription(DataType)); }
        public DbColumn(string name, DbColumnType dataType, string nativeType) : this(name, dataType) { SetNativeType(nativeType); }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DbColumnType DataType
        {
            get { return _dataType; }
        }

        private void SetDataType(DbColumnType value)
        {
            _dataType = value;
        }

        public string DataTypeName
        {
            get { return _dataTypeName; }
        }

        private void SetDataTypeName(string value)
        {
            _dataTypeName = value;
        }

        public bool IsMissing
        {
            get { return _isMissing; }
            set { _isMissing = value; }
        }

        public string NativeType
        {
            get { return _nativeType; }
        }

        private void SetNativeType(string value)
        {
            _nativeType = value;
        }

        public string DisplayName
        {
            get { return Util.ContractsUtil.FormatAsMissing(Name, IsMissing); }
        }

        public override string ToString()
        {
            return Name;
        }


        /// <summary>
        /// The size cell is used only when an ordinal is given and the cell is not DBNull; then its
        /// text goes to the two-argument GetColumnType. For example, type VARCHAR with size 50
        /// calls GetColumnType("VARCHAR", "50"), while a null size falls back to
        /// GetColumnType("VARCHAR").
        /// </summary>
        public static DbColumn FromDataRow(DataRow row, SqlDialectBase dialect, int nameOrdinal, int typeOrdinal, int? sizeOrdinal = null)
        {
            var nativetype = row[typeOrdinal].ToString();
            var type = sizeOrdinal.HasValue && !row.IsNull(sizeOrdinal.Value) ?
                dialect.GetColumnType(nativetype, row[sizeOrdinal.Value].ToString()) :
                dialect.GetColumnType(nativetype);

            return new DbColumn(row[nameOrdinal].ToString(), type, nativetype);
        }
        /// <summary>
        /// Name and type are read with GetString, so those reader columns must hold strings, while
        /// the size is read with GetValue and turned into text, so a numeric size column also
        /// works.
        /// </summary>
        public static DbColumn FromDataReader(System.Data.Common.DbDataReader reader, SqlDialectBase dialect, int nameOrdinal, int typeOrdinal, int? sizeOrdinal = null)
        {
            var nativetype = reader.GetString(typeOrdinal);
            var type = sizeOrdinal.HasValue && !reader.IsDBNull(sizeOrdinal.Value) ?
                dialect.GetColumnType(nativetype, reader.GetValue(sizeOrdinal.Value).ToString()) :
                dialect.GetColumnType(nativetype);

            return new DbColumn(reader.GetString(nameOrdinal), type, nativetype);
        }

    }

    /// <summary>
    /// The constructor rejects an empty column name through StringUtil.EnsureNonEmptyStringArgument
    /// before assigning anything.
    /// </summary>
    public struct DbColumnComment
    {
        public string ColumnName;

        public string Comment;

        public DbColumnComment(string columnName, string comment)
        {
            Util.StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));

            ColumnName = columnName;
            Comment = comment;
        }

        /// <summary>
        /// A DBNull comment cell becomes an empty string here because DBNull converts to empty
        /// text, whereas FromDataReader yields null for the same case.
        /// </summary>
        public static DbColumnComment FromDataRow(DataRow row, int nameOrdinal, int commentOrdinal)
        {
            return new DbColumnComment(
                row[nameOrdinal].ToString(),
                row[commentOrdinal]?.ToString() ?? string.Empty);
        }
        public static DbColumnComment FromDataReader(System.Data.Common.DbDataReader reader, SqlDialectBase dialect, int nameOrdinal, int commentOrdinal)
        {
            var comment = !reader.IsDBNull(commentOrdinal) ? reader.GetString(commentOrdinal) : null;

            return new DbColumnComment(
                reader.GetString(nameOrdinal),
                comment);
        }
    }

    /// <summary>
    /// Matches columns by Name alone with ordinal, case-sensitive comparison; a null on either side
    /// is never equal, not even to another null.
    /// </summary>
    public class DbColumnComparer : IEqualityComparer<DbColumn>
    {
        public bool Equals(DbColumn x, DbColumn y)
        {
            return x != null && y != null && x.Name == y.Name;
        }

        public int GetHashCode(DbColumn obj)
        {
            return obj.Name?.GetHashCode() ?? 0;
        }
    }

    /// <summary>
    /// Requires a dataset and a column array with exactly one entry per dataset field, so Columns
    /// and Dataset.Fields always have equal length.
    /// </summary>
    public class DbDataset
    {
        private FSContracts.Dataset _dataset;
        public DbDataset(FSContracts.Dataset dataset, KeyValuePair<string, DbColumnType>[] columns)
        {
            if (dataset == null)
                throw new ArgumentNullException("dataset");

            if (columns == null)
                throw new ArgumentNullException("columns");

            if (dataset.Fields.Length != columns.Length)
                throw new ArgumentException("Unexpected length");

            SetDataset(dataset);
            SetColumns(columns);
        }

        public FSContracts.Dataset Dataset
        {
            get { return _dataset; }
        }

        private void SetDataset(FSContracts.Dataset val)
        {
            _dataset = val;
        }

        private KeyValuePair<string, DbColumnType>[] _columns;
        public KeyValuePair<string, DbColumnType>[] Columns
        {
            get { return _columns; }
        }

        private void SetColumns(KeyValuePair<string, DbColumnType>[] val)
        {
            _columns = val;
        }

        public static DbDataset CreateEmpty()
        {
            return new DbDataset(DataServices.DatasetModule.empty, new KeyValuePair<string, DbColumnType>[0]);
        }

    }


    /// <summary>
    /// Both strings start empty; the two-argument constructor turns null into empty, but the
    /// setters store whatever is assigned.
    /// </summary>
    public class DbTable
    {
        private bool _isMissing = false;
        private bool _isPinned = false;

        private string _schema = string.Empty;
        private string _name = string.Empty;

        public DbTable() { }
        public DbTable(string schema, string name) { Schema = schema ?? string.Empty; Name = name ?? string.Empty; }
        /// <summary>
        /// Splits at the first dot only: dbo.sales.archive gives Schema dbo and Name sales.archive,
        /// sales gives an empty Schema, and null or empty input leaves both empty.
        /// </summary>
        public DbTable(string fullName)
        {
            if (!string.IsNullOrEmpty(fullName))
            {
                var indexOfDot = fullName.IndexOf('.');
                if (indexOfDot > -1)
                {
                    Schema = fullName.Substring(0, indexOfDot);
                    Name = fullName.Substring(indexOfDot + 1);

                    return;
                }
                else
                    Schema = string.Empty;


                Name = fullName;
            }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsMissing
        {
            get { return _isMissing; }
            set
            {
                _isMissing = value;
            }
        }
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                _isPinned = value;
            }
        }

        public string FullName
        {
            get { return FormatFullName(Schema, Name); }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Name); }
        }


        /// <summary>
        /// Compares formatted full names, so both arguments must be non-null because FullName is
        /// read from each.
        /// </summary>
        public static bool Equals(DbTable t1, DbTable t2)
        {
            return t1.FullName == t2.FullName;
        }

        public string DisplayName
        {
            get { return Util.ContractsUtil.FormatAsMissing(FullName, IsMissing); }
        }

        public override string ToString()
        {
            return FullName;
        }


        public void Read(System.Xml.Linq.XElement data)
        {
            Name = Util.XmlUtil.GetXAttributeValue(data, "Name", true, false);
            Schema = Util.XmlUtil.GetXAttributeValue(data, "Schema", true, false);
        }

        public void Save(System.Xml.Linq.XElement data)
        {
            // XAttribute rejects a null value, so Name and Schema must not be null when saving.
            data.Add(new System.Xml.Linq.XAttribute("Name", Name));
            data.Add(new System.Xml.Linq.XAttribute("Schema", Schema));
        }


        /// <summary>
        /// Adds the schema prefix only when a schema is present: (dbo, orders) gives dbo.orders and
        /// (empty, orders) gives orders; no quoting is applied here.
        /// </summary>
        public static string FormatFullName(string schema, string name)
        {
            return !string.IsNullOrEmpty(schema) ? schema + "." + name : name;
        }
    }

    /// <summary>
    /// Schema and name are compared separately; the hash multiplies the schema hash by 397 before
    /// XOR with the name hash, so equal pairs always hash alike and a null part counts as 0.
    /// </summary>
    public class DbTableComparer : IEqualityComparer<DbTable>
    {
        public bool Equals(DbTable x, DbTable y)
        {
            return x != null && y != null && x.Name == y.Name && x.Schema == y.Schema;
        }

        public int GetHashCode(DbTable obj)
        {
            return ((obj.Schema?.GetHashCode() ?? 0) * 397) ^ (obj.Name?.GetHashCode() ?? 0);
        }
    }

    public partial class DbTableDefinition
    {
        private readonly DbTable _name;
        private readonly (string Name, string Type)[] _columns;

        /// <summary>
        /// Requires a table and at least one column; the array is stored as passed, so later
        /// changes to it show through Columns.
        /// </summary>
        public DbTableDefinition(DbTable tableName, (string Name, string Type)[] columns)
        {
            if (tableName == null)
                throw new ArgumentNullException(nameof(tableName));

            if (columns == null)
                throw new ArgumentNullException(nameof(columns));

            if (columns.Length < 1)
                throw new ArgumentException("Columns length must not be < 1", nameof(columns));

            _name = tableName;
            _columns = columns;
        }

        public DbTable Name
        {
            get { return _name; }
        }

        public (string Name, string Type)[] Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Each export column becomes its target name paired with the type text _ConvertDataType
        /// produces from the dialect and the data types map.
        /// </summary>
        public static DbTableDefinition Create(DbTable tableName, Morph.CSContracts.Actions.ExportColumnCollection columns, SqlDialectBase dialect, DataTypesMapItem dataTypes)
        {
            var cols = columns.Select(col => (col.TargetColumnName, _ConvertDataType(dialect, dataTypes, col)))
                .ToArray();

            return new DbTableDefinition(tableName, cols);
        }

        /// <summary>
        /// The name is parsed with the dialect's own rules before delegating to the DbTable
        /// overload.
        /// </summary>
        public static DbTableDefinition Create(string tableName, Morph.CSContracts.Actions.ExportColumnCollection columns, SqlDialectBase dialect, DataTypesMapItem dataTypes)
        {
            return Create(dialect.ParseTableName(tableName), columns, dialect, dataTypes);
        }


        /// <summary>
        /// A column keeps its stored definition text only when it was made for this same dialect;
        /// otherwise the dialect's default for its general type is used, so a Number column defined
        /// for DB2 becomes float64 under BigQueryDialect.
        /// </summary>
        public static DbTableDefinition Create(string tableName, AdvancedDataTypes.AdvancedColumnCollection columns, SqlDialectBase dialect)
        {
            var table = dialect.ParseTableName(tableName);
            var cols = columns.Select(col => (col.ColumnName, col.ColumnDefinition.Dialect == dialect ? col.ColumnDefinition.Text : dialect.GetTableColumnDefaultType(col.ColumnType).Text))
                .ToArray();

            return new DbTableDefinition(table, cols);
        }

        public static DbTableDefinition Create(DbTable tableName, (string Name, DataServices.ColumnType Type)[] columns, SqlDialectBase dialect, DataTypesMapItem dataTypes)
        {
            var cols = Array.ConvertAll(columns, col => (col.Name, _ConvertDataType(dialect, dataTypes, col)));
            return new DbTableDefinition(tableName, cols);
        }
    }
}
