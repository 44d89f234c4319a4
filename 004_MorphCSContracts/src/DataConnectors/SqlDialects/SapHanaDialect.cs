/*
 * Supplies the SAP HANA SQL rules directly on SqlDialectBase: constant capability flags,
 * upper-case boolean literals, N-prefixed string literals and double-quoted identifiers. The date
 * and timestamp casts are guarded by the length of the value. The constructor fills the type-name
 * sets and a long list of system schema names. SELECT statements are assembled clause by clause.
 * Multi-row inserts are delegated to the shared union-based generator with a FROM DUMMY clause,
 * because a multi-row INSERT is not used here. Column types come from GetTableColumnDefaultType
 * for new table columns and from _GetExtendedColumnType for exact types; the latter throws for
 * CHAR and for any datetime precision.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Diagnostics;
using Morph.CSContracts.Queries;
using Morph.CSContracts.DataConnectors.Providers;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors.CanonicalSchemaOperations;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Validators;
using Morph.CSContracts.Attributes;
using Morph.DataServices;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
    /// <summary>
    /// SQL dialect for SAP HANA
    /// </summary>
    /// 
    [DisplayName("SAP HANA")]
    public class SapHanaDialect : SqlDialectBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public SapHanaDialect()
        {
            // what data types map to certain types
            NumberTypes = new HashSet<string>() { "double", "integer", "int", "bigint", "smallint", "decimal", "float", "double precision" };
            DateTypes = new HashSet<string>() { "date" };
            TimestampTypes = new HashSet<string>() { "timestamp", "seconddate" };
            // These names are all lowercase, while the type names returned further down are
            // uppercase.
            TextTypes = new HashSet<string>() { "nvarchar", "alphanum", "nchar", "varchar", "character", "char", "character varying", "shorttext" };
            // The set uses the default string comparer, which is case-sensitive and exact.
            // Near-duplicate spellings such as SYS_BIC and _SYS_BIC, or _SYS_RT and _SYS_RT_,
            // therefore each need their own entry.
            SystemSchemas = new HashSet<string>()
            {
                "SYS", // https://help.sap.com/saphelp_hanaplatform/helpdata/en/20/1ea8be75191014a73f98a6df360f41/content.htm
                "SYS_BIC",//https://help.sap.com/saphelp_hanaplatform/helpdata/en/20/1ea8b475191014a984508995c618c3/content.htm?frameset=/en/20/fec9077519101496a74898a923b156/frameset.htm
                "_SYS_AFL", 
                "_SYS_AFL_RS_API",
                "_SYS_BI_TMP_",
                "_SYS_DATA_ANONYMIZATION",
                "_SYS_EPM",
                "_SYS_ES_RT_",
                "_SYS_RT_",
                "_SYS_HC",
                "_SYS_XS",
                "_SYS_REPO",
                "_SYS_SR",
                "_SYS_TABLE",
                "_SYS_TABLE_BACKUPS",
                "_SYS_TABLE_BACKUPS_LOB",
                "_SYS_TABLE_LOB",
                "_SYS_SQL_ANALYZER",
                "_SYS_BIC",
                "_SYS_BIC_BINARIES",
                "_SYS_BI",
                "_SYS_BI_CS_",
                "_SYS_BIW",
                "_SYS_BIW_CD_SAP",
                "_SYS_BIW_CE_SAP",
                "_SYS_BIW_LO_SAP",
                "_SYS_BIW_MD_SAP",
                "_SYS_BIW_ST_SAP",
                "_SYS_BIW_TD_SAP",
                "_SYS_BW",
                "_SYS_EVENTS",
                "_SYS_RT"
            };
        }

        /// <summary>
        /// Neither CREATE TABLE IF NOT EXISTS nor DROP TABLE IF EXISTS is reported as supported
        /// here, unlike the Redshift and SQLite dialects.
        /// </summary>
        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return false; }
        }

        public override bool IsDropTableIfExistsSupported
        {
            get { return false; }
        }

        public override bool IsTruncateSupported
        {
            get { return true; }
        }

        public override bool IsDateTimeKeywordsSupported
        {
            get { return true; }
        }

        public override bool IsDateTimeKeywordsRequired
        {
            get { return false; }
        }

        public override bool IsNullAllowedInMatching
        {
            get { return true; }
        }

        public override string TrueLiteral
        {
            get { return "TRUE"; }
        }

        public override string FalseLiteral
        {
            get { return "FALSE"; }
        }

        public override string LikeEscapeSymbol
        {
            get { return "\\"; }
        }

        public override string TempTableKeyword
        {
            // The keyword is two words, unlike the single "temp" used by the Redshift and SQLite
            // dialects.
            get { return "LOCAL TEMPORARY"; }
        }

        public override bool IsNotNullColumnConstraintSupported
        {
            get { return true; }
        }

        public override bool IsUniqueColumnConstraintSupported
        {
            get { return true; }
        }

        /// <summary>
        /// This is reported as false, as is IsRollbackToSavepointSupported below.
        /// </summary>
        public override bool IsTransactionAbortedByError
        {
            get { return false; }
        }

        public override bool IsRollbackToSavepointSupported
        {
            get { return false; }
        }

        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        /// <summary>
        /// Only single quotes are doubled; backslashes stay as they are, unlike the Redshift
        /// dialect. For example, O'Brien becomes N'O''Brien'. The N prefix is added even when
        /// escapeQuotes is false.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                //http://stackoverflow.com/questions/15532381/sql-query-to-insert-character-in-specialchar-replace-works-for-one-character-bu
                text = text.Replace("'", "''");
            }
            return "N" + StringUtil.InQuotes(text); // mandatory for unicode support; N(unicode)char.h - must be uppercase N
        }

        /// <summary>
        /// The expression is converted only when it is non-null and shorter than 15 characters;
        /// otherwise the result is NULL. For example, '2020-01-01' (10 characters) goes through
        /// to_timestamp, but '2020-01-01 10:00:00' (19 characters) yields NULL. The expression text
        /// is pasted three times into the output.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "CASE WHEN " + expression + " is not null and length(" + expression +
            ")<15 THEN to_timestamp(" + expression + ") ELSE NULL END ";
        }

        /// <summary>
        /// This uses the same length guard as CastDateTimeWithTruncation and differs only in
        /// calling to_seconddate instead of to_timestamp. The trailing space lets further SQL be
        /// appended directly.
        /// </summary>
        public override string CastDateTimeWithRounding(string expression)
        {
            return "CASE WHEN " + expression + " is not null and length(" + expression +
            ")<15 THEN to_seconddate(" + expression + ") ELSE NULL END ";
        }

        /// <summary>
        /// The parameters collection feeds the WHERE, HAVING and LIMIT parts, while
        /// insertParameters is passed only to WHERE and HAVING. The pieces are joined with no
        /// separator, so each helper must supply its own spacing.
        /// </summary>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            return GetSelect(model) + GetSelectColumns(model) + GetFrom(model) + GetWhere(model, parameters, insertParameters) + GetGroupBy(model) + GetHaving(model, parameters, insertParameters) + GetOrderByColumns(model) + GetLimit(model, parameters); // LIMIT must be after order by
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // https://help.sap.com/saphelp_hanaplatform/helpdata/en/20/a19569751910148f4dc8e0c97c3775/content.htm?frameset=/en/20/a7dbf475191014a0effe1d7099564c/frameset.htm&current_toc=/en/c8/f5698ab089466a8e971ce475a6bd97/plain.htm&node_id=100
            IdentifierValidator.ValidateQuotedIdentifier(identifier, "db identifier", true, false, null, null, false, false, 127);
        }

        /// <summary>
        /// The row range is passed through unchanged. DUMMY is HANA's built-in one-row table, which
        /// lets each row be written as a SELECT of literal values.
        /// </summary>
        public override string GenerateInsertCommand(InsertCommandData insertData, int firstRow, int lastRow)
        {
            //https://help.sap.com/saphelp_hanaplatform/helpdata/en/c7/819b5153ce4270a0b7d72ceb92d678/content.htm?frameset=/en/c8/f5698ab089466a8e971ce475a6bd97/frameset.htm&current_toc=/en/c8/f5698ab089466a8e971ce475a6bd97/plain.htm&node_id=151&show_children=false
            //INSERT command does not support multiple inserts we need to use a special SELECT UNION ALL
            return _GenerateInsertCommandWithUnion(insertData, firstRow, lastRow, false, "FROM DUMMY");
        }

        /// <summary>
        /// A Boolean column gets INT here, even though _GetExtendedColumnType maps BOOLEAN to
        /// BOOLEAN. Every kind other than Boolean and Date gets SHORTTEXT with the parameter 255.
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Boolean:
                    return DataTypeDefinition.Create(this, "INT");

                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");

                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "SHORTTEXT", 255);
            }
        }

        #region --- production data type names, parameters, and precision (optional)

        // https://help.sap.com/saphelp_hanaplatform/helpdata/en/20/a1569875191014b507cf392724b7eb/content.htm?frameset=/en/20/a1569875191014b507cf392724b7eb/frameset.htm&current_toc=/en/c8/f5698ab089466a8e971ce475a6bd97/plain.htm&node_id=83
        // HANA does not have separate limits for nvarchar or varchar
        // https://help.sap.com/saphelp_hanaplatform/helpdata/en/20/a1569875191014b507cf392724b7eb/content.htm?frameset=/en/20/a1569875191014b507cf392724b7eb/frameset.htm&current_toc=/en/c8/f5698ab089466a8e971ce475a6bd97/plain.htm&node_id=83
        protected override DataType[] _GetDataTypes()
        {
            // "VARCHAR(255)" is listed as a name of its own, separate from the VARCHAR entry that
            // carries length arguments. CHAR is listed without any length arguments.
            return new DataType[] {
                DataType.CreateWithLength("NVARCHAR", 1, 2000),
                DataType.CreateWithLength("VARCHAR", 1, 5000),
                new DataType("CHAR"),
                DataType.CreateWithLength("NCHAR", 1, 2000),
                DataType.CreateWithLength("ALPHANUM", 1, 2000),
                DataType.CreateWithLength("VARBINARY", 1, 5000),
                DataType.CreateWithLength("SHORTTEXT", 1, 5000),
                new DataType("VARCHAR(255)"),
                new DataType("INTEGER"),
                new DataType("INT"),
                new DataType("BIGINT"),
                DataType.CreateWithPrecisionAndScale("DECIMAL", 34, 0, 38, 38),
                new DataType("DOUBLE"),
                new DataType("DOUBLE PRECISION"),
                new DataType("BOOLEAN"),
                new DataType("DATE"),
                new DataType("SECONDDATE"),
                new DataType("TIMESTAMP"),
            };
        }
        #endregion

        /// <summary>
        /// Returns the HANA type name for an exact column kind. CHAR, and any kind not listed,
        /// throw NotImplementedException. DATETIME and DATETIME_SECONDARY throw a plain Exception
        /// when a precision is given.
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
                    {
                        // The DECIMAL rules match the other dialects. For example, precision 12
                        // with a null scale gives "DECIMAL(12)", and no precision gives plain
                        // "DECIMAL" whatever the scale.
                        if (precision == null)
                        {
                            //default
                            return "DECIMAL";
                        }
                        else
                            if (scale == null)
                            {
                                return "DECIMAL(" + precision.Value.ToString() + ")";
                            }
                            else
                            {
                                return "DECIMAL(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                            }
                    }

                case DbColumnTypeExtended.REAL:
                    // REAL maps to DOUBLE, so a REAL request gets the same eight-byte floating
                    // type as DOUBLE_PRECISION below.
                    return "DOUBLE";

                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "DOUBLE PRECISION";

                case DbColumnTypeExtended.CHAR:
                    // if problems, we may need to default to NVARCHAR x 1.5
                    throw new NotImplementedException("Unknown switch value '" + columnType.ToString() + "'");

                case DbColumnTypeExtended.VARCHAR:
                    // charMaxLength is required here and for NVARCHAR; if it is null, .Value
                    // throws InvalidOperationException.
                    return "VARCHAR(" + charMaxLength.Value.ToString() + ")";

                case DbColumnTypeExtended.NVARCHAR:
                    return "NVARCHAR(" + charMaxLength.Value.ToString() + ")";

                case DbColumnTypeExtended.DATE:
                    return "DATE";

                case DbColumnTypeExtended.DATETIME:
                    if (datetimePrecision != null)
                    {
                        throw new System.Exception("SAP HaNA does not support having datetime precision when creating datetime columns");
                    }
                    return "TIMESTAMP"; // this is the most similar to SQL server datetime2, that has nanosecond precision

                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    if (datetimePrecision != null)
                    {
                        // not supported
                        throw new System.Exception("SAP HaNA does not support having datetime precision when creating datetime columns");
                    }
                    // DATETIME_SECONDARY gets SECONDDATE while DATETIME gets TIMESTAMP, so the two
                    // kinds map to different HANA types.
                    return "SECONDDATE";

                case DbColumnTypeExtended.BOOLEAN:
                    return "BOOLEAN";

                default:
                    throw new NotImplementedException("Unknown switch value '" + columnType.ToString() + "'");
            }
        }
    }
}
