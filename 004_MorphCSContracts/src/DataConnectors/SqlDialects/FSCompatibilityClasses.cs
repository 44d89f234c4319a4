/*
 * Defines three SQL dialects and a helper that prepares bulk-insert metadata. Each dialect
 * constructor fills type-name sets that classify database column types. The overrides declare
 * which features the dialect supports, how it writes literals, quotes names and maps abstract
 * column types to DDL text. Each dialect also assembles SELECT text from a SqlQueryModel by
 * joining clause builders inherited from SqlDialectBase. InsertCommandData matches a Dataset's
 * fields to target table columns, either by name or through explicit name pairs. It then stores
 * the quoted table name and quoted column list for a single insert request.
 */
namespace Morph.CSContracts.DataConnectors.SqlDialects
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.AdvancedDataTypes;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Parameters;
	using Morph.CSContracts.Queries;
	using Morph.CSContracts.Util;
	using Morph.CSContracts.Util.PhysicalModel;
	using Morph.DataServices;
	using Morph.FSContracts;

	#region 0013-04. Db2ForIDialect._.cs
	
	/// <summary>
	/// Extends Db2Dialect and changes its type sets, default column types, offered data types and
	/// truncate command.
	/// </summary>
	[DisplayName("DB2 for i (AS/400)")]
	public class Db2ForIDialect : Db2Dialect
	{
		/// <summary>
		/// The Db2Dialect constructor runs before this body, so the inherited sets already exist
		/// and these calls only add to them.
		/// </summary>
		public Db2ForIDialect()
		{
			NumberTypes.Add("NUMERIC");
			
			TextTypes.Add("VARGRAPHIC");
			TextTypes.Add("NVARCHAR");
			TextTypes.Add("VARBINARY");
			
			// The inherited SystemSchemas is replaced by an empty set, so this dialect treats no
			// schema as a system schema.
			SystemSchemas = new HashSet<string>();
		}

		/// <summary>
		/// Numbers default to DOUBLE, dates to DATE, and every other column type falls through to
		/// NVARCHAR(255).
		/// </summary>
		public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
		{
			switch (columnType)
			{
				case ColumnType.Number:
					return DataTypeDefinition.Create(this, "DOUBLE");
				case ColumnType.Date:
					return DataTypeDefinition.Create(this, "DATE");
				default:
					return DataTypeDefinition.CreateWithIntParameter(this, "NVARCHAR", 255);
			}
		}
		
		/// <summary>
		/// Returns a fresh array with this dialect's own list of offered types; none of the
		/// inherited list is reused.
		/// </summary>
		protected override DataType[] _GetDataTypes()
		{
    	    return    new DataType[] {
    	    DataType.CreateWithLength("BLOB", 1048576, 1048576),
    	    DataType.CreateWithLength("CHAR", 1, 32765),
    	    DataType.CreateWithLength("CHARACTER", 255, 32739),
    	    DataType.CreateWithLength("GRAPHIC", 1, 16382),
    	    DataType.CreateWithLength("GRAPHIC VARYING", 255, 16369),
    	    DataType.CreateWithLength("VARGRAPHIC", 1, 16382),
    	    DataType.CreateWithLength("NVARCHAR", 255, 16369),
    	    DataType.CreateWithLength("VARBINARY", 1048576, 1048576),
    	    new DataType("SMALLINT"),
    	    new DataType("INTEGER"),
    	    new DataType("BIGINT"),
    	    DataType.CreateWithPrecisionAndScale("DECIMAL", 5, 0, 63, 63),
    	    DataType.CreateWithPrecisionAndScale("NUMERIC", 5, 0, 63, 63),
    	    new DataType("REAL"),
    	    new DataType("DOUBLE"),
    	    new DataType("DATE"),
    	    DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12),
    	    new DataType("TIME")
    	    };
		}

		public override string GenerateTruncateTableCommand(DbTable table)
		{
			return string.Format("EXEC sp_executeSQL N'TRUNCATE TABLE {0}'", WrapDbTableName(table));
		}
	}
	
	#endregion

	#region 0031-21. GenericSqlDialect._.cs

	/// <summary>
	/// A standards-oriented dialect that uses double-quoted identifiers, TRUE/FALSE literals and a
	/// backslash LIKE escape, and expresses row limits by wrapping the query.
	/// </summary>
	[DisplayName("SQL:2003")]
	public class GenericSqlDialect : SqlDialectBase
	{
		/// <summary>
		/// Assigns new sets instead of adding to inherited ones, so only the names listed here
		/// count as number, date, timestamp or text types.
		/// </summary>
		public GenericSqlDialect()
		{
			NumberTypes = new HashSet<string>()
			{
				"NUMERIC",
				"DECIMAL",
				"DEC",
				"INTEGER",
				"SMALLINT",
				"INT",
				"BIGINT",
				"FLOAT",
				"REAL",
				"DOUBLE",
				"DOUBLE PRECISION",
				"TINYINT"
			};

			DateTypes = new HashSet<string>()
			{
				"DATE"
			};

			TimestampTypes = new HashSet<string>()
			{
				"TIMESTAMP",
				"DATETIME"
			};

			TextTypes = new HashSet<string>()
			{
				"CHARACTER VARYING",
				"VARCHAR"
			};

			SystemSchemas = new HashSet<string>()
			{
				"INFORMATION_SCHEMA"
			};
		}

		public override bool IsCreateTableIfNotExistsSupported { get { return false; } }
		public override bool IsDropTableIfExistsSupported { get { return false; } }
		/// <summary>
		/// Reports false, which matches GenerateTruncateTableCommand throwing for this dialect.
		/// </summary>
		public override bool IsTruncateSupported { get { return false; } }
		public override bool IsDateTimeKeywordsSupported { get { return true; } }
		public override bool IsDateTimeKeywordsRequired { get { return true; } }
		public override bool IsNullAllowedInMatching { get { return true; } }
		
		public override string TrueLiteral { get { return "TRUE"; } }
		public override string FalseLiteral { get { return "FALSE"; } }
		public override string LikeEscapeSymbol { get { return "\\"; } }
		
		public override string TempTableKeyword { get { return Dialects.TempTableKeyword_GlobalChar; } }
		
		public override bool IsNotNullColumnConstraintSupported { get { return true; } }
		public override bool IsUniqueColumnConstraintSupported { get { return true; } }
		
		public override bool IsTransactionAbortedByError { get { return false; } }
		public override bool IsRollbackToSavepointSupported { get { return true; } }
		
		public override string WrapName(string name)
		{
			return WrapNameWith(name, true, "\"", null);
		}
		
		/// <summary>
		/// Without a limit this produces a plain SELECT … FROM … WHERE … GROUP BY … HAVING … ORDER
		/// BY chain. With a limit, the same chain starts with "SELECT * FROM " plus the select
		/// columns, and then becomes the derived table of an outer SELECT. The outer SELECT lists
		/// the result column names and filters on the limit text.
		/// </summary>
		protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
		{
			var sql = string.Empty;
			// GetRowsLimit returning null is what chooses the plain path. Otherwise its text is
			// used as the condition of the outer WHERE.
			var limit = GetRowsLimit(model, parameters);

			if (limit != null)
			{
				sql += "SELECT * FROM ";
				// This inner ORDER BY is built from the same columns as the outer ORDER BY, in the
				// same order. It is passed into GetSelectColumns so the select list can use
				// it.
				var innerOrderByClause = " ORDER BY " + GetOrderByColumns(model);
				sql += GetSelectColumns(model, innerOrderByClause);
			}
			else
			{
				sql += GetSelect(model);
				sql += GetSelectColumns(model);
			}
			
			sql += GetFrom(model);
			sql += GetWhere(model, parameters, insertParameters);
			sql += GetGroupBy(model);
			sql += GetHaving(model, parameters, insertParameters);
			sql += GetOrderByColumns(model);
			
			if (limit != null)
			{
				var columnNames = string.Join(", ", GetColumnNamesForResult(model));
				// GetSelect supplies the outer SELECT keyword. The outer column list comes from
				// GetColumnNamesForResult, so it uses the names the inner query exposes: column
				// names for columns and expression names for expressions.
				sql = GetSelect(model) + " " + columnNames + " FROM (" + sql + ") WHERE " + limit;
			}

			return sql;
		}
		
		/// <summary>
		/// Builds the wrapped names of the select items in model order. Items that are neither
		/// Column nor Expression add nothing.
		/// </summary>
		protected string[] GetColumnNamesForResult(SqlQueryModel model)
		{
			var selectColumnNames = new List<string>();

			foreach (var item in model.SelectItems)
			{
				switch (item.Type)
				{
					case SqlSelectItemType.Column:
						selectColumnNames.Add(item.Name);
						break;
					
					case SqlSelectItemType.Expression:
						// Expression items are stored by key, and the name that appears in the
						// result is the expression's own Name, which may differ from the key.
						var expression = model.Expressions.FindByKey(item.Name);

						if (expression == null)
						{
							// A select item that points to a missing expression is treated as a
							// broken model and stops SQL generation.
							throw new Exception(string.Format("Expressions.FindByKey(\"{0}\"): expression not found", item.Name));
						}

						selectColumnNames.Add(expression.Name);
						break;
				}
			}
			
			// Every name goes through WrapName, so each is quoted with double quotes in the same
			// way as elsewhere in this dialect.
			return selectColumnNames.ConvertAll(x => WrapName(x)).ToArray();
		}

		public override DbColumnType GetColumnType(string columnTypeName, string columnSize)
		{
			// Upper-casing first lets the checks below match names in any case. The original
			// casing is not passed to the base method either.
			columnTypeName = columnTypeName.ToUpper();
			
			// The checks run in order. "varchar(20)" and "CHARACTER VARYING" contain CHAR and
			// become Text. "TIMESTAMP(6)" becomes DateTime and "DECIMAL(10,2)" becomes Number.
			// Anything else goes to the base classification.
			if (columnTypeName.Contains("CHAR")) { return DbColumnType.Text; }
			if (columnTypeName.StartsWith("TIMESTAMP")) { return DbColumnType.DateTime;  }
			if (columnTypeName.StartsWith("DECIMAL")) { return DbColumnType.Number; }

			return base.GetColumnType(columnTypeName, columnSize);
		}

		public override void ValidateQuotedIdentifier(string identifier)
		{
			// Quoted identifiers use double quotes, and a dot is not allowed, so a single quoted
			// identifier cannot carry a schema-qualified name.
			ValidationUtil.EnsureQuotedIdentifier(identifier, "\"", allowDot: false);
		}

        /// <summary>
        /// Same defaults as the DB2 for i dialect, except that the text fallback is VARCHAR(255).
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
		{
			switch (columnType)
			{
				case ColumnType.Number:
					return DataTypeDefinition.Create(this, "DOUBLE");
				case ColumnType.Date:
					return DataTypeDefinition.Create(this, "DATE");
				default:
					return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
			}
		}
		
		protected override DataType[] _GetDataTypes()
		{
			return new DataType[]{
            DataType.CreateWithLength("CHAR", 1, 65535),
            DataType.CreateWithLength("CHAR", 1, 65535),
            DataType.CreateWithLength("VARCHAR", 255, int.MaxValue),
            DataType.CreateWithLength("NVARCHAR", 255, int.MaxValue),
            DataType.CreateWithLength("CHARACTER VARYING", 65535, int.MaxValue),
            DataType.CreateWithLength("CHARACTER", 65535, int.MaxValue),
            DataType.CreateWithPrecisionAndScale("NUMERIC", 38, 0, 1024, 1024),
            DataType.CreateWithPrecisionAndScale("DECIMAL", 38, 0, 1024, 1024),
            new DataType("INTEGER"),
            new DataType("INT"),
            new DataType("BIGINT"),
            DataType.CreateWithPrecision("FLOAT", 24, 255),
            new DataType("REAL"),
            new DataType("DOUBLE"),
            new DataType("BOOLEAN"),
            new DataType("DATE"),
            DataType.CreateWithFractionalSeconds("TIME", 0, 12),
            DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12)
            };
		}
		
		/// <summary>
		/// Maps abstract column types to DDL text. For example, DECIMAL with precision 10 and scale
		/// 2 gives "DECIMAL(10, 2)". Precision 10 with no scale gives "DECIMAL(10)". A null
		/// precision gives bare "DECIMAL" even if a scale is passed.
		/// </summary>
		protected override string _GetExtendedColumnType
			(
				DbColumnTypeExtended columnType,
				int? charMaxLength = null,
				int? precision = null,
				int? scale = null,
				int? datetimePrecision = null
			)
		{
			switch (columnType)
			{
				case DbColumnTypeExtended.INT: return "INT";
				case DbColumnTypeExtended.BIGINT: return "BIGINT";
				
				case DbColumnTypeExtended.DECIMAL:
				if (precision == null) return "DECIMAL";
				if (scale == null) return "DECIMAL(" + precision.Value.ToString() + ")";
				return "DECIMAL(" + precision.Value.ToString() + ", " + scale.Value.ToString() + ")";
				
				case DbColumnTypeExtended.REAL: return "REAL";
				case DbColumnTypeExtended.DOUBLE_PRECISION: return "DOUBLE";
				
				// The CHAR, VARCHAR and NVARCHAR branches read charMaxLength.Value, so calling
				// them with a null length throws InvalidOperationException.
				case DbColumnTypeExtended.CHAR: return "CHAR(" + charMaxLength.Value.ToString() + ")";
				case DbColumnTypeExtended.VARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
				case DbColumnTypeExtended.NVARCHAR: return "NVARCHAR(" + charMaxLength.Value.ToString() + ")";

				case DbColumnTypeExtended.DATE: return "DATE";
				
				// Both DATETIME variants become TIMESTAMP. A precision of 3, for example, gives
				// "TIMESTAMP(3)".
				case DbColumnTypeExtended.DATETIME:
				case DbColumnTypeExtended.DATETIME_SECONDARY:
				
				if (datetimePrecision == null) return "TIMESTAMP";
				return "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")";
				
				case DbColumnTypeExtended.BOOLEAN: return "BOOLEAN";

				default:
				throw new NotImplementedException("DbColumnTypeExtended." + columnType.ToString() + " is not defined for the current dialect yet");
			}
		}

		public override string GenerateTruncateTableCommand(DbTable table)
		{
			throw new NotSupportedException("Generic SQL dialect does not support \"TRUNCATE TABLE\" command");
		}
	}
	
	#endregion

	#region 0035-23. HiveDialect._.cs

	/// <summary>
	/// A Hive dialect with no transactions, savepoints, NOT NULL or UNIQUE constraints. It uses
	/// lower-case boolean literals and a trailing limit clause.
	/// </summary>
	[DisplayName("Hive SQL")]
	public class HiveDialect : SqlDialectBase
	{
		public HiveDialect()
		{
			NumberTypes = new HashSet<string>()
			{
				"TINYINT",
				"BIGINT",
				"INT",
				"INTEGER",
				"FLOAT",
				"DOUBLE PRECISION",
				"DECIMAL"
			};

			DateTypes = new HashSet<string>()
			{
				"DATE"
			};

			TimestampTypes = new HashSet<string>()
			{
				"TIMESTAMP"
			};

			TextTypes = new HashSet<string>()
			{
				"CHAR",
				"VARCHAR",
				"STRING"
			};

			// The system schema name is lower case here, unlike the upper-case INFORMATION_SCHEMA
			// in the generic dialect.
			SystemSchemas = new HashSet<string>()
			{
				"information_schema"
			};
		}
		
		public override bool IsCreateTableIfNotExistsSupported { get { return true; } }
		public override bool IsDropTableIfExistsSupported { get { return true; } }
		public override bool IsTruncateSupported { get { return true; } }
		public override bool IsDateTimeKeywordsSupported { get { return true; } }
		public override bool IsDateTimeKeywordsRequired { get { return false; } }
		public override bool IsNullAllowedInMatching { get { return true; } }

		public override string TrueLiteral { get { return "true"; } }
		public override string FalseLiteral { get { return "false"; } }
		public override string LikeEscapeSymbol { get { return null; /*NB: this dialect requires all backslashes "\" in user strings be validated and blocked*/ } }
		
		public override string TempTableKeyword { get { return Dialects.TempTableKeyword_GlobalChar; } }
		
		public override bool IsNotNullColumnConstraintSupported { get { return false; } }
		public override bool IsUniqueColumnConstraintSupported { get { return false; } }
		
		/// <summary>
		/// Transactions and savepoints are both reported as unsupported, and
		/// IsTransactionAbortedByError is false.
		/// </summary>
		public override bool IsTransactionsSupported { get { return false; } }
		public override bool IsTransactionAbortedByError { get { return false; } }
		public override bool IsRollbackToSavepointSupported { get { return false; } }
		
		public override string WrapName(string name)
		{
			//NB: name is parsed differently when wrapped with backquotes
			return name;
		}
		
        /// <summary>
        /// When escapeQuotes is true, each StringUtil.SINGLE_QUOTE_ESCAPE sequence is replaced by
        /// two single quotes. The text is then wrapped with InQuotes. With escapeQuotes false the
        /// text is wrapped unchanged, so the caller must already have escaped it.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
		{
			if (escapeQuotes) text = text.Replace(StringUtil.SINGLE_QUOTE_ESCAPE, "''");
			return text.InQuotes();
		}

		/// <summary>
		/// TO_DATE keeps only the date part, so any time of day is dropped.
		/// </summary>
		public override string CastDateTimeWithTruncation(string expression)
		{
			return "TO_DATE(" + expression + ")";
		}
		
        /// <summary>
        /// Adds 43200 seconds (12 hours) before dropping the time. For example, 13:00 moves to
        /// 01:00 the next day and becomes that next date, while 11:00 moves to 23:00 and keeps its
        /// own date.
        /// </summary>
        public override string CastDateTimeWithRounding(string expression)
		{
			return "TO_DATE(FROM_UNIXTIME(UNIX_TIMESTAMP(" + expression + ") + 43200))";
		}

		/// <summary>
		/// Unlike the generic dialect, the limit is a clause appended after ORDER BY, so no
		/// wrapping subquery is needed.
		/// </summary>
		protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
		{
			return GetSelect(model) +
					GetSelectColumns(model) +
					GetFrom(model) +
					GetWhere(model, parameters, insertParameters) +
					GetGroupBy(model) +
					GetHaving(model, parameters, insertParameters) +
					GetOrderByColumns(model) +
					GetLimit(model, parameters);
		}
		
		public override void ValidateQuotedIdentifier(string identifier)
		{
			//NB: otherwise, "select * from `default.test`" will not work, because it will be translated into "select * from `default`.`test`"
			ValidationUtil.EnsureQuotedIdentifier(identifier, "`", allowDot: true, restrictedCharacters: new char[] { '.', ':', '`' });
		}

        /// <summary>
        /// Numbers default to DOUBLE PRECISION, one of this dialect's number type names, rather
        /// than DOUBLE.
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
		{
			switch (columnType)
			{
				case ColumnType.Number:
					return DataTypeDefinition.Create(this, "DOUBLE PRECISION");
				case ColumnType.Date:
					return DataTypeDefinition.Create(this, "DATE");
				default:
					return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
			}
		}
		
		protected override DataType[] _GetDataTypes()
		{
			return new DataType[] {
			new DataType("BINARY"),
			DataType.CreateWithLength("CHAR", 1, 255),
			new DataType("STRING"),
			DataType.CreateWithLength("VARCHAR", 255, 65535),
			new DataType("INT"),
			new DataType("TINYINT"),
			new DataType("INTEGER"),
			new DataType("BIGINT"),
			DataType.CreateWithPrecisionAndScale("DECIMAL", 10, 0, 38, 38),
			new DataType("FLOAT"),
			new DataType("DOUBLE PRECISION"),
			new DataType("BOOLEAN"),
			new DataType("DATE"),
			DataType.CreateWithFractionalSeconds("TIMESTAMP", 9, 9)
			};
		}
		
		/// <summary>
		/// REAL becomes FLOAT and NVARCHAR shares the VARCHAR branch, because this dialect's type
		/// list has no REAL or NVARCHAR entries.
		/// </summary>
		protected override string _GetExtendedColumnType
			(
				DbColumnTypeExtended columnType,
				int? charMaxLength = null,
				int? precision = null,
				int? scale = null,
				int? datetimePrecision = null
			)
		{
			switch (columnType)
			{
				case DbColumnTypeExtended.INT: return "INT";
				case DbColumnTypeExtended.BIGINT: return "BIGINT";

				case DbColumnTypeExtended.DECIMAL:
				if (precision == null) return "DECIMAL";
				if (scale == null) return "DECIMAL(" + precision.Value.ToString() + ")";
				return "DECIMAL(" + precision.Value.ToString() + ", " + scale.Value.ToString() + ")";

				case DbColumnTypeExtended.REAL: return "FLOAT";
				case DbColumnTypeExtended.DOUBLE_PRECISION: return "DOUBLE PRECISION";
				
				case DbColumnTypeExtended.CHAR: return "CHAR(" + charMaxLength.Value.ToString() + ")";
				case DbColumnTypeExtended.VARCHAR:
				case DbColumnTypeExtended.NVARCHAR: return "VARCHAR(" + charMaxLength.Value.ToString() + ")";

				case DbColumnTypeExtended.DATE: return "DATE";
				
				// Only DATETIME is handled here, so DATETIME_SECONDARY reaches the default branch
				// and throws. Passing any datetime precision is rejected rather than silently
				// ignored.
				case DbColumnTypeExtended.DATETIME:
				if (datetimePrecision != null) throw new Exception("This dialect does not support specifying date/time precision");
				return "TIMESTAMP";

				case DbColumnTypeExtended.BOOLEAN: return "BOOLEAN";

				default:
				throw new NotImplementedException("DbColumnTypeExtended." + columnType.ToString() + " is not defined for the current dialect yet");
			}
		}
	}

	#endregion

	#region 0038-23. InsertCommandData._.cs

	/// <summary>
	/// Represents the processed data about the request to INSERT the Morph.FSContracts.Dataset into the SQL DBMS.
	/// </summary>
	/// <remarks>
	/// NB: this class is not static, because simultaneous requests to insert to the same table could arrive on the
	/// server side, but their Morph.FSContracts.Dataset could have different set of Fields, so the INSERT BULK commands
	/// would have different column names and count, thus it is unsafe to store such data statically and share between
	/// threads
	/// </remarks>
	public class InsertCommandData
	{
		/// <summary>
		/// Every field is set only in the private constructor, so an instance stays fixed once a
		/// factory has built it.
		/// </summary>
		public readonly DbTable TargetTable;
		/// <summary>
		/// Order matters: QuotedColumnList follows this order, and each entry's Index points into
		/// the Dataset's Fields array.
		/// </summary>
		public readonly Column[] ColumnList;
		public readonly string QuotedTableName;
		public readonly string QuotedColumnList;
		public readonly Dataset Dataset;
		public readonly SqlDialectBase SqlDialect;
		
		/// <summary>
		/// Pairs a dataset field with its target column. Index is the field's position in the
		/// dataset, and Type is taken from the column, not the field.
		/// </summary>
		public struct Column
		{
			public string FieldName;
			public string DbColumnName;
			public int Index;
			public DbColumnType Type;
			
			public Column(string fieldName, int fieldIndex, DbColumn dbColumn)
			{
				FieldName = fieldName;
				Index = fieldIndex;
				DbColumnName = dbColumn.Name;
				Type = dbColumn.DataType;
			}
		}

		/// <summary>
		/// Reached only through the two factory methods. For the generic dialect, columns qty and
		/// name become a comma-separated list of double-quoted names. Hive's WrapName leaves the
		/// list as "qty, name".
		/// </summary>
		private InsertCommandData(Dataset dataset, SqlDialectBase dialect, DbTable targetTable, Column[] columnList)
		{
			if (dataset == null)
			{
				throw new ArgumentNullException("dataset");
			}

			if (dialect == null)
			{
				throw new ArgumentNullException("dialect");
			}
			
			if (targetTable == null)
			{
				throw new ArgumentNullException("targetTable");
			}

			if (columnList == null)
			{
				throw new ArgumentNullException("columnList");
			}

			Dataset = dataset;
			SqlDialect = dialect;
			
			TargetTable = targetTable;
			QuotedTableName = dialect.WrapDbTableName(TargetTable);
			
			ColumnList = columnList;
			QuotedColumnList = string.Join(", ", ColumnList.Select((column) => column.DbColumnName)
												.Select((name) => SqlDialect.WrapName(name)));
		}

		//key: field name
		//value: field index in dataset
		private static Dictionary<string, int> _GetFieldNameIndexes(Dataset dataset)
		{
			// Field Id at position 0 and Name at position 1 give {Id: 0, Name: 1}. Dictionary.Add
			// throws ArgumentException if two fields share a name, and the default string comparer
			// is case-sensitive.
			var fieldsIndexes = new Dictionary<string, int>();
			
			for (var i = 0; i < dataset.Fields.Length; i++)
			{
				fieldsIndexes.Add(dataset.Fields[i].Name, i);
			}
			
			return fieldsIndexes;
		}

		/// <summary>
		/// dialect and targetTable are not checked here; the constructor rejects them if null.
		/// </summary>
		public static InsertCommandData CreateWithAutomaticMapping(Dataset dataset, SqlDialectBase dialect, DbTable targetTable, IList<DbColumn> dbTableColumns)
		{
			if (dataset == null)
			{
				throw new ArgumentNullException("dataset");
			}

			if (dbTableColumns == null)
			{
				throw new ArgumentNullException("dbTableColumns");
			}

			var fieldsIndexes = _GetFieldNameIndexes(dataset);
			// Every dataset field name is used to look up a column, with strict set to true.
			var columnsToFieldsMap = DatabaseUtil.GetRequiredDbColumns(dbTableColumns, fieldsIndexes.Keys, strict: true);

			// Builds one Column per dataset field. The indexer throws KeyNotFoundException if the
			// returned map has no entry for a field.
			var columnList = fieldsIndexes.Select(fieldIndex =>
				new Column(fieldIndex.Key, fieldIndex.Value, columnsToFieldsMap[fieldIndex.Key])
				).ToArray();

			return new InsertCommandData(dataset, dialect, targetTable, columnList);
		}
		
		/// <summary>
		/// Name1 of each pair is a dataset field and Name2 is a table column. The resulting columns
		/// follow the order of the pairs, not the dataset's field order.
		/// </summary>
		public static InsertCommandData CreateWithExplicitMapping(Dataset dataset, SqlDialectBase dialect, DbTable targetTable, IList<DbColumn> dbTableColumns, NamePairCollection columnMappings)
		{
			if (dataset == null) throw new ArgumentNullException("dataset");
			if (dbTableColumns == null) throw new ArgumentNullException("dbTableColumns");
			if (columnMappings == null) throw new ArgumentNullException("columnMappings");

			if (columnMappings.Count == 0)
			{
				throw new ArgumentException("BulkInsert requires at least one column to be mapped", "columnMappings");
			}

			// Checks that each mapped field exists before any Column is built, so an unknown field
			// causes one error that lists every missing name.
			var fieldsIndexes = _GetFieldNameIndexes(dataset, columnMappings.Names1);
			// Strict is false here, unlike in automatic mapping.
			var columnsToFieldsMap = DatabaseUtil.GetRequiredDbColumns(dbTableColumns, columnMappings.Names2, false);
			
			// If field Qty sits at index 2 and is mapped to column quantity, the entry becomes
			// Column("Qty", 2, the quantity column).
			var columnList = columnMappings.Select(mapping =>
				new Column(mapping.Name1, fieldsIndexes[mapping.Name1], columnsToFieldsMap[mapping.Name2])).ToArray();
			
			return new InsertCommandData(dataset, dialect, targetTable, columnList);
		}
		
		/// <summary>
		/// Returns indexes only for the requested names. ToDictionary throws ArgumentException if
		/// the same field name is requested twice.
		/// </summary>
		private static Dictionary<string, int> _GetFieldNameIndexes(Dataset dataset, IEnumerable<string> fieldNames)
		{
			var fieldsIndexes = _GetFieldNameIndexes(dataset);
			// Except is lazy and set-based, so each missing name is reported once. It is
			// enumerated again when the error message is built.
			var nonExistentFields = fieldNames.Except(fieldsIndexes.Keys);
			
			if (nonExistentFields.Any())
			{
				throw new Exception(string.Format("Dataset does not contain fields: {0}",
					string.Join(", ", nonExistentFields.Select(StringUtil.InBrackets))
					));
			}

			return fieldNames.ToDictionary((name) => name, (name) => fieldsIndexes[name]);
		}
	}
	
	#endregion
	
}
