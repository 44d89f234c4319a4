/*
 * Describes the Denodo SQL dialect to SqlDialectBase. The constructor fills the sets that group
 * type names, and the property overrides report capabilities, literals and keywords. Five
 * capability getters and two methods throw NotImplementedException instead of answering, so only
 * the remaining paths can be used. _GenerateSql assembles a SELECT in the same clause order as the
 * DB2 dialects but takes its row limit from the base GetLimit builder. GetTableColumnDefaultType
 * maps generic column kinds, while the type catalogue from _GetDataTypes is empty.
 */
using System;
using System.Collections.Generic;

using Morph.CSContracts.Queries;
using Morph.DataServices;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    [DisplayName("Denodo")]
	public class DenodoDialect : SqlDialectBase
	{
		//---------------------------------------------------------------
		public DenodoDialect()
		{
			// BOOL is grouped with the number types, INSTANT with the timestamps, and VARCHAR is
			// the only text type. Lookups are case-sensitive, as with any HashSet<string> built
			// without a comparer.
			NumberTypes = new HashSet<string>(new[] { "INT", "DOUBLE", "DECIMAL", "LONG", "BOOL" });
			DateTypes = new HashSet<string>(new[] { "DATE" });
			TimestampTypes = new HashSet<string>(new[] { "TIMESTAMP", "INSTANT" });
			TextTypes = new HashSet<string>(new[] { "VARCHAR" });
		}


		//-------------------------------------------------------------------
		public override bool IsCreateTableIfNotExistsSupported
		{
			// IF NOT EXISTS, IF EXISTS and TRUNCATE are all reported as unavailable here, unlike
			// DB2, where TRUNCATE is available.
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
			get { return false; }
		}


		//-------------------------------------------------------------------
        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }


        //-------------------------------------------------------------------
        public override string TrueLiteral
		{
			// Booleans are written as 1 and 0.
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
			// The verbatim string holds a single backslash.
			get { return @"\"; }
		}


		//---------------------------------------------------------------
		public override string TempTableKeyword
		{
			// The keyword returned for temporary tables is TABLESPACE.
			get { return "TABLESPACE"; }
		}


		//-------------------------------------------------------------------
		public override bool IsNotNullColumnConstraintSupported
		{
			// This getter and the four after it throw NotImplementedException when read instead of
			// returning true or false. Any code path that reads them fails for this dialect.
			get { throw new NotImplementedException("NOT NULL column constraint is not implemented for Denodo."); }
		}


		//-------------------------------------------------------------------
		public override bool IsUniqueColumnConstraintSupported
		{
			get { throw new NotImplementedException("UNIQUE column constraint is not implemented for Denodo."); }
		}


		//-------------------------------------------------------------------
		public override bool IsTransactionAbortedByError
		{
			get { throw new NotImplementedException("Transaction error handling is not implemented for Denodo."); }
		}

		
		//-------------------------------------------------------------------
		public override bool IsRollbackToSavepointSupported
		{
			get { throw new NotImplementedException("Rollback to savepoint is not implemented for Denodo."); }
		}


		//-------------------------------------------------------------------
		public override bool IsReleaseSavepointSupported
		{
			get { throw new NotImplementedException("Release savepoint is not implemented for Denodo."); }
		}


		//-------------------------------------------------------------------
		public override string WrapName(string name)
		{
			// Quoting matches the DB2 dialects: the base WrapNameWith helper with the double-quote
			// character.
			return WrapNameWith(name, true, "\"", null);
		}


		//------------------------------------------------------------------
		public override string CastDateTimeWithTruncation(string expression)
		{
			// Converts through TOTIMESTAMP with a fixed pattern that has no fractional-second
			// part, e.g. "col" becomes TOTIMESTAMP(col, 'yyyy-MM-dd HH:mm:ss').
			return @"TOTIMESTAMP(" + expression + @", 'yyyy-MM-dd HH:mm:ss')";
		}


		//------------------------------------------------------------------
		public override string CastDateTimeWithRounding(string expression)
		{
			// Unlike truncation, there is no rounding form, so any call throws
			// NotImplementedException.
			throw new NotImplementedException("Casting date/time with rounding is not implemented for Denodo.");
		}


		//-------------------------------------------------------------------
		protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
		{
			var model = modelWrapper.Model;

			// The clause order matches Db2Dialect, and insertParameters again reaches only the
			// WHERE and HAVING builders.
			var sql = GetSelect(model) + GetSelectColumns(model);
			sql += GetFrom(modelWrapper);
			sql += GetWhere(modelWrapper, insertParameters);
			sql += GetGroupBy(model);
			sql += GetHaving(modelWrapper, insertParameters);
			sql += GetOrderByColumns(model);
			// The row limit comes from the base GetLimit builder given the whole wrapper, instead
			// of the FETCH FIRST text used by the DB2 dialects.
			sql += GetLimit(modelWrapper);

			return sql;
		}


		//---------------------------------------------------------------
		public override void ValidateQuotedIdentifier(string identifier)
		{
			// quotes allowed
			StringHelper.ValidateTextOrQuotedTextIdentifier(identifier, "\"", true, false, false, null, null, false, false, 100);
		}


		//------------------------------------------------------------------
		public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
		{
			switch (columnType)
			{
				case ColumnType.Number: return DataTypeDefinition.Create(this, "DOUBLE");  // INT is limited to +-2147483648, DOUBLE has more reasonable precision (17) and range
				// Dates default to TIMESTAMP here, where the DB2 dialects use DATE.
				case ColumnType.Date: return DataTypeDefinition.Create(this, "TIMESTAMP");
				default: return DataTypeDefinition.Create(this, "VARCHAR");  // VARCHAR requires no length and practically has no limit
			}
		}


        //------------------------------------------------------------------
        protected override DataType[] _GetDataTypes()
        {
            // Returns an empty array, so this dialect publishes no entries in its type catalogue.
            return new DataType[0];
        }


        //-------------------------------------------------------------------
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            throw new NotImplementedException("Should implement in future.");
        }
    }
}
