/*
 * Configures the shared SQL generator for IBM DB2. The constructor fills the uppercase native type
 * sets and the system schemas, which include the base SysTablesSchema plus the DB2 catalog
 * schemas. The flag overrides report that IF EXISTS forms of CREATE and DROP are unavailable while
 * TRUNCATE, unique constraints and rollback to savepoints are available. The other overrides
 * supply double-quote wrapping, timestamp casts, FETCH FIRST row limiting and the mapping from
 * generic and extended column types to DB2 type text, including sized forms.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.DataServices;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    [DisplayName("DB2")]
    public class Db2Dialect : SqlDialectBase
    {
        public Db2Dialect()
        {
            // Catalog type names are matched against these entries as written, in uppercase;
            // VARCHAR itself is in none of the sets, and TextTypes lists CHAR VARYING instead.
            NumberTypes = new HashSet<string>() { "INTEGER", "INT", "SMALLINT", "REAL", "NUMERIC", "BIGINT", "FLOAT", "DOUBLE" };
            DateTypes = new HashSet<string>() { "DATE" };
            TimestampTypes = new HashSet<string>() { "TIMESTAMP" };
            TextTypes = new HashSet<string>() { "BLOB", "CLOB", "DBCLOB", "GRAPHIC", "VARGRAPHIC", "CHARACTER", "CHAR VARYING" };

            SystemSchemas = new HashSet<string>() { SysTablesSchema, "NULLID", "SQLJ", "SYSCAT", "SYSFUN", "SYSIBM", "SYSIBMADM", "SYSIBMINTERNAL", "SYSIBMTS", "SYSPUBLIC", "SYSSTAT", "SYSTOOLS" };
        }


        public override bool IsCreateTableIfNotExistsSupported { get { return false; } }

        public override bool IsDropTableIfExistsSupported { get { return false; } }

        public override bool IsTruncateSupported { get { return true; } }

        public override bool IsDateTimeKeywordsSupported { get { return true; } }
        public override bool IsDateTimeKeywordsRequired { get { return false; } }
 

        public override bool IsNullAllowedInMatching { get { return true; } }

        public override string TrueLiteral { get { return "true"; } }

        public override string FalseLiteral { get { return "false"; } }


        public override string LikeEscapeSymbol
        {
            get { return "'"; }
        }

        public override string TempTableKeyword { get { return "GLOBAL TEMPORARY"; } }


        public override bool IsNotNullColumnConstraintSupported { get { return true; } }

        public override bool IsUniqueColumnConstraintSupported { get { return true; } }


        public override bool IsTransactionAbortedByError { get { return false; } }

        public override bool IsRollbackToSavepointSupported { get { return true; } }


        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"", null);
        }


        /// <summary>
        /// Truncation and rounding differ only in the fractional-second precision of the target: 12
        /// digits here and 6 in CastDateTimeWithRounding.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CAST(" + expression + " AS TIMESTAMP(12))";
        }

        public override string CastDateTimeWithRounding(string expression)
        {
            return "CAST(" + expression + " AS TIMESTAMP(6))";
        }


        /// <summary>
        /// Same clause order as BigQueryDialect, but the limit is written as a trailing FETCH FIRST
        /// clause: a limit of 100 appends FETCH FIRST 100 ROWS ONLY, and a null limit adds nothing.
        /// </summary>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            var sql = GetSelect(model);
            sql += GetSelectColumns(model); //selectcols

            sql += GetFrom(model);

            sql += GetWhere(model, parameters, insertParameters);
            sql += GetGroupBy(model);
            sql += GetHaving(model, parameters, insertParameters);

            sql += GetOrderByColumns(model);

            var limit = GetRowsLimit(model, parameters);
            if (limit != null)
                sql += " FETCH FIRST " + limit + " ROWS ONLY";

            return sql;
        }




        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Checks an identifier meant for the double-quote wrapping that WrapName applies.
            identifier.ValidateRichIdentifier("\"", true, false, null, null, false, false, 128);
        }


        /// <summary>
        /// Number defaults to DOUBLE, DateTime to TIMESTAMP, which keeps the time part, and text
        /// and every other kind to VARGRAPHIC(255).
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Number:
                    return DataTypeDefinition.Create(this, "DOUBLE");
                case ColumnType.DateTime:
                    return DataTypeDefinition.Create(this, "TIMESTAMP");
                default: //text and all other
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARGRAPHIC", 255);
            }
        }

        /// <summary>
        /// Sized types get their numeric bounds through the DataType factories; the upper bound for
        /// VARGRAPHIC works out to 127 * 128 = 16256.
        /// </summary>
        protected override DataType[] _GetDataTypes()
        {
            return new DataType[] {
                    DataType.CreateWithLength("BLOB", 1024 * 1024, 1024 * 1024),
                    
                    DataType.CreateWithLength("CHARACTER", 1, 254),
                    DataType.CreateWithLength("CHAR VARYING", 255, 32672),


                    DataType.CreateWithLength("GRAPHIC", 1, 127),
                    DataType.CreateWithLength("VARGRAPHIC", 255, 127 * 128),


                    new DataType ("INTEGER"),
                    new DataType ("SMALLINT"),
                    new DataType ("BIGINT"),
                    DataType.CreateWithPrecisionAndScale ("NUMERIC", 5, 0, 31, 31),

                    new DataType ("REAL"),
                    new DataType ("DOUBLE"),

                    new DataType ("DATE"),
                    DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 12),
                    new DataType ("TIME"),
            };
        }


        /// <summary>
        /// DECIMAL is rendered from what is given: no precision gives NUMERIC, precision 10 gives
        /// NUMERIC(10), precision 10 with scale 2 gives NUMERIC(10,2), and a scale without
        /// precision is dropped. CHAR, VARCHAR and NVARCHAR read charMaxLength.Value, so callers
        /// must supply a length for them.
        /// </summary>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";
                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";
                case DbColumnTypeExtended.DECIMAL:
                    if (!precision.HasValue)
                        return "NUMERIC";

                    if (!scale.HasValue)
                        return "NUMERIC(" + precision.Value.ToString() + ")";

                    return "NUMERIC(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                case DbColumnTypeExtended.REAL:
                    return "REAL";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE";
                case DbColumnTypeExtended.CHAR:
                    return "CHARACTER(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR:
                    return "CHAR VARYING(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR:
                    return "VARGRAPHIC(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                // Both datetime kinds become TIMESTAMP, sized by datetimePrecision rather than
                // precision, so 3 gives TIMESTAMP(3); BOOLEAN and other unlisted kinds fall to the
                // default and throw.
                case DbColumnTypeExtended.DATETIME:
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (datetimePrecision.HasValue)
                        return "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")";

                    return "TIMESTAMP";
                default:
                    throw new NotImplementedException("Unknown DbColumnTypeExtended columnType: " + columnType.ToString() + " - unable to generate column type.");
            }
        }

        /// <summary>
        /// The table name is formatted by the base WrapDbTableName, and IMMEDIATE is appended, the
        /// form DB2 expects for TRUNCATE TABLE.
        /// </summary>
        public override string GenerateTruncateTableCommand(DbTable table)
        {
            return string.Format("TRUNCATE TABLE {0} IMMEDIATE", WrapDbTableName(table));
        }
    }
}
