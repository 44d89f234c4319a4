/*
 * Describes SQLite's flavour of SQL directly on SqlDialectBase. The constructor fills the
 * type-name sets plus a BoolTypes set of its own, all with the default case-sensitive comparer.
 * _GetColumnTypeInternal lower-cases incoming type names, then tests substrings before those sets.
 * Query text is assembled clause by clause in _GenerateSql, insert-if-absent goes through the base
 * ON CONFLICT DO NOTHING builder, truncation is refused, and dropping a table is followed by a
 * vacuum in the same command string.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Database.SqlDialects
{
  [DisplayName("SQLite")]
  public class SQLiteDialect : SqlDialectBase
  {
    public SQLiteDialect()
    {
      NumberTypes = new HashSet<string>
      {
        "decimal",
        "numeric",
        "int",
        "bigint",
        "integer",
        "smallint",
        "tinyint",
        "mediumint",
        "unsigned big int",
      };

      TextTypes = new HashSet<string>
      {
        "nchar",
        "nvarchar",
        "text",
      };

      DateTypes = new HashSet<string>
      {
        "timestamp",
        "date",
      };

      TimestampTypes = new HashSet<string>
      {
        "datetime",
        "timestamp",
      };

      UuidTypes = new HashSet<string> { "guid", "uuid" };
      // bit and logical count as Boolean only through this set; bool and boolean would also be
      // caught by the substring test that follows the lookup.
      BoolTypes = new HashSet<string> { "boolean", "bit", "logical", "bool", "BOOLEAN" };
    }
    /// <summary>
    /// Declared by this class rather than the base, and read only by _GetColumnTypeInternal.
    /// </summary>
    protected HashSet<string> BoolTypes { get; set; }

    public override bool IsInsertIfAbsentSupported => true;

    public override int MaxParametersPerCommand => 999;

    /// <summary>
    /// Insert-if-absent is built by the base's ON CONFLICT DO NOTHING helper, which receives the
    /// key column along with the rows; IsInsertIfAbsentSupported above reports the feature as
    /// available.
    /// </summary>
    protected override string _GenerateInsertIfAbsentCommand(string tableName, string columnsList, string[] rows, string keyColumn)
    {
      return _GenerateInsertOnConflictDoNothingCommand(tableName, columnsList, rows, keyColumn);
    }

    #region Dialect features

    public override bool IsCreateTableIfNotExistsSupported => true;
    public override bool IsDropTableIfExistsSupported => true;
    /// <summary>
    /// False here agrees with GenerateTruncateTableCommand, which throws NotSupportedException.
    /// </summary>
    public override bool IsTruncateSupported => false;
    public override bool IsNullAllowedInMatching => true;
    /// <summary>
    /// Booleans are written as the integers 1 and 0.
    /// </summary>
    public override string TrueLiteral => "1";
    public override string FalseLiteral => "0";
    public override string LikeEscapeSymbol => "\\"; // We need to escape this symbol otherwise it is translated as end-of-line in JSON
    public override string TempTableKeyword => "TEMPORARY";
    public override bool IsNotNullColumnConstraintSupported => true;
    public override bool IsUniqueColumnConstraintSupported => true;
    public override bool IsTransactionAbortedByError => false;
    public override bool IsRollbackToSavepointSupported => true;
    public override bool IsReleaseSavepointSupported => true;

    #endregion Dialect features

    #region Literals

    public override string WrapName(string name)
    {
      return WrapNameWith(name, true, "\"", null);
    }

    /// <summary>
    /// Dates and date-times are wrapped in single quotes exactly as given, with no escaping or
    /// reformatting.
    /// </summary>
    public override string DateLiteral(string date)
    {
      return "'" + date + "'";
    }

    public override string DateTimeLiteral(string date)
    {
      return "'" + date + "'";
    }

    public override string CastDateTimeWithTruncation(string expression)
    {
      // The CASE sorts values by shape with LIKE, where each _ matches one character. A YYYY-MM-DD
      // value comes back unchanged, and a 19-character YYYY-MM-DDTHH:MM:SS value is kept whole by
      // SUBSTR and gets '.000' appended, giving 23 characters. Any other shape matches no branch,
      // and a CASE with no ELSE yields NULL.
      return "CASE\n    WHEN " + expression + " LIKE '____-__-__' THEN " + expression + "\n    WHEN " + expression + " LIKE '____-__-__T__:__:__' THEN SUBSTR(" + expression + ", 0, 20) || '.000'\nEND";
    }

    public override string CastDateTimeWithRounding(string expression)
    {
      // Rounding hands the value to SQLite's DATETIME function, which outputs whole seconds.
      return "DATETIME(" + expression + ")";
    }

    #endregion Literals

    #region SQL commands

    /// <summary>
    /// Clauses are concatenated in SQL order; insertParameters reaches only the WHERE and HAVING
    /// parts.
    /// </summary>
    protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
    {
      var model = modelWrapper.Model;
      return
        GetSelect(model)
        + GetSelectColumns(model)
        + GetFrom(modelWrapper)
        + GetWhere(modelWrapper, insertParameters)
        + GetGroupBy(model)
        + GetHaving(modelWrapper, insertParameters)
        + GetOrderByColumns(model)
        + GetLimit(modelWrapper)
        ;
    }

    #endregion SQL commands

    #region Schema

    protected override DbColumnType _GetColumnTypeInternal(string typeName, string columnSize)
    {
      // Order matters. The substring tests run before the set lookups, so any name containing
      // "int" (bigint, mediumint, point) is a Number and "nvarchar(10)" is Text. The base hands the
      // name in upper case (DbColumn.CanonzieDataTypeName) and the names here are lower case, so it
      // is lower-cased first. typeName must be non-null.
      typeName = typeName.ToLowerInvariant();
      if (typeName.Contains("integer")) return DbColumnType.Number;
      if (typeName.Contains("nvarchar") || typeName.Contains("ntext") || typeName.Contains("text")) return DbColumnType.Text;
      // Blank names reach this test only after the earlier substring checks fail, and become
      // Other.
      if (typeName.Contains("varbinary") || string.IsNullOrWhiteSpace(typeName)) return DbColumnType.Other;
      // Because "int" is a substring test, "tinyint" and "unsigned big int" are settled here
      // before NumberTypes is consulted.
      if (typeName.Contains("real") || typeName.Contains("float") || typeName.Contains("int")) return DbColumnType.Number;
      if (NumberTypes.Contains(typeName)) return DbColumnType.Number;
      if (TextTypes.Contains(typeName)) return DbColumnType.Text;
      if (BoolTypes.Contains(typeName)) return DbColumnType.Boolean;
      if (typeName.Contains("boolean") || typeName.Contains("bool")) return DbColumnType.Boolean;
      // "timestamp" sits in both DateTypes and TimestampTypes; DateTypes is checked first, so
      // timestamp yields Date and only "datetime" yields DateTime.
      if (DateTypes.Contains(typeName)) return DbColumnType.Date;
      if (TimestampTypes.Contains(typeName)) return DbColumnType.DateTime;
      if (UuidTypes.Contains(typeName)) return DbColumnType.UUID;
      return DbColumnType.Other;
    }

    #endregion Schema

    #region Helpers

    public override void ValidateQuotedIdentifier(string identifier)
    {
      IdentifierValidator.ValidateQuotedIdentifier(identifier, "SQLite", true, false, false, null, null, false, false, 1000000);
    }

    #endregion Helpers

    #region Data types and DDL

    /// <summary>
    /// Defaults are real, date and text; unlike the Redshift and SAP HANA dialects, text gets no
    /// length parameter.
    /// </summary>
    public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
    {
      switch (columnType)
      {
        case ColumnType.Number: return DataTypeDefinition.Create(this, "real");
        case ColumnType.Date: return DataTypeDefinition.Create(this, "date");
        default: return DataTypeDefinition.Create(this, "text");
      }
    }

    protected override DataType[] _GetDataTypes()
    {
      return new DataType[]
      {
        new DataType("integer"),
        new DataType("real"),
        new DataType("text"),
        new DataType("varbinary"),
        new DataType("date"),
        new DataType("timestamp")
      };
    }

    protected override string _GetExtendedColumnType(
      DbColumnTypeExtended columnType,
      int? charMaxLength = null,
      int? precision = null,
      int? scale = null,
      int? datetimePrecision = null)
    {
      switch (columnType)
      {
        // INT and BIGINT both become integer, and every character kind becomes text, so
        // charMaxLength is never read and a null length causes no error.
        case DbColumnTypeExtended.INT:
        case DbColumnTypeExtended.BIGINT:
          return "integer";
        // Decimal follows the same precision and scale rules as the other dialects but spells the
        // type numeric, for example numeric(10,2).
        case DbColumnTypeExtended.DECIMAL:
          if (!precision.HasValue) return "numeric";
          if (!scale.HasValue) return "numeric(" + precision.Value.ToString() + ")";
          return "numeric(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
        case DbColumnTypeExtended.REAL:
        case DbColumnTypeExtended.DOUBLE_PRECISION:
          return "real";
        case DbColumnTypeExtended.CHAR:
        case DbColumnTypeExtended.VARCHAR:
        case DbColumnTypeExtended.NVARCHAR:
        case DbColumnTypeExtended.NTEXT:
          return "text";
        case DbColumnTypeExtended.DATE:
          return "date";
        // DATETIME becomes timestamp and DATETIME_SECONDARY becomes datetime; read back through
        // _GetColumnTypeInternal, the first is classed as Date and the second as DateTime.
        case DbColumnTypeExtended.DATETIME:
          return "timestamp";
        case DbColumnTypeExtended.DATETIME_SECONDARY:
          return "datetime";
        case DbColumnTypeExtended.BOOLEAN:
          return "boolean";
        // GUID is mapped here, as uuid, which UuidTypes turns back into UUID.
        case DbColumnTypeExtended.GUID:
          return "uuid";
        default: throw new NotImplementedException("Unexpected column type encountered: " + columnType.ToString() + ". Is there a switch case missing in SqlDialectFactory?");
      }
    }

    public override string GenerateTruncateTableCommand(DbTable table)
    {
      throw new NotSupportedException("SQLite does not support truncate");
    }

    public override string GenerateDropTableCommand(DbTable table, bool ifExists)
    {
      // The drop and vacuum commands are joined with "; ", so the returned string holds two
      // statements in one command.
      return base.GenerateDropTableCommand(table, ifExists) + "; " + GenerateVacuumCommand(null);  // Ensure no subsequent sql query gets deleted table
    }

    #endregion Data types and DDL
  }
}
