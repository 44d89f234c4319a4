using System;
using System.Data;
using System.Data.Common;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Database
{
	/// <summary>
	/// Represents a database column comment.
	/// </summary>
	public struct DbColumnComment
	{
		/// <summary>
		/// Name of the column the comment belongs to.
		/// </summary>
		public string ColumnName;

		/// <summary>
		/// Contents of the comment.
		/// </summary>
		public string Comment;

		public DbColumnComment(string columnName, string comment)
		{
			// The column name must be non-empty; the comment may be null or empty.
			StringUtil.EnsureNonEmptyStringArgument(columnName, nameof(columnName));
			ColumnName = columnName;
			Comment = comment;
		}

		/// <summary>
		/// Creates a DbColumnComment from row provided by 
		/// <see cref="DbConnection.GetSchema()"/> functions.
		/// </summary>
		/// <param name="row">Data row that describes a comment.</param>
		/// <param name="nameOrdinal">Index of a property with comment target name.</param>
		/// <param name="commentOrdinal">Index of a property with comment contents.</param>
		public static DbColumnComment FromDataRow(DataRow row, int nameOrdinal, int commentOrdinal)
		{
			// A DBNull comment cell becomes an empty string here, while FromDataReader gives null
			// for the same case.
			return new DbColumnComment(row[nameOrdinal].ToString(), row[commentOrdinal]?.ToString() ?? string.Empty);
		}

		/// <summary>
		/// Creates a DbColumnComment from row provided by 
		/// <see cref="DbConnection.GetSchema()"/> functions.
		/// </summary>
		/// <param name="reader">Data row that describes a comment.</param>
		/// <param name="dialect">SQL Dialect of schema provider.</param>
		/// <param name="nameOrdinal">Index of a property with comment target name.</param>
		/// <param name="commentOrdinal">Index of a property with comment contents.</param>
		public static DbColumnComment FromDataReader(DbDataReader reader, ISqlDialect dialect, int nameOrdinal, int commentOrdinal)
		{
			// A DBNull comment gives a null Comment; a DBNull name makes GetString throw.
			string comment = !reader.IsDBNull(commentOrdinal) ? reader.GetString(commentOrdinal) : null;
			return new DbColumnComment(reader.GetString(nameOrdinal), comment);
		}
	}
}
