/*
 * Describes the DB2 SQL dialect to the shared SqlDialectBase machinery. The constructor fills the
 * sets that group column type names and system schemas. The overridden properties report which
 * statements, constraints and savepoint operations the dialect offers and which literals it emits.
 * The methods build DB2-specific SQL text. _GenerateSql assembles a SELECT from base-class clause
 * builders and adds a FETCH FIRST limit, while GetTableColumnDefaultType, _GetDataTypes and
 * _GetExtendedColumnType turn generic column kinds into DB2 type names. Db2ForIDialect derives
 * from this class and keeps every member it does not override.
 */
using System;
using System.Collections.Generic;

using Morph.CSContracts.Queries;
using Morph.DataServices;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("DB2")]
	public class Db2Dialect : SqlDialectBase
	{
		//---------------------------------------------------------------
		public Db2Dialect()
		{
			// These four sets group the DB2 type names into number, date, timestamp and text
			// kinds. A HashSet<string> built without a comparer matches case-sensitively, so a
			// lookup must use the upper-case spelling stored here: "integer" would not match
			// "INTEGER".
			NumberTypes = new HashSet<string>(new[] { "INTEGER", "SMALLINT", "BIGINT", "DECIMAL", "NUMERIC", "FLOAT", "REAL", "DOUBLE" });
			DateTypes = new HashSet<string>(new[] { "DATE" });
			TimestampTypes = new HashSet<string>(new[] { "TIMESTAMP" });
			TextTypes = new HashSet<string>(new[] { "CHAR", "CHARACTER", "VARCHAR", "GRAPHIC", "VARGRAPHIC", "DBCLOB", "CLOB" });

			// Schema names gathered into SystemSchemas; Db2ForIDialect swaps this set for an empty
			// one.
			SystemSchemas = new HashSet<string>(new[] { "QSYS", "QSYS2", "SYSIBM", "SYSTEM", "QGPL", "QDOC", "QSR", "QRCL", "QRECOVERY", "QTEMP", "QSPL", "QUSRVI", "QSPLMAINT" });
		}


		//-------------------------------------------------------------------
		public override bool IsCreateTableIfNotExistsSupported
		{
			// IF NOT EXISTS on CREATE TABLE and IF EXISTS on DROP TABLE are both reported as
			// unavailable. TRUNCATE is reported as available, with its text built by
			// GenerateTruncateTableCommand.
			get { return false; }
		}


		//-------------------------------------------------------------------
		public override bool IsDropTableIfExistsSupported
		{
			get { return false; }
		}


		//-------------------------------------------------------------------
		public override bool IsTruncateSupported
		{
			get { return true; }
		}


		//-------------------------------------------------------------------
        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }


        //-------------------------------------------------------------------
        public override string TrueLiteral
		{
			// Booleans are written as the numeric literals 1 and 0 rather than as TRUE/FALSE
			// keywords.
			get { return "1"; }
		}


		//-------------------------------------------------------------------
		public override string FalseLiteral
		{
			get { return "0"; }
		}


		//-------------------------------------------------------------------
		public override string LikeEscapeSymbol
		{
			// The verbatim string holds a single backslash character.
			get { return @"\"; }
		}


		//---------------------------------------------------------------
		public override string TempTableKeyword
		{
			get { return "GLOBAL TEMPORARY"; }
		}


		//---------------------------------------------------------------
		public override string SelectConstantsTable
		{
			get { return "SYSIBM.SYSDUMMY1"; }
		}


		//-------------------------------------------------------------------
		public override bool IsNotNullColumnConstraintSupported
		{
			get { return true; }
		}


		//-------------------------------------------------------------------
		public override bool IsUniqueColumnConstraintSupported
		{
			get { return true; }
		}


		//-------------------------------------------------------------------
		public override bool IsTransactionAbortedByError
		{
			// Reports that an error leaves the transaction usable, and that both rolling back to
			// and releasing a savepoint are available; GenerateSavepointCommand builds the
			// SAVEPOINT text.
			get { return false; }
		}

		
		//-------------------------------------------------------------------
		public override bool IsRollbackToSavepointSupported
		{
			get { return true; }
		}


		//-------------------------------------------------------------------
		public override bool IsReleaseSavepointSupported
		{
			get { return true; }
		}


		//-------------------------------------------------------------------
		public override string WrapName(string name)
		{
			// Names are quoted through the base WrapNameWith helper, with the double-quote
			// character passed as its quote text.
			return WrapNameWith(name, true, "\"", null);
		}


		//------------------------------------------------------------------
		public override string CastDateTimeWithTruncation(string expression)
		{
			// Drops fractional seconds by casting to a zero-precision timestamp, e.g. "col"
			// becomes CAST(col AS TIMESTAMP(0)).
			return "CAST(" + expression + " AS TIMESTAMP(0))";
		}


		//------------------------------------------------------------------
		public override string CastDateTimeWithRounding(string expression)
		{
			// Emits the same CAST text as CastDateTimeWithTruncation, so how the fraction is
			// dropped depends only on how the database performs that cast.
			return "CAST(" + expression + " AS TIMESTAMP(0))";
		}


		//-------------------------------------------------------------------
		protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
		{
			var model = modelWrapper.Model;

			// Clauses are appended in SQL order: SELECT, columns, FROM, WHERE, GROUP BY, HAVING,
			// ORDER BY. Each comes from a base-class builder, and insertParameters reaches only
			// the WHERE and HAVING builders.
			var sql = GetSelect(model);
			sql += GetSelectColumns(model);
			sql += GetFrom(modelWrapper);
			sql += GetWhere(modelWrapper, insertParameters);
			sql += GetGroupBy(model);
			sql += GetHaving(modelWrapper, insertParameters);
			sql += GetOrderByColumns(model);

			// When GetRowsLimit returns null, nothing is added. Otherwise its text goes in as-is
			// after ORDER BY, so "10" ends the statement with " FETCH FIRST 10 ROWS ONLY".
			string? rowsLimit = modelWrapper.GetRowsLimit();
			if (rowsLimit != null)
			{
				sql += @" FETCH FIRST " + rowsLimit + @" ROWS ONLY";
			}

			return sql;
		}


		//---------------------------------------------------------------
		public override void ValidateQuotedIdentifier(string identifier)
		{
			// quotes allowed
			StringHelper.ValidateTextOrQuotedTextIdentifier(identifier, "\"", true, false, false, null, null, false, false, 128);
		}


		//------------------------------------------------------------------
		public override string GenerateTruncateTableCommand(DbTable table)
		{
			// Db2ForIDialect overrides this with DELETE FROM. DB2 requires IMMEDIATE.
			return String.Format("TRUNCATE TABLE {0} IMMEDIATE", WrapDbTableName(table));
		}


		//------------------------------------------------------------------
		public override string GenerateSavepointCommand(string savepointName)
		{
			// The name is concatenated without going through WrapName, e.g. "sp1" gives SAVEPOINT
			// sp1 ON ROLLBACK RETAIN CURSORS.
			return @"SAVEPOINT " + savepointName + @" ON ROLLBACK RETAIN CURSORS";
		}


		//------------------------------------------------------------------
		public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
		{
			// Number maps to DOUBLE and Date to DATE. Every other ColumnType value falls to the
			// default branch and gets VARGRAPHIC built with the integer parameter 255.
			switch (columnType)
			{
				case ColumnType.Number: return DataTypeDefinition.Create(this, "DOUBLE");
				case ColumnType.Date: return DataTypeDefinition.Create(this, "DATE");
				default: return DataTypeDefinition.CreateWithIntParameter(this, "VARGRAPHIC", 255);
			}
		}


		//------------------------------------------------------------------
		protected override DataType[] _GetDataTypes()
		{
			// Types are grouped as character and large-object, integer and decimal, floating
			// point, then date/time, with XML last. XML is not in any of the sets filled by the
			// constructor.
			DataType[] types = { 
				DataType.CreateWithLength("CLOB", 1048576, 1048576),
				DataType.CreateWithLength("CHAR", 1, 254),
				DataType.CreateWithLength("VARCHAR", 255, 32672),
				DataType.CreateWithLength("GRAPHIC", 1, 127),
				DataType.CreateWithLength("VARGRAPHIC", 255, 16336),
	
				new DataType("INTEGER"),
				new DataType("SMALLINT"),
				new DataType("BIGINT"),
				DataType.CreateWithPrecisionAndScale("DECIMAL", 5, 0, 31, 31),
	
				new DataType("REAL"),
				new DataType("DOUBLE"),

				new DataType("DATE"),
				DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12),
                new DataType("XML"),
			};
			return types;
		}


		//-------------------------------------------------------------------
		protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
		{
			switch (columnType)
			{
				case DbColumnTypeExtended.INT:
					return "INTEGER";
				case DbColumnTypeExtended.BIGINT:
					return "BIGINT";
				case DbColumnTypeExtended.DECIMAL:
					// The parenthesised part grows with the values supplied. With no precision the
					// result is "DECIMAL"; precision 10 alone gives "DECIMAL(10)"; precision 10
					// with scale 2 gives "DECIMAL(10, 2)". A scale passed without a precision is
					// ignored.
					if (!precision.HasValue) return "DECIMAL";
					if (!scale.HasValue) return "DECIMAL(" + precision.Value.ToString() + ")";
					return "DECIMAL(" + precision.Value.ToString() + ", " + scale.Value.ToString() + ")";
				case DbColumnTypeExtended.REAL:
					return "REAL";
				case DbColumnTypeExtended.DOUBLE_PRECISION:
					return "DOUBLE";

				case DbColumnTypeExtended.CHAR:
					// The three length-bearing cases read charMaxLength.Value directly, so the
					// caller must supply a length. A null makes Nullable.Value throw
					// InvalidOperationException, e.g. VARCHAR with 50 gives "VARCHAR(50)".
					return "CHAR(" + charMaxLength.Value.ToString() + ")";
				case DbColumnTypeExtended.VARCHAR:
					return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
				// NVARCHAR maps to the graphic type VARGRAPHIC with the same length, while NTEXT
				// maps to CLOB with no length.
				case DbColumnTypeExtended.NVARCHAR:
					return "VARGRAPHIC(" + charMaxLength.Value.ToString() + ")";
				case DbColumnTypeExtended.NTEXT:
					return "CLOB";

				case DbColumnTypeExtended.DATE:
					return "DATE";
				// Both date-time kinds share one mapping. With no precision the result is
				// "TIMESTAMP", and precision 3 gives "TIMESTAMP(3)".
				case DbColumnTypeExtended.DATETIME:
				case DbColumnTypeExtended.DATETIME_SECONDARY:
					if (!datetimePrecision.HasValue) return "TIMESTAMP";
					return "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")";

				default:
					// Any member not listed above throws NotImplementedException, with the member
					// name in the message.
					throw new NotImplementedException("DbColumnTypeExtended type '" + columnType.ToString() + "' is not supported in DB2.");
			}
		}
	}
}
