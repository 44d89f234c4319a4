using System;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataServices;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// Encapsulates a name od a table and a list of columns used to create tables in databases
	/// </summary>
	public class DbTableDefinition
	{
		private readonly DbTable _name;
		/// <summary>
		/// The array is stored and returned as the same reference, so changes made by the caller
		/// after construction show up in Columns.
		/// </summary>
		private readonly (string name, string dataTypeName)[] _columns;

		public DbTableDefinition(DbTable tableName, (string name, string dataTypeName)[] columns)
		{
			if (tableName == null)
				throw new ArgumentNullException(nameof(tableName));
			if (columns == null)
				throw new ArgumentNullException(nameof(columns));
			// A definition with no columns is rejected, so every instance holds at least one
			// column.
			if (columns.Length < 1)
				throw new ArgumentException("Must have at least one column", nameof(columns));
			_name = tableName;
			_columns = columns;
		}

		/// <summary>
		/// Gets name of table
		/// </summary>
		public DbTable Name
		{
			get => _name;
		}

		/// <summary>
		/// Gets an array of column names and data types
		/// </summary>
		public (string name, string dataTypeName)[] Columns
		{
			get => _columns;
		}

		/// <summary>
		/// Creates an instance of DbTableDefinition from tableName and columns
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		public static DbTableDefinition Create(DbTable tableName, ExportColumnCollection columns, SqlDialectBase dialect, DataTypesMapItem dataTypes)
		{
			// Evaluated at once by ToArray. Each column's type name comes from the dialect
			// together with the given map item.
			var cols = columns.Select(x => (x.Name, x.GetTypeName(dialect, dataTypes))).ToArray();
			return new DbTableDefinition(tableName, cols);
		}

		/// <summary>
		/// Creates an instance of DbTableDefinition from tableName and columns
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		public static DbTableDefinition Create(string tableName, ExportColumnCollection columns, SqlDialectBase dialect, DataTypesMapItem dataTypes)
		{
			// The dialect parses the string name, unlike DbTable(string), which splits at the
			// first dot.
			return Create(dialect.ParseTableName(tableName), columns, dialect, dataTypes);
		}

		/// <summary>
		/// Creates an instance of DbTableDefinition from AdvancedTableDataSource.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		public static DbTableDefinition Create(string tableName, AdvancedColumnCollection columns, CSContracts.Database.SqlDialects.ISqlDialect dialect)
		{

			var name = dialect.ParseTableName(tableName);
			// This overload uses only the dialect for type names and takes no DataTypesMapItem.
			var cols = columns.Select(x => (x.Name, x.GetSqlTypeName(dialect))).ToArray();
			return new DbTableDefinition(name, cols);
		}

		/// <summary>
		/// Creates an instance of DbTableDefinition from tableName and columns
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="columns"></param>
		/// <returns></returns>
		public static DbTableDefinition Create(DbTable tableName, (string name, ColumnType dataType)[] columns, CSContracts.Database.SqlDialects.ISqlDialect dialect, DataTypesMapItem dataTypes)
		{
			// A null array makes ConvertAll throw ArgumentNullException. An empty array gets
			// through and is then rejected by the constructor.
			var cols = Array.ConvertAll(columns, x => (x.name, x.dataType.GetSqlTypeName(dialect, dataTypes)));			
			return new DbTableDefinition(tableName, cols);
		}
	}
}
