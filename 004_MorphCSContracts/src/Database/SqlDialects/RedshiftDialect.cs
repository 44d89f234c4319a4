/*
 * Describes the Amazon Redshift flavour of SQL by building on PostgreSqlDialect and overriding
 * only what differs. The constructor replaces the inherited type-name sets with case-insensitive
 * ones that classify column types, and the feature properties report which statements and literals
 * the dialect accepts. TextLiteral, WrapName and ValidateQuotedIdentifier shape strings and names.
 * GetTableColumnDefaultType, _GetDataTypes and _GetExtendedColumnType turn abstract column kinds
 * into Redshift type text for DDL.
 */
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Morph.CSContracts.Database.SqlDialects
{
  [DisplayName("Amazon Redshift")]
  public class RedshiftDialect : PostgreSqlDialect
  {
    /// <summary>
    /// Duplicate entries such as "integer", "int2" and "text" are harmless, because the collection
    /// initializer calls HashSet.Add, which ignores repeats. The names are matched without regard to case, since
    /// the lookup upper-cases the type name it is given.
    /// </summary>
    public RedshiftDialect()
    {
      // Source: https://docs.aws.amazon.com/redshift/latest/dg/c_Supported_data_types.html
      NumberTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "smallint",
        "integer",
        "bigint",
        "decimal",
        "numeric",
        "real",
        "double precision",
        "int2",
        "int",
        "double",
        "boolean",
        "int4",
        "int8",
        "float4",
        "float8",
        "integer",
        "float",
        "oid",
        "int2",
        "int4",
        "tinyint",
        "int8"
      };
      // Only plain date counts as a Date type; every timestamp spelling goes into TimestampTypes,
      // so the two kinds stay apart.
      DateTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "date"
      };
      TimestampTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "timestamp",
        "timestamptz",
        "datetime",
        "timestamp with time zone",
        "timestamp without time zone"
      };
      // "varchar" and "bpchar" also appear twice and are each stored once.
      TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
        "bpchar",
        "character varying",
        "nvarchar",
        "varchar",
        "varchar",
        "text",
        "nchar",
        "char",
        "character",
        "bpchar",
        "text"
      };
      // System: https://docs.aws.amazon.com/redshift/latest/dg/c_redshift-system-catalog.html
      SystemSchemas = new HashSet<string>
      {
        "pg_catalog",
        "information_schema",
        "pg_internal"
      };
    }

    #region Dialect features

    public override bool IsCreateTableIfNotExistsSupported => true;
    public override bool IsDropTableIfExistsSupported => true;
    public override bool IsTruncateSupported => true;
    public override bool IsNullAllowedInMatching => false;
    public override string TrueLiteral => "TRUE";
    public override string FalseLiteral => "FALSE";
    /// <summary>
    /// The C# literal holds two backslash characters, not four, so the escape symbol placed into
    /// SQL is a doubled backslash.
    /// </summary>
    public override string LikeEscapeSymbol => "\\\\";
    public override string TempTableKeyword => "TEMPORARY";
    public override bool IsNotNullColumnConstraintSupported => true;
    public override bool IsUniqueColumnConstraintSupported => true;
    public override bool IsTransactionAbortedByError => true;
    /// <summary>
    /// Savepoints can neither be rolled back to nor released, unlike the SQLite and SAP HANA
    /// dialects.
    /// </summary>
    public override bool IsRollbackToSavepointSupported => false;
    public override bool IsReleaseSavepointSupported => false;

    #endregion Dialect features

    #region Literals

    public override string WrapName(string name)
    {
      // Identifiers are wrapped in double quote characters by the shared WrapNameWith helper.
      return WrapNameWith(name, true, "\"", null);
    }

    public override string TextLiteral(string text, bool escapeQuotes = true)
    {
      // With escapeQuotes set, single quotes are doubled and then backslashes are doubled, so
      // O'Neil\x becomes O''Neil\\x before InQuotes wraps it. The two replacements cannot
      // interfere, since neither inserts the other's character. With escapeQuotes false the text
      // is wrapped unchanged, so the caller must have escaped it already.
      if (escapeQuotes)
      {
        text = text.Replace("'", "''");
        text = text.Replace("\\", "\\\\");
      }

      return text.InQuotes();
    }

    public override void ValidateQuotedIdentifier(string identifier)
    {
      IdentifierValidator.ValidateQuotedIdentifier(identifier, "Redshift", true, true, false, null, null, false, false, 127);
    }

    #endregion Literals

    #region Data types and DDL

    /// <summary>
    /// Number columns default to double precision and Date columns to timestamp rather than date;
    /// every other kind, text included, becomes varchar with the integer parameter 255.
    /// </summary>
    public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
    {
      switch (columnType)
      {
        case ColumnType.Number: return DataTypeDefinition.Create(this, "double precision");
        case ColumnType.Date: return DataTypeDefinition.Create(this, "timestamp");
        default: return DataTypeDefinition.CreateWithIntParameter(this, "varchar", 255);
      }
    }

    /// <summary>
    /// Only char, varchar and numeric carry size limits; the rest are plain names, and both bool
    /// and boolean are offered.
    /// </summary>
    protected override DataType[] _GetDataTypes()
    {
      return new DataType[]
      {
        DataType.CreateWithLength("char", 1, 4096),
        DataType.CreateWithLength("varchar", 256, 65535),
        new DataType("text"),
        new DataType("float"),
        new DataType("float4"),
        DataType.CreateWithPrecisionAndScale("numeric", 18, 0, 38, 37),  // Default 18
        new DataType("float8"),
        new DataType("double precision"),
        new DataType("bool"),
        new DataType("timestamp"),
        new DataType("boolean"),
        new DataType("smallint")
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
          // Precision 10 with no scale gives decimal(10), precision 10 with scale 2 gives
          // decimal(10,2), and without a precision any scale is ignored and plain decimal is
          // returned.
          if (!precision.HasValue) return "decimal";
          // Notice: numeric is an alias for decimal in Redshift
          if (!scale.HasValue) return "decimal(" + precision.Value.ToString() + ")";
          return "decimal(" + precision.Value.ToString() + "," + scale.Value.ToString() + ")";
        case DbColumnTypeExtended.REAL:
          return "real";
        case DbColumnTypeExtended.DOUBLE_PRECISION:
          return "double precision";
        // The character cases read charMaxLength.Value, so a null length throws
        // InvalidOperationException; callers must pass a length for CHAR, VARCHAR and NVARCHAR.
        case DbColumnTypeExtended.CHAR:
          // Notice: character in Redshift is an alias for char in Redshift
          return "character(" + charMaxLength.Value.ToString() + ")";
        case DbColumnTypeExtended.VARCHAR:
          // Notice: character varying in Redshift is an alias for varchar in Redshift
          return "character varying(" + charMaxLength.Value.ToString() + ")";
        // NVARCHAR yields the same text as VARCHAR, so both requests produce identical DDL.
        case DbColumnTypeExtended.NVARCHAR:
          // Redshift has no specific nvarchar keyword
          return "character varying(" + charMaxLength.Value.ToString() + ")";
        case DbColumnTypeExtended.NTEXT:
          return "text";
        case DbColumnTypeExtended.DATE:
          return "date";
        // Both datetime kinds become timestamp, and a datetime precision is refused with a plain
        // Exception rather than dropped.
        case DbColumnTypeExtended.DATETIME:
        case DbColumnTypeExtended.DATETIME_SECONDARY:
          if (datetimePrecision.HasValue)
          {
            throw new Exception("This dialect does not support DATETIME(p) syntax");
          }
          return "timestamp";
        case DbColumnTypeExtended.BOOLEAN:
          return "BOOLEAN";
        // Kinds without a case here, such as GUID, end in NotImplementedException.
        default: throw new NotImplementedException("Unexpected column type encountered: " + columnType.ToString() + ". Is there a switch case missing in SqlDialectFactory?");
      }
    }

    #endregion Data types and DDL
  }
}
