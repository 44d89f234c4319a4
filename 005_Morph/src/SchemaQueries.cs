using Morph.CSContracts.Database;
using Morph.DataDrivers.Database.DataReaders;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DbColumn = Morph.CSContracts.Database.DbColumn;
using System.Threading;

/// <summary>
/// Catalog helpers shared by the database connectors; each call reports cancellation by throwing
/// OperationCanceledException from the token.
/// </summary>
internal static partial class SchemaQueries
{
	/// <summary>
	/// Returns tables available in the dataset.
	/// </summary>
	/// <param name="reader">The reader.</param>
	/// <param name="schemasFilter">The filter.</param>
	/// <param name="sql">The SQL.</param>
	/// <param name="nameOrdinal">The ordinal for the NAME column (PostgreSQL counting).</param>
	/// <param name="schemaOrdinal">The ordinal for the schema column (PostgreSQL counting).</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <returns>List of tables</returns>
	public static List<DbTable> GetAllowedTables(DataReaderBase reader, SchemasFilter schemasFilter, string sql, int nameOrdinal,
		int schemaOrdinal, CancellationToken cancellationToken)
	{
		var tables = new List<DbTable>();
		// The filter is applied per row while the reader is open, so rejected names are never
		// kept; an empty result gives an empty list, not null.
		reader.ExecuteReader(sql, cancellationToken, r =>
		{
			// The filter is checked against the schema column read from schemaOrdinal.
			string name = r.GetString(nameOrdinal);
			if (schemasFilter.IsAllowed(r.GetString(schemaOrdinal)))
				tables.Add(new DbTable(r.GetString(schemaOrdinal), name));
		});
		return tables;
	}


	/// <summary>
	/// Returns tables available in the dataset.
	/// </summary>
	/// <param name="connection">Connection to the RDBMS</param>
	/// <param name="schemasFilter">The filter.</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <param name="restrictionValues">An array of string values used to restrict the set of objects returned.</param>
	/// <param name="viewsOnly">Am I supposed to collect views only instead of tables?</param>
	/// <returns>List of tables</returns>
	public static List<DbTable> GetTables(DbConnection connection, SchemasFilter schemasFilter,
		CancellationToken cancellationToken, string[] restrictionValues = null, bool viewsOnly = false)
	{
		var tables = new List<DbTable>();
		cancellationToken.ThrowIfCancellationRequested();
		connection.Open();
		cancellationToken.ThrowIfCancellationRequested();
		// Passing null restrictions selects the overload without them, so a null array is never
		// handed to the provider.
		foreach (DataRow dr in (restrictionValues == null
				 ? connection.GetSchema("Tables")
				 : connection.GetSchema("Tables", restrictionValues)).Rows)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// Columns are read by position: 1 is the object name, 0 the fallback when 1 is empty,
			// and 2 the value stored as the DbTable schema.
			string tableName = dr[1].ToString();
			if (string.IsNullOrEmpty(tableName))
				tableName = dr[0].ToString(); // fallback for Oracle
			if (schemasFilter.IsAllowed(tableName))
				tables.Add(new DbTable(tableName, dr[2].ToString()));
		}

		// Views are appended only when viewsOnly is false, so the result then lists tables first
		// and views after them.
		if (!viewsOnly)
		{
			cancellationToken.ThrowIfCancellationRequested();
			foreach (DataRow dr in (restrictionValues == null
					 ? connection.GetSchema("Views")
					 : connection.GetSchema("Views", restrictionValues)).Rows)
			{
				cancellationToken.ThrowIfCancellationRequested();
				string viewName = dr[1].ToString();
				if (string.IsNullOrEmpty(viewName))
					viewName = dr[0].ToString(); // fallback for Oracle
				if (schemasFilter.IsAllowed(viewName))
					tables.Add(new DbTable(viewName, dr[2].ToString()));
			}
		}

