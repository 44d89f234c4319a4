/*
 * Describes SAP HANA's flavour of SQL on SqlDialectBase. The constructor sets case-insensitive
 * type-name sets and a case-sensitive list of upper-case system schema names. The feature
 * properties report no IF NOT EXISTS or IF EXISTS forms and use Y and N as boolean literals.
 * String literals carry an N prefix, datetime casts switch on text length, multi-row inserts go
 * through the base union helper with a FROM DUMMY delimiter, and _GetExtendedColumnType turns
 * abstract kinds into HANA type text, refusing CHAR.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Database.SqlDialects
{
  [DisplayName("SAP HANA")]
  public class SapHanaDialect : SqlDialectBase
  {
    public SapHanaDialect()
    {
      NumberTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "tinyint",
        "smallint",
        "integer",
        "bigint",
        "smalldecimal",
        "decimal",
        "real",
        "double"
      };
      DateTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "date"
      };
      TimestampTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "timestamp",
        "seconddate"
      };
      // Under OrdinalIgnoreCase, "NVARCHAR" and "nvarchar" are the same entry and the set keeps
      // one; "blob" is counted among the text types.
      TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "nvarchar",
        "shorttext",
        "varchar",
        "NVARCHAR",
        "alphanum",
        "clob",
        "ntext",
        "blob",
        "text",
        "nchar"
      };
      // This set uses the default comparer, so names match only in the exact upper case shown.
      SystemSchemas = new HashSet<string>
      {
        "_SYS_AFL",
        "_SYS_BI",
        "_SYS_BIC",
        "_SYS_EPM",
        "_SYS_LOG",
        "_SYS_REPO",
        "_SYS_RT",
        "_SYS_SCHEDULER",
        "_SYS_SECURITY",
        "_SYS_SQL_ANALYZER",
        "_SYS_STATISTICS",
        "_SYS_TABFUNC",
        "_SYS_TASK",
        "_SYS_TB",
        "_SYS_WORKLOAD_REPLAY",
        "_SYS_XB",
        "_SYS_XS",
        "BIC",
        "HANACCESS",
        "INFORMATION_SCHEMA",
        "PAL_STEMMING",
        "PM_STORE",
        "PUBLIC",
        "SAP_XLA",
        "SYS",
        "SYS_REPO"
      };
    }

    #region Dialect features

    /// <summary>
    /// Both conditional forms, CREATE with IF NOT EXISTS and DROP with IF EXISTS, are reported as
    /// unsupported.
    /// </summary>
    public override bool IsCreateTableIfNotExistsSupported => false;
    public override bool IsDropTableIfExistsSupported => false;
    public override bool IsTruncateSupported => true;
    public override bool IsNullAllowedInMatching => true;
    /// <summary>
    /// Booleans are written as the letters Y and N rather than TRUE and FALSE.
    /// </summary>
    public override string TrueLiteral => "Y";
    public override string FalseLiteral => "N";
    public override string LikeEscapeSymbol => "\\"; // We need to escape this symbol otherwise it is translated as end-of-line in JSON
    /// <summary>
    /// Temporary tables use the two-word LOCAL TEMPORARY keyword.
    /// </summary>
    public override string TempTableKeyword => "LOCAL TEMPORARY";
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

    public override string TextLiteral(string text, bool escapeQuotes = true)
    {
      // Only single quotes are doubled; backslashes stay as they are, unlike Redshift. The N
      // prefix goes before the quoted text, so O'Neil becomes N followed by InQuotes of O''Neil.
      if (escapeQuotes)
      {
        text = text.Replace("'", "''");
      }

      return "N" + text.InQuotes();
    }

    public override string CastDateTimeWithTruncation(string expression)
    {
      // Values of length 10, 19 or 23 are parsed with the explicit format mask; any other length
      // goes to TO_TIMESTAMP without a mask.
      return "CASE\n  WHEN LENGTH (" + expression + ") IN (10, 19, 23) THEN TO_TIMESTAMP("
      + expression + ", 'YYYY-MM-DDTHH24:MI:SS.FF3')\n  ELSE TO_TIMESTAMP("
      + expression + ") END";
    }

    /// <summary>
    /// Identical to the truncating cast except in the fallback branch, which calls TO_SECONDDATE
    /// instead of TO_TIMESTAMP.
    /// </summary>
    public override string CastDateTimeWithRounding(string expression)
    {
      return "CASE\n  WHEN LENGTH (" + expression + ") IN (10, 19, 23) THEN TO_TIMESTAMP("
      + expression + ", 'YYYY-MM-DDTHH24:MI:SS.FF3')\n  ELSE TO_SECONDDATE("
      + expression + ") END";
    }

    #endregion Literals

    #region SQL commands

    protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
    {
      var model = modelWrapper.Model;
      // Same clause order as the SQLite dialect; the blank line inside the expression has no
      // effect.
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

    #region Helpers

    public override void ValidateQuotedIdentifier(string identifier)
    {
      IdentifierValidator.ValidateQuotedIdentifier(identifier, "SAP HANA", true, false, false, null, null, false, false, 127);
    }

    protected override string _GenerateInsertCommand(string tableName, string columnsList, string[] rows)
    {
      // The delimiter holds FROM DUMMY UNION ALL, so the base helper chains the rows as selects
      // from HANA's one-row DUMMY table joined by UNION ALL.
      string UnionAllRowDelimiter = " FROM DUMMY UNION ALL";
      return _GenerateInsertCommandWithUnion(tableName, columnsList, rows, UnionAllRowDelimiter);
    }

    #endregion Helpers

    #region Data types and DDL

    /// <summary>
    /// Numbers default to double, dates to date, and everything else to NVARCHAR with the integer
    /// parameter 255.
    /// </summary>
    public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
    {
      switch (columnType)
      {
        case ColumnType.Number: return DataTypeDefinition.Create(this, "double");
        case ColumnType.Date: return DataTypeDefinition.Create(this, "date");
        default: return DataTypeDefinition.CreateWithIntParameter(this, "NVARCHAR", 255);
      }
    }

    /// <summary>
    /// Names differing only in case appear as separate entries, such as varchar and VARCHAR, and
    /// nvarchar and NVARCHAR, the latter pair with different last arguments.
    /// </summary>
    protected override DataType[] _GetDataTypes()
    {
      return new DataType[]
      {
        DataType.CreateWithLength("ALPHANUM", 1, 2000),
        DataType.CreateWithLength("VARCHAR", 1, 5000),
        new DataType("varbinary"),
        DataType.CreateWithLength("nvarchar", 1, 2000),
        DataType.CreateWithLength("shorttext", 1, 2000),
        DataType.CreateWithLength("varchar", 1, 5000),
        DataType.CreateWithLength("NVARCHAR", 1, 5000),
        new DataType("text"),
        new DataType("ntext"),
        new DataType("integer"),
        new DataType("tinyint"),
        new DataType("smallint"),
        new DataType("bigint"),
        DataType.CreateWithPrecisionAndScale("decimal", 34, 0, 38, 38),
        new DataType("real"),
        new DataType("double"),
        new DataType("BOOLEAN"),
        new DataType("date"),
        new DataType("BINTEXT"),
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
        case DbColumnTypeExtended.INT:
          return "integer";
        case DbColumnTypeExtended.BIGINT:
          return "bigint";
        case DbColumnTypeExtended.DECIMAL:
          // Decimal follows the Redshift rules: no precision gives decimal, precision only gives
          // decimal(p), and precision with scale gives decimal(p,s); a scale without precision is
          // ignored.
          if (!precision.HasValue) return "decimal";
          // Notice, SAP HANA has numeric, but it is an alias for decimal
          if (!scale.HasValue) return "decimal(" + precision.Value.ToString() + ")";
          return "decimal(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
        case DbColumnTypeExtended.REAL:
          return "real";
        case DbColumnTypeExtended.DOUBLE_PRECISION:
          return "double";
        case DbColumnTypeExtended.CHAR:
          // CHAR has no HANA mapping and throws the same NotImplementedException as an unknown
          // kind.
          throw new NotImplementedException("Unexpected column type encountered: " + columnType.ToString() + ". Is there a switch case missing in SqlDialectFactory?");
        case DbColumnTypeExtended.VARCHAR:
          // VARCHAR and NVARCHAR read charMaxLength.Value, so a missing length throws
          // InvalidOperationException.
          return "VARCHAR(" + charMaxLength.Value.ToString() + ")";
        case DbColumnTypeExtended.NVARCHAR:
          return "NVARCHAR(" + charMaxLength.Value.ToString() + ")";
        case DbColumnTypeExtended.NTEXT:
          return "text";
        case DbColumnTypeExtended.DATE:
          return "date";
        case DbColumnTypeExtended.DATETIME:
          // Both datetime kinds reject a precision with a plain Exception; DATETIME maps to
          // timestamp and DATETIME_SECONDARY to seconddate, both listed in TimestampTypes.
          if (datetimePrecision.HasValue) throw new Exception("This dialect does not support DATETIME(p) syntax");
          return "timestamp";
        case DbColumnTypeExtended.DATETIME_SECONDARY:
          if (datetimePrecision.HasValue) throw new Exception("SAP HANA does not support DATETIME2(p) syntax");
          return "seconddate";
        case DbColumnTypeExtended.BOOLEAN:
          return "BOOLEAN";
        // GUID and any other kind without a case here throw NotImplementedException.
        default: throw new NotImplementedException("Unexpected column type encountered: " + columnType.ToString() + ". Is there a switch case missing in SqlDialectFactory?");
      }
    }

    #endregion Data types and DDL
  }
}
