using Morph.CSContracts.Database;
using Morph.DataDrivers.Database.DataReaders;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using DbColumn = Morph.CSContracts.Database.DbColumn;

/// <summary>
/// Columns and column comments read from the provider's "Columns" schema collection (ODBC and the like), under the
/// names the readers call them by.
/// </summary>
internal static partial class SchemaQueries
{
	/// <summary>
	/// The columns of a table, from the provider's "Columns" schema rows restricted to catalog (none), schema and
	/// table; the ordinals are those of the name, the type name and the size (none: no size) in the schema rows.
	/// </summary>
	public static List<DbColumn> GetSchemaColumns(DbConnection connection, DataReaderBase reader, DbTable table,
		int nameOrdinal, int typeOrdinal, int? sizeOrdinal, CancellationToken cancellationToken)
	{
		var restrictions = new string[] { null, table.Schema, table.Name };
		var columns = new List<DbColumn>();
		foreach (DataRow row in ReadColumnsSchema(connection, restrictions, cancellationToken).Rows)
		{
			cancellationToken.ThrowIfCancellationRequested();
			columns.Add(DbColumn.FromDataRow(row, reader.SqlDialect, nameOrdinal, typeOrdinal, sizeOrdinal));
		}
		return columns;
	}

	/// <summary>The same as <see cref="GetSchemaColumns"/>, under the name some readers use.</summary>
	public static List<DbColumn> GetColumnsFromSchemaReader(DbConnection connection, DataReaderBase reader, DbTable table,
		int nameOrdinal, int typeOrdinal, int? sizeOrdinal, CancellationToken cancellationToken)
		=> GetSchemaColumns(connection, reader, table, nameOrdinal, typeOrdinal, sizeOrdinal, cancellationToken);

	/// <summary>
	/// The column comments from the provider's "Columns" schema rows for the restrictions given; the ordinals are
	/// those of the name and the comment in the schema rows.
	/// </summary>
	public static List<DbColumnComment> GetSchemaColumnComments(DbConnection connection, string[] restrictions,
		int nameOrdinal, int commentOrdinal, CancellationToken cancellationToken)
	{
		var comments = new List<DbColumnComment>();
		foreach (DataRow row in ReadColumnsSchema(connection, restrictions, cancellationToken).Rows)
		{
			cancellationToken.ThrowIfCancellationRequested();
			comments.Add(DbColumnComment.FromDataRow(row, nameOrdinal, commentOrdinal));
		}
		return comments;
	}

	/// <summary>The same as <see cref="GetSchemaColumnComments"/>, under the name some readers use.</summary>
	public static List<DbColumnComment> GetColumnCommentsFromSchemaReader(DbConnection connection, string[] restrictions,
		int nameOrdinal, int commentOrdinal, CancellationToken cancellationToken)
		=> GetSchemaColumnComments(connection, restrictions, nameOrdinal, commentOrdinal, cancellationToken);

	static DataTable ReadColumnsSchema(DbConnection connection, string[] restrictions, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		if (connection.State != ConnectionState.Open)
		{
			connection.Open();
		}
		cancellationToken.ThrowIfCancellationRequested();
		return connection.GetSchema("Columns", restrictions);
	}
}
