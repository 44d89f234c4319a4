/*
 * Builds the text of DAX queries. Each nested subclass renders one query form through
 * AsQueryString. Table names are wrapped in single quotes after Escape. EvaluateTable and
 * EvaluateTopnskip both implement ICanLimitOffset, and both turn a paging request into a new
 * EvaluateTopnskip, so a caller can page either one without knowing its concrete type. Custom
 * returns its text untouched.
 */
namespace Morph.DataDrivers.PowerBi.Model
{
	using System;

	public abstract class DaxQuery
	{
		public abstract string AsQueryString();

		protected DaxQuery()
		{
		}

		/// <summary>
		/// Only doubles apostrophes, and null becomes an empty string; backslashes in names are left
		/// unchanged.
		/// </summary>
		private string Escape(string a)
		{
			return a?.Replace("'", "''") ?? string.Empty;
		}

		public class Custom : DaxQuery
		{
			private readonly string query;

			public Custom(string query)
			{
				this.query = query;
			}

			public override string AsQueryString()
			{
				return this.query;
			}
		}

		public class EvaluateInfoColumns : DaxQuery
		{
			public EvaluateInfoColumns()
			{		
			}

			public override string AsQueryString()
			{
				return "EVALUATE (INFO.COLUMNS())";
			}
		}

		public class EvaluateInfoTables : DaxQuery
		{
			public EvaluateInfoTables()
			{
			}

			public override string AsQueryString()
			{
				return "EVALUATE (INFO.TABLES())";
			}
		}

		public class EvaluateRowCount : DaxQuery
		{
			private readonly string tableName;

			public const string RowCountColumnName = "Reserved_EasyMorph_RowCount";

			public EvaluateRowCount(string tableName)
			{
				// A null table name is rejected here. EvaluateTable and EvaluateTopnskip instead
				// let Escape turn a null name into an empty one.
				this.tableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
			}

			public override string AsQueryString()
			{
				// For table O'Hara this renders EVALUATE (ROW (Reserved_EasyMorph_RowCount,
				// COUNTROWS('O''Hara'))), which yields one row whose single column carries the
				// reserved name.
				return $"EVALUATE (ROW ({EvaluateRowCount.RowCountColumnName}, COUNTROWS('{this.Escape(this.tableName)}')))";
			}
		}

		public class EvaluateTable : DaxQuery, DaxQuery.ICanLimitOffset
		{
			private readonly string tableName;

			public EvaluateTable(string tableName)
			{
				this.tableName = tableName;
			}

			public string TableName
			{
				get
				{
					return this.tableName;
				}
			}

			public DaxQuery WithLimitOffset(long offset, long limit)
			{
				// The offset becomes the TOPNSKIP skip count, and the limit becomes its row count.
				return new DaxQuery.EvaluateTopnskip(this.TableName, offset, limit);
			}

			public override string AsQueryString()
			{
				// For table Sales this renders EVALUATE ('Sales').
				return $"{"EVALUATE ('"}{this.Escape(this.TableName)}{"')"}";
			}
		}

		public class EvaluateTopnskip : DaxQuery, DaxQuery.ICanLimitOffset
		{
			private readonly string tableName;

			private readonly long skip;

			private readonly long limit;

			public EvaluateTopnskip(string tableName, long skip, long limit)
			{
				this.tableName = tableName;
				this.skip = skip;
				this.limit = limit;
			}

			public string TableName
			{
				get
				{
					return this.tableName;
				}
			}

			public long Skip
			{
				get
				{
					return this.skip;
				}
			}

			public long Limit
			{
				get
				{
					return this.limit;
				}
			}

			public DaxQuery WithLimitOffset(long offset, long limit)
			{
				// A new query is built from the table name alone, so the existing skip and limit
				// are replaced, not combined.
				return new DaxQuery.EvaluateTopnskip(this.TableName, offset, limit);
			}

			public override string AsQueryString()
			{
				// With limit 100 and skip 200 on table Sales this renders EVALUATE (TOPNSKIP (100,
				// 200, 'Sales')). The limit comes first here, although the constructor takes skip
				// first.
				return $"EVALUATE (TOPNSKIP ({this.Limit}, {this.Skip}, '{this.Escape(this.TableName)}'))";
			}
		}

		public interface ICanLimitOffset
		{
			DaxQuery WithLimitOffset(long offset, long limit);
		}
	}
}