		// The connection is closed only on normal completion; a cancellation or provider exception
		// thrown earlier leaves it open for the caller.
		connection.Close();
		return tables;
	}

	/// <summary>
	/// Returns elements of an arbitrary dataset schema available in an RDBMS.
	/// </summary>
	/// <typeparam name="T">Type of the returned item</typeparam>
	/// <param name="connection">Connection to the RDBMS</param>
	/// <param name="restrictionValues">An array of string values used to restrict the set of objects returned.</param>
	/// <param name="convert">Conversion function</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <returns>List of elements in the dataset</returns>
	public static List<T> ReadSchemaRows<T>(DbConnection connection, string[] restrictionValues,
		Func<DataTable, Func<DataRow, T>> convert, CancellationToken cancellationToken)
	{
		var items = new List<T>();
		cancellationToken.ThrowIfCancellationRequested();
		// The connection is opened here and not closed before returning, so the caller owns
		// closing it.
		connection.Open();
		cancellationToken.ThrowIfCancellationRequested();
		DataTable schema = connection.GetSchema("DataSourceInformation", restrictionValues);
		// The converter receives the whole table first so it can resolve column positions once,
		// then maps every row with the same delegate.
		var mapper = convert(schema);
		foreach (DataRow row in schema.Rows)
		{
			cancellationToken.ThrowIfCancellationRequested();
			items.Add(mapper(row));
		}

		return items;
	}

	/// <summary>
	/// Returns columns available in the dataset.
	/// </summary>
	/// <param name="reader">The reader used for retrieving the columns.</param>
	/// <param name="sql">The SQL returning the specification.</param>
	/// <param name="nameOrdinal">The index of the NAME column (0 for PostgreSQL).</param>
	/// <param name="typeOrdinal">The index of the TYPE column (1 for PostgreSQL).</param>
	/// <param name="length">The index of the LENGTH column (2 for PostgreSQL).</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <returns>List of columns</returns>
	public static List<DbColumn> GetColumns(DataReaderBase reader, string sql, int nameOrdinal, int typeOrdinal,
		int? length, CancellationToken cancellationToken)
	{
		// Each reader row yields one DbColumn; the dialect is taken from the reader, and a null
		// length is passed through unchanged.
		return reader.ExecuteReader(sql, cancellationToken, r =>
			DbColumn.FromDataReader(r, reader.SqlDialect, nameOrdinal, typeOrdinal, length));
	}

		/// <summary>
	/// Extracts DB column comments that are necessary for the creation of descriptions.
	/// </summary>
	/// <param name="reader">Data reader used to retrieve the comments</param>
	/// <param name="sql">SQL returning the comment</param>
	/// <param name="nameOrdinal">Reader ordinal of the NAME column</param>
	/// <param name="commentOrdinal">Reader ordinal of the COMMENT column</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <returns></returns>
	public static List<DbColumnComment> ReadColumnComments(DataReaderBase reader, string sql, int nameOrdinal, int commentOrdinal,
		CancellationToken cancellationToken)
	{
		return reader.ExecuteReader(sql, cancellationToken, r =>
			DbColumnComment.FromDataReader(r, reader.SqlDialect, nameOrdinal, commentOrdinal));
	}

	/// <summary>
	/// Extracts DB column comments for a table that are necessary for the creation of descriptions.
	/// </summary>
	/// <param name="reader">Data reader used to retrieve the comments</param>
	/// <param name="table">DbTable instance</param>
	/// <param name="cancellationToken">Operation cancellation token</param>
	/// <returns></returns>
	public static List<DbColumnComment> GetColumnCommentsForTable(DataReaderBase reader, DbTable table, CancellationToken cancellationToken)
	{
		if (reader == null)
			throw new ArgumentNullException(nameof(reader));
		if (table == null)
			throw new ArgumentNullException(nameof(table));
		
		// Single quotes in the name and schema are doubled before being placed inside the quoted
		// literals; for example O'Brien becomes O''Brien. A null name or schema formats as an
		// empty literal. Distinct removes duplicate name and comment pairs produced by the join.
		string sql = string.Format("select distinct col.column_name as NAME, col_comments.comments as COMMENT from sys.all_tab_cols col left join sys.all_col_comments col_comments on col.owner = col_comments.owner and col.table_name = col_comments.table_name and col.column_name = col_comments.column_name where col.table_name = '{0}' and col.owner='{1}' order by col.column_name",
			table.Name?.Replace("'", "''"), table.Schema?.Replace("'", "''"));		
		
		// Ordinals 0 and 1 match the NAME and COMMENT columns in the select list above; changing
		// the query order requires changing these.
		return ReadColumnComments(reader, sql, 0, 1, cancellationToken);
	}
}
