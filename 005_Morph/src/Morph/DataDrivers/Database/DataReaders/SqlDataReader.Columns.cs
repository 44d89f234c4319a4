using Microsoft.Data.SqlClient;
using Morph.CSContracts.Database;
using Morph.CSContracts.DataConnectors;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DbColumn = Morph.CSContracts.Database.DbColumn;

namespace Morph.DataDrivers.Database.DataReaders
{
	public partial class SqlDataReader
	{
		/// <summary>
		/// The columns of a table from INFORMATION_SCHEMA.COLUMNS (of the connector's database when it
		/// names one), in their order; when that gives none, from the provider's Columns schema collection.
		/// </summary>
		protected override List<DbColumn> _GetColumns(DbTable table, CancellationToken token)
		{
			var database = !string.IsNullOrEmpty(DatabaseNameUnsafe) ? SqlDialect.WrapName(DatabaseNameUnsafe) + "." : string.Empty;
			var columns = ExecuteReader(
				"SELECT COLUMN_NAME, DATA_TYPE FROM " + database + "INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND TABLE_SCHEMA = @schema ORDER BY ORDINAL_POSITION",
				token,
				FromDataReader,
				new SqlParameter("@table", table.Name ?? string.Empty),
				new SqlParameter("@schema", table.Schema ?? string.Empty));
			if (columns.Count > 0)
				return columns;

			using var connection = CreateConnection();
			if (connection.State != ConnectionState.Open)
				connection.Open();
			var restrictions = new[] { string.IsNullOrEmpty(DatabaseNameUnsafe) ? null : DatabaseNameUnsafe, table.Schema, table.Name, null };
			var schemaTable = connection.GetSchema("Columns", restrictions);
			var fromRow = CreateFromSchemaRowFactory(schemaTable);
			return schemaTable.Rows.Cast<DataRow>().Select(fromRow).ToList();
		}
	}
}
