/*
 * Supplies the Redshift-specific SQL rules on top of the PostgreSQL dialect. Most members are
 * constant overrides that report which features and statements the dialect supports and which
 * literals it uses. The rest decide how identifiers, text and LIKE patterns are quoted or escaped.
 * The constructor fills the type-name sets that group database type names into numbers, dates,
 * timestamps and text. Column types come from two paths: GetTableColumnDefaultType picks a type
 * from a broad ColumnType, while _GetExtendedColumnType renders an exact type name from a
 * DbColumnTypeExtended plus optional length, precision and scale.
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
    /// SQL dialect for Amazon Redshift
    /// </summary>
    [DisplayName("Amazon Redshift")]
    public class RedshiftDialect : PostgreSqlDialect
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public RedshiftDialect()
        {
            // what data types map to certain types
            NumberTypes = new HashSet<string>() { "integer", "bigint", "smallint", "float", "real", "double precision", "numeric" };
            DateTypes = new HashSet<string>() { "date" };
            // Both timestamp spellings, with and without time zone, go into the timestamp set,
            // while DateTypes above holds only the plain "date" name.
            TimestampTypes = new HashSet<string>() { "timestamp without time zone", "timestamp with time zone" };
            TextTypes = new HashSet<string>() { "character", "character varying", "text", "varchar" };
            // pg_internal is listed alongside the pg_catalog and information_schema schemas.
            SystemSchemas = new HashSet<string>() { "pg_catalog", "information_schema", "pg_internal" };
        }

        public override bool IsCreateTableIfNotExistsSupported
        {
            get { return true; }
        }

        public override bool IsDropTableIfExistsSupported
        {
            get { return true; }
        }

        public override bool IsTruncateSupported
        {
            get { return true; }
        }

        public override bool IsDateTimeKeywordsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// In AmazonRedshift date literals don't require quotes around them.
        /// </summary>
        public override bool IsDateTimeKeywordsRequired
        {
            get { return false; }
        }

        public override bool IsNullAllowedInMatching
        {
            get { return false; }
        }

        public override string TrueLiteral
        {
            get { return "true"; }
        }

        public override string FalseLiteral
        {
            get { return "false"; }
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

        /// <summary>
        /// Read together with IsRollbackToSavepointSupported below: this dialect reports that an
        /// error aborts the transaction and that a savepoint cannot be used to recover from it.
        /// </summary>
        public override bool IsTransactionAbortedByError
        {
            get { return true; }
        }

        public override bool IsRollbackToSavepointSupported
        {
            get { return false; }
        }

        /// <summary>
        /// Identifiers are wrapped in double quotes through the shared WrapNameWith helper.
        /// </summary>
        public override string WrapName(string name)
        {
            return WrapNameWith(name, true, "\"");
        }

        /// <summary>
        /// Both single quotes and backslashes are doubled before quoting. For example, a'b\c
        /// becomes 'a''b\\c'. With escapeQuotes false the text is quoted as given. A null text
        /// throws NullReferenceException from Replace when escaping is on.
        /// </summary>
        public override string TextLiteral(string text, bool escapeQuotes = true)
        {
            if (escapeQuotes)
            {
                text = text.Replace("'", "''").Replace("\\", "\\\\");
            }
            return StringUtil.InQuotes(text);
        }

        /// <summary>
        /// The backslashes this adds match LikeEscapeSymbol, so a LIKE built from this output needs
        /// that symbol as its escape character for % and _ to be read literally.
        /// </summary>
        public override string EscapeForLike(string text)
        {
            // The backslash is doubled first so the backslashes added for % are not escaped again.
            // For example, "5%\a" becomes "5\%\\a". The underscore is escaped the same way as %.
            return text.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // http://docs.aws.amazon.com/redshift/latest/dg/r_names.html
            IdentifierValidator.ValidateQuotedIdentifier(identifier, "db identifier", true, true, null, null, false, false, 127);
        }

        /// <summary>
        /// Maps a broad column kind to a type for a new table column. Every kind other than Boolean
        /// and Date falls to the varchar default built with the parameter 255.
        /// </summary>
        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType)
            {
                case ColumnType.Boolean:
                    return DataTypeDefinition.Create(this, "boolean");
                case ColumnType.Date:
                    // A Date column gets timestamp, not date, so a time part in the value is kept.
                    return DataTypeDefinition.Create(this, "timestamp");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "varchar", 255);
            }
        }

        #region --- production data type names, parameters, and precision (optional)

        //http://docs.aws.amazon.com/redshift/latest/dg/c_Supported_data_types.html

        protected override DataType[] _GetDataTypes()
        {
            // A new array is built on each call. Both bool and boolean appear as separate names,
            // and timestamp appears with and without time zone.
            return new DataType[] {
                DataType.CreateWithLength("char", 1, 4096),
                DataType.CreateWithLength("varchar", 256, 65535),
                new DataType("real"),
                new DataType("double precision"),
                new DataType("smallint"),
                DataType.CreateWithPrecisionAndScale("numeric", 18, 0, 38, 37),
                new DataType("integer"),
                new DataType("bigint"),
                new DataType("bool"),
                new DataType("boolean"),
                new DataType("date"),
                new DataType("timestamp"),
                new DataType("timestamp with time zone"),
            };
        }

        #endregion

        /// <summary>
        /// Returns a type name for an exact column kind. Any kind not listed here, such as GUID,
        /// reaches the default branch and throws NotImplementedException.
        /// </summary>
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType)
            {

                case DbColumnTypeExtended.INT:
                    return "integer";

                case DbColumnTypeExtended.BIGINT:
                    return "bigint";

                case DbColumnTypeExtended.DECIMAL:
                    {
                        // Precision alone gives numeric(p) and precision with scale gives
                        // numeric(p,s). For example, precision 10 and scale 2 give
                        // "numeric(10,2)". A scale given without a precision is ignored, so the
                        // result is "numeric".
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
                    return "real";

                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "double precision";

                case DbColumnTypeExtended.CHAR:
                    // charMaxLength must be supplied for CHAR, VARCHAR and NVARCHAR; if it is
                    // null, .Value throws InvalidOperationException.
                    return "character(" + charMaxLength.Value.ToString() + ")";

                case DbColumnTypeExtended.VARCHAR:
                    return "varchar(" + charMaxLength.Value.ToString() + ")";

                case DbColumnTypeExtended.NVARCHAR:
                    // NVARCHAR produces the same varchar(n) text as VARCHAR.
                    return "varchar(" + charMaxLength.Value.ToString() + ")";

                case DbColumnTypeExtended.DATE:
                    return "date";

                case DbColumnTypeExtended.DATETIME:
                // DATETIME and DATETIME_SECONDARY share one branch. Any non-null datetimePrecision
                // throws, and otherwise both give the same type name.
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    {
                        if (datetimePrecision != null)
                        {
                            throw new System.Exception("Redshift does not support HErokuPostgres - specified precision for datetime");
                        }
                        // http://www.postgresqltutorial.com/postgresql-timestamp/ 
                        return "timestamp without time zone";
                    }

                case DbColumnTypeExtended.BOOLEAN:
                    return "boolean";

                default:
                    throw new NotImplementedException("Unknown switch value '" + columnType.ToString() + "'");
            }
        }
    }
}
