/*
 * Builds Teradata SQL. The constructor fills the base class's type-name sets and system schema
 * list, and the property overrides report which statements and literals the dialect supports. The
 * other overrides build SELECT text, multi-row inserts, timestamp truncation and column type
 * names. In generated SELECT statements the row limit comes right after the SELECT keyword, and
 * inserts are emitted as one INSERT ... SELECT statement per row. Column type mapping turns
 * generic extended column types into Teradata type names and throws NotImplementedException for
 * any type it has no case for.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Text;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// CreateSqlDialectByDisplayName resolves this dialect from the name "Teradata". The factory
    /// then builds it through the parameterless constructor with Activator.CreateInstance.
    /// </summary>
    [DisplayName("Teradata")]
    public class TeradataDialect : SqlDialectBase
    {
        public TeradataDialect() : base()
        {
            // These sets sort database type names into number, date, timestamp and text groups.
            // Each is a HashSet<string> with the default ordinal, case-sensitive comparer, so a
            // lookup must use the exact spelling.
            NumberTypes = new HashSet<string>
            {
                "INTEGER",
                "INT",
                "BIGINT",
                "FLOAT",
                "NUMBER",
                "DECIMAL",
                "NUMERIC",
                "REAL"
            };

            DateTypes = new HashSet<string>
            {
                "DATE"
            };

            // TIME is grouped with timestamps rather than with dates.
            TimestampTypes = new HashSet<string>
            {
                "TIMESTAMP",
                "TIME"
            };

            TextTypes = new HashSet<string>
            {
                "CHAR",
                "VARCHAR",
                "CLOB",
                "NCHAR",
                "NVARCHAR"
            };

            // The comparer is case-sensitive, so mixed-case variants such as SYSADMIN and
            // SysAdmin, or tdstats and TDStats, are listed as separate entries.
            SystemSchemas = new HashSet<string>
            {
                "CrashDumps",
                "Default",
                "External_AP",
                "EXTUSER",
                "LockLogShredder",
                "PUBLIC",
                "DemoUser",
                "SQLJ",
                "SQLTYPES",
                "SYSADMIN",
                "SysAdmin",
                "SYSBAR",
                "SYSCTLML",
                "SYSDBA",
                "SYSDBQL",
                "SYSJDBC",
                "SYSLIB",
                "SysLib",
                "SysMgmtDBkCSP00",
                "SYSSPATIAL",
                "SYSUDTLIB",
                "SYSUIF",
                "TDBCMgmt",
                "TDPUSER",
                "TDQCD",
                "tdstats",
                "TDStats",
                "TDWM",
                "tdwm_mgr",
                "dbcmngr",
                "LockLogShredder",
                "Sys_Calendar",
                "SystemFe",
                "tdwm_Executor",
            };
        }

        public override bool IsCreateTableIfNotExistsSupported { get { return false; } }
        public override bool IsDropTableIfExistsSupported { get { return false; } }
        public override bool IsTruncateSupported { get { return false; } }
        public override bool IsNullAllowedInMatching { get { return true; } }
        /// <summary>
        /// Boolean values are written as the numeric literals 1 and 0.
        /// </summary>
        public override string TrueLiteral { get { return "1"; } }
        public override string FalseLiteral { get { return "0"; } }
        /// <summary>
        /// The C# literal "\\" is a single backslash character, and it is used as the LIKE escape
        /// symbol.
        /// </summary>
        public override string LikeEscapeSymbol { get { return "\\"; } }
        public override string TableKeyword { get { return "TABLE"; } }
        /// <summary>
        /// Temporary tables use MULTISET VOLATILE TABLE, Teradata's session-scoped table form that
        /// allows duplicate rows, in place of the plain TABLE keyword above.
        /// </summary>
        public override string TempTableKeyword { get { return "MULTISET VOLATILE TABLE"; } }
        public override bool IsNotNullColumnConstraintSupported { get { return true; } }
        public override bool IsUniqueColumnConstraintSupported { get { return true; } }
        public override bool IsTransactionAbortedByError { get { return false; } }
        public override bool IsRollbackToSavepointSupported { get { return false; } }
        public override bool IsReleaseSavepointSupported { get { return false; } }
        public override bool IsExpressionAliasInOrderBySupported { get { return false; } }
        
        public override string WrapName(string name)
        {
            // Names are wrapped in double quotes through the shared WrapNameWith helper.
            return WrapNameWith(name, true, "\"");
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // The fractional seconds are removed. The value cast to TIMESTAMP(6), minus the value
            // cast to TIMESTAMP(0) and back to TIMESTAMP(6), is the sub-second part. That part is
            // made into a DAY(4) TO SECOND interval and subtracted from the original expression.
            // The expression text appears three times, so the generated SQL evaluates it more than
            // once.
            return $"{expression} - ((CAST({expression} AS TIMESTAMP(6)) - CAST(CAST({expression} AS TIMESTAMP(0)) AS TIMESTAMP(6))) DAY(4) TO SECOND)";
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;

            var sqlBuilder = new StringBuilder();

            // GetTop is appended directly after the SELECT keyword, before the column list, and no
            // trailing GetLimit clause is added. The remaining clauses must stay in SQL grammar
            // order: FROM, WHERE, GROUP BY, HAVING, ORDER BY.
            sqlBuilder.Append(GetSelect(model) + GetTop(modelWrapper));
            sqlBuilder.Append(GetSelectColumns(model));
            sqlBuilder.Append(GetFrom(modelWrapper));
            sqlBuilder.Append(GetWhere(modelWrapper, insertParameters));
            sqlBuilder.Append(GetGroupBy(model));
            sqlBuilder.Append(GetHaving(modelWrapper, insertParameters));
            sqlBuilder.Append(GetOrderByColumns(model));

            return sqlBuilder.ToString();
        }

        protected override string _GenerateInsertCommand(string tableName, string columnsList, string[] rows)
        {
            StringBuilder sqlBuilder = new StringBuilder();

            for (int i = 0; i < rows.Length; i++) {
                // Each row becomes its own statement, ending in a semicolon, on its own line. For
                // table T, columns "a, b" and rows "1, 'x'" and "2, 'y'", the result is INSERT
                // INTO T(a, b) SELECT 1, 'x'; followed by INSERT INTO T(a, b) SELECT 2, 'y';. An
                // empty rows array gives an empty string.
                sqlBuilder.AppendLine("INSERT INTO " + tableName + "(" + columnsList + ") SELECT " + rows[i] + ";");
            }

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// Generates a Teradata HELP SESSION command, which can be used to retrieve information about the current session (e.g., the current database).
        /// Useful for detection of the current database.
        /// </summary>
        /// <returns>A string containing the HELP SESSION command.</returns>
        public string GenerateHelpSessionCommand()
        {
            return "HELP SESSION;";
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Only null or empty identifiers are rejected here; no character or length rules are
            // checked.
            Ensure.NotNullOrEmpty(identifier);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
        {
            switch (columnType) {
                case ColumnType.Integer:
                    return DataTypeDefinition.Create(this, "INTEGER");

                case ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");

                // Number and Text, like any unlisted column type, get VARCHAR(255), so numeric
                // columns created from this default hold text.
                case ColumnType.Number:
                case ColumnType.Text:
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
            }
        }
        protected override DataType[] _GetDataTypes()
        {
            // Lists the types this dialect offers. CreateWithLength entries pass a length and a
            // maxValue cap, the fractional-second entries have a maxValue of 6, and the two-string
            // overloads pass a second name after the first.
            return new[] {
                new DataType("INTEGER"),
                new DataType("INTEGER"),
                new DataType("BIGINT"),
                new DataType("BIGINT"),
                DataType.CreateWithPrecisionAndScale("DECIMAL", 5, 0, 38, 38),
                DataType.CreateWithPrecisionAndScale("NUMERIC", 5, 0, 38, 38),
                new DataType("FLOAT"),
                DataType.CreateWithLength("VARCHAR", 2097088000, maxValue: 2097088000),
                DataType.CreateWithLength("CLOB", 64000, maxValue: 64000),
                DataType.CreateWithLength("BLOB", 64000, maxValue: 64000),
                DataType.CreateWithLength("CHAR", 1, maxValue: 32000),
                DataType.CreateWithLength("NCHAR", 32000, maxValue: 32000),
                DataType.CreateWithLength("NVARCHAR", "CHARACTER VARYING", 64000, maxValue: 64000),
                DataType.CreateWithLength("VARCHAR", "CHARACTER", 32000, maxValue: 32000),
                DataType.CreateWithLength("NCLOB", 1048544000, maxValue: 1048544000),
                new DataType("DATE"),
                DataType.CreateWithFractionalSeconds("TIME", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIME WITH TIME ZONE", "TIME WITH TIME ZONE", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, maxValue: 6),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITH TIME ZONE", "TIMESTAMP WITH TIME ZONE", 6, maxValue: 6),
                new DataType("INTERVAL YEAR"),
                new DataType("INTERVAL YEAR TO MONTH"),
                new DataType("INTERVAL MONTH"),
                new DataType("INTERVAL DAY TO HOUR"),
                new DataType("INTERVAL DAY TO MINUTE"),
                new DataType("INTERVAL DAY"),
                new DataType("INTERVAL DAY TO SECOND"),
                new DataType("INTERVAL HOUR"),
                new DataType("INTERVAL HOUR TO MINUTE"),
                new DataType("INTERVAL HOUR TO SECOND"),
                new DataType("INTERVAL MINUTE"),
                new DataType("INTERVAL MINUTE TO SECOND"),
                new DataType("INTERVAL SECOND"),
                new DataType("JSON"),
                new DataType("XML")
            };
        }
        protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
        {
            switch (columnType) {
                case DbColumnTypeExtended.INT:
                    return "INTEGER";

                case DbColumnTypeExtended.BIGINT:
                    return "BIGINT";

                case DbColumnTypeExtended.DECIMAL:
                    // No precision gives DECIMAL. Precision 10 alone gives DECIMAL(10), and
                    // precision 10 with scale 2 gives DECIMAL(10, 2). A scale without a precision
                    // is ignored.
                    if (precision == null) {
                        return "DECIMAL";
                    } else if (scale == null) {
                        return $"DECIMAL({precision.Value.ToString()})";
                    }

                    return $"DECIMAL({precision.Value.ToString()}, {scale.Value.ToString()})";

                case DbColumnTypeExtended.REAL:
                    return "REAL";

                // DOUBLE_PRECISION maps to the same REAL name as REAL.
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "REAL";

                case DbColumnTypeExtended.CHAR:
                    // CHAR, VARCHAR and NVARCHAR need charMaxLength; if it is null, .Value throws
                    // InvalidOperationException.
                    return $"CHAR({charMaxLength.Value.ToString()})";

                case DbColumnTypeExtended.VARCHAR:
                    return $"VARCHAR({charMaxLength.Value.ToString()})";

                case DbColumnTypeExtended.NVARCHAR:
                    return $"NVARCHAR({charMaxLength.Value.ToString()})";

                case DbColumnTypeExtended.NTEXT:
                    return "CLOB";

                case DbColumnTypeExtended.DATE:
                    return "DATE";

                case DbColumnTypeExtended.DATETIME:
                    // With no precision this gives TIMESTAMP; with 3 it gives TIMESTAMP(3).
                    return datetimePrecision == null ? "TIMESTAMP" : $"TIMESTAMP({datetimePrecision.Value.ToString()})";

                default:
                    // Any other member, BOOLEAN included, is rejected with a
                    // NotImplementedException that names the type.
                    throw new NotImplementedException("Teradata dialect does not support the requested column type of " + columnType.ToString() + ".");
            }
        }
    }
}
