using System;
using System.Collections.Generic;
using System.Text;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// Oracle dialect: there is no IF [NOT] EXISTS, rows are limited through ROWNUM, parameters use
    /// a colon prefix, and several statements are wrapped in one BEGIN/END block.
    /// </summary>
    [DisplayName("Oracle")]
    public class OracleDialect
        : SqlDialectBase
    {
        /// <summary>
        /// For example, a parameter named x is written as :x.
        /// </summary>
        private readonly string parameterPlaceholderPrefix = ":"; // ADO.NET doc says: "Oracle parameters must be named using the following format: ":paramName""

        public OracleDialect()
        {
            NumberTypes = new HashSet<string> { "INT", "INTEGER", "NUMBER", "REAL", "FLOAT", "DECIMAL", "DOUBLE PRECISION", "PLS_INTEGER",  "BINARY_INTEGER", "BINARY_DOUBLE", "BINARY_FLOAT" };
            // DATE is listed under TimestampTypes instead, because an Oracle DATE also carries a
            // time of day.
            DateTypes = new HashSet<string>(); // no distinct "Date" type in Oracle
            TimestampTypes = new HashSet<string> { "DATE", "TIMESTAMP" };
            TextTypes = new HashSet<string> { "VARCHAR", "CHAR", "NVARCHAR2", "NVARCHAR", "NCHAR", "CLOB" };
            SystemSchemas = new HashSet<string> { "SYSTEM", "SYS", "AUDSYS", "APEX_PUBLIC_USER", "CTXSYS" };
        }

        public override bool IsCreateTableIfNotExistsSupported => false; // no IF NOT EXISTS in Oracle

        public override bool IsDropTableIfExistsSupported => false; // no IF NOT EXISTS in Oracle, but when dropping a nonexistent table via regular DROP TABLE, a normal exception is thrown.

        public override bool IsTruncateSupported => true;

        public override bool TreatTimestampsWithZeroTimeAsDate => true; // Oracle DB Engine does not recognize DATE types (PKs and FKs, UNIONs, etc. are assigned strict Timestamp => exception when querying DATE)

        public override bool IsNullAllowedInMatching => true;
        
        public override string TrueLiteral => "1";

        public override string FalseLiteral => "0";

        /// <summary>
        /// A single backslash here, unlike MySQL, because Oracle string literals do not treat
        /// backslash as an escape.
        /// </summary>
        public override string LikeEscapeSymbol => "\\";

        public override string ParameterPlaceholderPrefix => parameterPlaceholderPrefix;

        public override string TempTableKeyword => "GLOBAL TEMPORARY";

        public override string SelectConstantsTable => "DUAL"; // select constants via "SELECT 1 FROM DUAL". Documentation to dual:  https://docs.oracle.com/cd/B19306_01/server.102/b14200/queries009.htm

        public override bool IsNotNullColumnConstraintSupported => true;

        public override bool IsUniqueColumnConstraintSupported => true;

        public override bool IsTransactionAbortedByError => false;

        public override bool IsRollbackToSavepointSupported => true;

        public override bool IsReleaseSavepointSupported => false; // Not supported in Oracle: "The RELEASE SAVEPOINT SQL statement is not supported."

        public override string WrapName(string name)
        {
            return WrapNameWith(name, false, "\"", null);
        }

        public override string CastDateTimeWithTruncation(string expression)
        {
            // CAST(.. AS DATE) in Oracle keeps the time to the second and drops only the fractions of a second.
            return $"CAST({expression} AS DATE)";
        }

        /// <summary>
        /// This always wraps, whatever the number of statements, and it mutates the builder in
        /// place. The opening BEGIN is inserted at position 0, so all statements must be appended
        /// before this call.
        /// </summary>
        public override void WrapMultipleSqlStatementsIfRequired(StringBuilder sb)
        {
            // multiple SQL statements are not supported in common ADO.NET supplied with Oracle. In order to do it, we have to wrap it nito one BEGIN/END block.
            sb.Insert(0, "BEGIN\r\n")
              .AppendLine("END;");
        }

        protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
        {
            var model = modelWrapper.Model;
            // GetLimit is not used here. The row limit is applied in the outer query below
            // instead.
            string sql = GetSelect(model) + GetSelectColumns(model) + GetFrom(modelWrapper) + GetWhere(modelWrapper, insertParameters) + GetGroupBy(model) + GetHaving(modelWrapper, insertParameters) + GetOrderByColumns(model);            
            string limit = modelWrapper.GetRowsLimit();
            // A null limit means no row limit, and the query is returned unwrapped.
            if (limit != null)
            {
                // The query is wrapped so that ROWNUM filters the already ordered result. For
                // example, a limit of 10 gives SELECT * FROM (...) WHERE ROWNUM <= 10.
                sql = "SELECT * FROM (" + sql +  ") WHERE ROWNUM <= " + limit; 
            }
            return sql;
        }

        protected override string _GenerateInsertCommand(string tableName, string columnsList, string[] rows)
        {
            /* Oracle does not support VALUES expression (concatenation of multipe rows) like PostreSQL, MySQL, etc...
               => so we have to provide a combination of INTERT .. SELECT statements running "under" BEGIN .. END; statement */
            StringBuilder sb = new StringBuilder("BEGIN\r\n");
            // Each row gets its own INSERT statement. rows[i] must already be a formatted,
            // comma-separated value list.
            for (int i = 0; i < rows.Length; i++)
            {
                sb.Append("INSERT INTO " + tableName + " (" + columnsList + ") VALUES (");
                sb.Append(rows[i]);
                sb.Append(");\r\n");
            }
            sb.Append("END;\r\n");
            return sb.ToString();
        }

        public override string GenerateAddCommentsToColumnsCommand(DbTable table, System.Collections.Generic.Dictionary<string, string> comments)
        {
            // https://docs.oracle.com/middleware/11119/wcs/develop/jpa005.htm#INGPU51202 - START WITH BEGIN..END; otherwise SQLDeveloper does not run it, hibernate neither
            StringBuilder sb = new StringBuilder();

            // One COMMENT ON COLUMN statement per dictionary entry, in enumeration order, run through
            // EXECUTE IMMEDIATE since a PL/SQL block takes no bare DDL. All of
            // them are wrapped in a single block afterwards.
            foreach (var kvp in comments)
            {
                sb.Append("EXECUTE IMMEDIATE 'COMMENT ON COLUMN ")
                    .Append(WrapColumnName(table, kvp.Key).Replace("'", "''"))
                    .Append(" IS ")
                    .Append(TextLiteral(kvp.Value, true).Replace("'", "''")) // literal gets quote wrapped, and we also need to double commas (single quotes in Oracle do not have to be doubled)
                    .AppendLine("';");
            }

            WrapMultipleSqlStatementsIfRequired(sb);
            return sb.ToString();
        }

        protected override DbColumnType _GetColumnTypeInternal(string canonizedColumnType, string columnSize)
        {
            // Order matters. The CHAR substring covers VARCHAR2, NVARCHAR2 and NCHAR; the NUMBER
            // prefix covers forms like NUMBER(10,2); and the TIMESTAMP prefix covers the time-zone
            // variants.
            if (canonizedColumnType.Contains("CHAR"))
            {
                return DbColumnType.Text;
            }
            if (canonizedColumnType.StartsWith("NUMBER"))
            {
                return DbColumnType.Number;
            }
            if (canonizedColumnType.StartsWith("TIMESTAMP"))
            {
                return DbColumnType.DateTime;
            }
            // else
            return base._GetColumnTypeInternal(canonizedColumnType, columnSize);
        }

        public override void ValidateQuotedIdentifier(string identifier)
        {
            // Oracle identifiers are limited to 30 characters here.
            identifier.RequireValidIdentifier("identifier", true, false, false, new[] { '"' }, null, false, false, 30);
        }

        public override DataTypeDefinition GetTableColumnDefaultType(DataServices.ColumnType columnType)
        {
            switch (columnType)
            {
                case DataServices.ColumnType.Number:
                    // Integers default to BINARY_DOUBLE and date-times to DATE. Everything else
                    // becomes VARCHAR2(255).
                    return DataTypeDefinition.Create(this, "BINARY_DOUBLE");
                case DataServices.ColumnType.Date:
                    return DataTypeDefinition.Create(this, "DATE");
                default:
                    return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR2", 255);
            }
        }

        protected override DataType[] _GetDataTypes()
        {
            //https://docs.oracle.com/cd/B19306_01/server.102/b14200/sql_elements001.htm#i48499
            return new[] {
                new DataType("BFILE"), // not length limited
                DataType.CreateWithLength("CHAR", 1, 2000), // lengths limited to 2000 bytes
                DataType.CreateWithLength("VARCHAR", 1, 1000), // lengths limited to 1000 bytes, othwerwise throws ORA-01454: cannot alter to a smaller length when the column contains data
                DataType.CreateWithLength("VARCHAR2", 255, 4000), // lengths limited to 4000 bytes         
                DataType.CreateWithLength("NVARCHAR2", 255, 2000), // Note that the maximum length of an NVARCHAR2 column is 4000 bytes.

                new DataType("NCLOB"),  // There is no maximum length specification for a NCLOB datatype
                new DataType("CLOB"),  // There is no maximum length specification for a CLOB datatype.

                DataType.CreateWithPrecisionAndScale("NUMBER" , 38, 0, 38, 38), // max. is 38 with fractional part, but 128 for integers

                new DataType("BINARY_FLOAT"),
                new DataType("BINARY_DOUBLE"),

                new DataType("DATE"), // The default date format is specified by the initialization parameter NLS_DATE_FORMAT => DATE not distinctive for us

                DataType.CreateWithFractionalSeconds("TIMESTAMP",6,9),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITH TIME ZONE",6,9),
                DataType.CreateWithFractionalSeconds("TIMESTAMP WITH LOCAL TIME ZONE",6,9),
                new DataType("RAW") // Raw binary data of length bytes. Maximum length is 32767 bytes. You must specify length for a RAW value
            };

        }

        protected override string _GetExtendedColumnType(
                DbColumnTypeExtended columnType,
                int? charMaxLength = default(int?),
                int? precision = default(int?),
                int? scale = default(int?),
                int? datetimePrecision = default(int?))
        {
            // https://docs.oracle.com/cd/B19306_01/server.102/b14200/sql_elements001.htm#i48499
            switch (columnType)
            {
                case DbColumnTypeExtended.INT:
                    return "INT";
                case DbColumnTypeExtended.BIGINT:
                    // BIGINT becomes NUMBER with no precision.
                    return "NUMBER";
                case DbColumnTypeExtended.DECIMAL:
                    if (!precision.HasValue)
                    {
                        return "NUMBER";
                    }
                    if (!scale.HasValue)
                    {
                        return "NUMBER(" + precision.Value.ToString() + ")";
                    }
                    else
                    {
                        return "NUMBER(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
                    }
                case DbColumnTypeExtended.REAL:
                    return "BINARY_FLOAT";
                case DbColumnTypeExtended.DOUBLE_PRECISION:
                    return "BINARY_DOUBLE";
                case DbColumnTypeExtended.CHAR:
                    return "CHAR(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.VARCHAR:
                    return "VARCHAR2(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NVARCHAR:
                    return "NVARCHAR2(" + charMaxLength.Value.ToString() + ")";
                case DbColumnTypeExtended.NTEXT:
                    return "NCLOB";
                case DbColumnTypeExtended.DATE:
                    return "DATE";
                case DbColumnTypeExtended.DATETIME:
                    // Unlike MySQL, precision is not range-checked here. For example, 9 gives
                    // TIMESTAMP(9).
                    if (!datetimePrecision.HasValue)
                    {
                        return "TIMESTAMP";
                    }
                    else
                    {
                        return "TIMESTAMP(" + datetimePrecision.Value.ToString() + ")";
                    }
                case DbColumnTypeExtended.DATETIME_SECONDARY:
                    // A precision is rejected because DATE has no fractional seconds.
                    if (datetimePrecision.HasValue)
                    {
                        throw new Exception("Oracle type DATE does not support precision");
                    }
                    return "DATE"; // deprecated, but used when we need max. 7-byte representation => more compact than TIMESTAMP
                default:
                    throw new NotImplementedException("Column type " + columnType.ToString() + " is not supported");
            }

        }
    }
}
