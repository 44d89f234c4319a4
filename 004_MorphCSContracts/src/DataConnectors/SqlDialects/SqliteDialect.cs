/*
 * Supplies the SQLite SQL rules on SqlDialectBase. Column types read from the database are
 * classified first by substrings of the upper-cased type name, such as INT, CHAR or REAL. Only
 * after that are they looked up in the type-name sets the constructor fills, including an extra
 * BoolTypes set. Truncation is reported unsupported and its generator throws. Dropping a table
 * appends the vacuum command to the DROP statement. The type mapping collapses many extended kinds
 * onto a few names such as int, float and varchar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// SQL dialect for Sqlite
    /// </summary>
    /// 
    [DisplayName("SQLite")]
    public class SQLiteDialect : SqlDialectBase
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public SQLiteDialect()
        {
            // what data types map to certain types
            NumberTypes = new HashSet<string>() { "character varying", "numeric", "int", "integer", "float", "tinyint", "smallint", "mediumint", "bigint" };
            TextTypes = new HashSet<string>() { "character", "nchar", "native character", "nvarchar", "varchar" };
            DateTypes = new HashSet<string>() { "datetimeoffset", "date" };
            TimestampTypes = new HashSet<string>() { "datetime", "timestamp" };
            // These names are read only by GetColumnType below, where they are checked after the
            // substring tests.
            BoolTypes = new HashSet<string>() { "bit", "bool", "boolean", "new_bool", "new_boolean" };
        }

        /// <summary>
        /// Filled by the constructor and read by GetColumnType; a subclass can replace it through
        /// the protected setter.
        /// </summary>
        protected HashSet<string> BoolTypes { get; set; }

        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return true; }
        }

        public override bool IsDropTableIfExistsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// This matches GenerateTruncateTableCommand, which throws NotSupportedException.
        /// </summary>
        public override bool IsTruncateSupported
        {
            get { return false; }
        }

        public override bool IsDateTimeKeywordsSupported
        {
            get { return false; }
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
            get { return "temp"; }
        }

        public override bool IsNotNullColumnConstraintSupported
        {
            get { return true; }
        }

        public override bool IsUniqueColumnConstraintSupported
        {
            get { return true; }
        }

        public override bool IsTransactionAbortedByError
        {
            get { return false; }
        }

        public override bool IsRollbackToSavepointSupported
        {
            get { return true; }
        }

        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        /// <summary>
        /// Builds a string from the leading part of the expression, then a slice of the
        /// '0000-01-01' template chosen by that part's length, then the rest of the expression, and
        /// casts the result to datetime. COALESCE returns the expression unchanged whenever the
        /// cast gives NULL; a NULL input stays NULL.
        /// </summary>
        public override string CastDateTimeWithTruncation(string expression)
        {
            return "COALESCE(CAST(SUBSTR(" + expression + ",0,11) || SUBSTR('0000-01-01',length(SUBSTR(" + expression + ",0,11))) || SUBSTR(" + expression + ",11) as datetime)," + expression + ")";
        }

        /// <summary>
        /// Unlike the truncating cast, this is a plain CAST with no padding and no fallback to the
        /// original value.
        /// </summary>
        public override string CastDateTimeWithRounding(string expression)
        {
            return "CAST(" + expression + " as datetime)";
        }

        /// <summary>
        /// The parameters collection feeds WHERE, HAVING and LIMIT, while insertParameters reaches
        /// only WHERE and HAVING.
        /// </summary>
        protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
        {
            return GetSelect(model) + GetSelectColumns(model) + GetFrom(model) + GetWhere(model, parameters, insertParameters) + GetGroupBy(model) + GetHaving(model, parameters, insertParameters) + GetOrderByColumns(model) + GetLimit(model, parameters); // LIMIT must be after order by
        }

        /// <summary>
        /// Order matters: the substring tests run before the exact lookups in the sets. For
        /// example, "BIGINT" and "TINYINT" return Number at the INT test, and "NVARCHAR" returns
        /// Text at the CHAR test. "DATETIME" contains no INT, CHAR or REAL fragment, so it reaches
        /// TimestampTypes and returns DateTime. "DATE" returns Date. columnSize is not read.
        /// </summary>
        public override DbColumnType GetColumnType(string typeName, string columnSize)
        {
            // A null typeName throws NullReferenceException here, before the IsNullOrWhiteSpace
            // check further down is reached.
            typeName = typeName.ToUpper();

            if (typeName.Contains("INT"))
            {
                return DbColumnType.Number;
            }

            if (typeName.Contains("CHAR") || typeName.Contains("CLOB") || typeName.Contains("TEXT"))
            {
                return DbColumnType.Text;
            }

            // An empty or blank name matches none of the earlier tests, so this check returns
            // Other for it.
            if (typeName.Contains("BLOB") || string.IsNullOrWhiteSpace(typeName))
            {
                return DbColumnType.Other;
            }

            if (typeName.Contains("REAL") || typeName.Contains("FLOA") || typeName.Contains("DOUB"))
            {
                return DbColumnType.Number;
            }

            // Set lookups use the whole lowercased name. For example, "NUMERIC" becomes "numeric"
            // and returns Number here, while a name carrying a size suffix matches no set entry.
            if (NumberTypes.Contains(typeName.ToLowerInvariant()))
            {
                return DbColumnType.Number;
            }

            if (TextTypes.Contains(typeName.ToLowerInvariant()))
            {
                return DbColumnType.Text;
            }

            // "BOOLEAN" passes every earlier test without a match and is found here as "boolean",
            // giving Boolean.
            if (BoolTypes.Contains(typeName.ToLowerInvariant()))
            {
                return DbColumnType.Boolean;
            }

            // This catches names that contain BOOL but are not in BoolTypes, such as "BOOL_FLAG".
            if (typeName.Contains("BOOLEAN") || typeName.Contains("BOOL"))
            {
                return DbColumnType.Boolean;
            }

            if (DateTypes.Contains(typeName.ToLowerInvariant()))
            {
                return DbColumnType.Date;
            }

            if (TimestampTypes.Contains(typeName.ToLowerInvariant()))
            {
                return DbColumnType.DateTime;
            }

            return DbColumnType.Other;
        }

        /// <summary>
        /// The final argument evaluates to 1,000,000. The label passed is "column", not the "db
        /// identifier" used by the Redshift and SAP HANA dialects.
        /// </summary>
        public override void ValidateQuotedIdentifier(string identifier)
        {
            // http://www.sqlite.org/draft/syntax/column-name.html
            IdentifierValidator.ValidateQuotedIdentifier(identifier, "column", true, false, null, null, false, false, 1 * 1000 * 1000);
        }

        #region --- default types when creating new db tables in Schema Mapping screen
        /// <summary>
        /// Every kind other than Boolean and Date gets varchar with no length parameter, and a
        /// Boolean column gets int.
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Boolean:
                    return DataTypeDefinition.Create(this, "int");

                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "date");

                default:
                    return DataTypeDefinition.Create(this, "varchar");
            }
        }
        #endregion

        #region --- production data type names, parameters, and precision (optional)

        protected override DataType[] _GetDataTypes()
        {
            return new DataType[] {
                new DataType("int"),
                new DataType("float"),
                new DataType("character varying"),
                new DataType("bit"),
                new DataType("date")
            };
        }

        #endregion

        /// <summary>
        /// Many kinds collapse onto one name: INT and BIGINT give int, REAL and DOUBLE_PRECISION
        /// give float, and all character kinds give varchar. charMaxLength and datetimePrecision
        /// are never read, so, unlike the other dialects, a null length or a given precision never
        /// throws here. GUID is handled only in this dialect.
        /// </summary>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                case DbColumnTypeExtended.BIGINT:
                    return "int";

                case DbColumnTypeExtended.DECIMAL:
                    {
                        if (precision == null)
                        {
                            //default
                            return "numeric";
                        }
                        else
                            if (scale == null)
                            {
                                return "numeric(" + precision.Value.ToString() + ")";
                            }
                            else
                            {
                                return "numeric(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                            }
                    }

                case DbColumnTypeExtended.REAL:
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "float";

                case DbColumnTypeExtended.CHAR:
                case DbColumnTypeExtended.VARCHAR:
                case DbColumnTypeExtended.NVARCHAR:
                    return "varchar";

                case DbColumnTypeExtended.DATE:
                    return "date";

                case DbColumnTypeExtended.DATETIME:
                    // DATETIME gives datetime2 while DATETIME_SECONDARY gives datetime, so the two
                    // kinds keep distinct declared names.
                    return "datetime2";

                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    return "datetime";

                case DbColumnTypeExtended.BOOLEAN:
                    return "bit";

                case DbColumnTypeExtended.GUID:
                    return "uniqueidentifier"; // both microsoft and sqlite support this, but when reading, sqlite returns it as byte[]

                default:
                    throw new NotImplementedException("Unknown switch value '" + columnType.ToString() + "'");
            }
        }

        // http://www.sqlite.org/lang_vacuum.html
        public override string GenerateTruncateTableCommand(DbTable table)
        {
            // This always throws, which matches IsTruncateSupported returning false.
            throw new NotSupportedException("Truncate is not supported in SQLite");
        }

        public override string GenerateDropTableCommand(DbTable table, bool ifExists)
        {
            // The returned text holds two statements separated by "; ": the base DROP, which
            // honours ifExists, followed by the vacuum command.
            return base.GenerateDropTableCommand(table, ifExists) + "; " + GenerateVacuumCommand(null);
        }
    }
}
