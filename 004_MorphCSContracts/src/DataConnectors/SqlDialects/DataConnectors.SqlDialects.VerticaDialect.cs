/*
 * Describes how SQL is written for Vertica. The constructor fills the base class's type-name sets,
 * and later members read those sets back. The remaining overrides supply feature flags, literals
 * and casts, and assemble SELECT text from clause fragments the base class builds. Vertica type
 * names come from two places: a fixed catalog in _GetDataTypes, and a mapping from extended column
 * kinds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Queries.Conditions;
using Morph.CSContracts.Queries.Conditions.Verbs;
using Morph.CSContracts.Queries.Expressions;
using Morph.DataServices;

namespace Morph.CSContracts.DataConnectors.SqlDialects
{
  [DisplayName("Vertica")]
  public class VerticaDialect : SqlDialectBase
  {
    public VerticaDialect()
    {
      // These sets are read again in _GetExtendedColumnType, through First() and Last(). Editing
      // their contents changes the type names that method returns.
      NumberTypes = new HashSet<string>
      {
        "NUMERIC", "NUMBER", "SMALLINT", "INT",
      };

      DateTypes = new HashSet<string>
      {
        "DATE"
      };

      TimestampTypes = new HashSet<string>
      {
        "DATETIME", "TIMESTAMP"
      };

      TextTypes = new HashSet<string>
      {
        "CHAR", "VARCHAR", "LONG VARCHAR"
      };

      SystemSchemas = new HashSet<string>
      {
        "columns", "tables"
      };
    }

    #region Override common properties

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
      get { return "TEMPORARY"; }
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
    /// If there is an error in a query (i.e. a runtime error), the whole transaction is aborted. Do not make assumptions after catching the error.
    /// </summary>
    public override bool IsTransactionAbortedByError
    {
      get { return false; }
    }

    public override bool IsRollbackToSavepointSupported
    {
      get { return true; }
    }

    # endregion

    #region Override SqlDialectParts

    public override string WrapName(string name)
    {
      return WrapNameWith(name);
    }

    /// <summary>
    /// Use this function to pass a date time expression that does not contain unparseable dates (like 0000-00-00)
    /// </summary>
    /// <param name="expression">Do not pass a string expression into this function, because you can't be sure whether it can be converted into a DateTime. Only pass expressions you are sure are valid date times</param>
    /// <returns></returns>
    public override string CastDateTimeWithTruncation(string expression)
    {
      // Casts to TIMESTAMP and formats the result as text down to whole seconds, so any fractional
      // seconds are dropped. The result is wrapped in a scalar SELECT.
      return "(SELECT TO_CHAR(CAST(" + expression + " AS TIMESTAMP), 'YYYY-MM-DD HH24:MI:SS'))";
    }

    public override string CastedNullLiteral(DbColumnType columnType)
    {
      // Kinds with no case here, such as text, stay null and produce a bare untyped NULL. For
      // example, Number yields "CAST(NULL AS NUMERIC)".
      string datatypeLiteral = null;
      switch (columnType)
      {
        case DbColumnType.Number:
          datatypeLiteral = "NUMERIC";
          break;
        case DbColumnType.Boolean:
          datatypeLiteral = "BOOLEAN";
          break;
        case DbColumnType.Date:
          datatypeLiteral = "DATE";
          break;
        case DbColumnType.DateTime:
          datatypeLiteral = "TIMESTAMP";
          break;
      }

      return datatypeLiteral != null ? "CAST(NULL AS " + datatypeLiteral + ")" : "NULL";
    }

    public override string GenerateNullSafeComparison(string expression1, string expression2)
    {
      // DECODE returns 1 when the two expressions match, with NULL matching NULL, and 0 otherwise.
      // Comparing the result to 1 turns it into a predicate, so two NULLs compare as equal.
      return "DECODE(" + expression1 + "," + expression2 + ",1,0) = 1";
    }

    protected override string _GenerateSql(SqlQueryModel model, ParameterCollection parameters, bool insertParameters)
    {
      // Fragments are joined in SQL clause order, so each Get* call must return text that fits
      // after the one before it. Parameters reach only WHERE, HAVING and LIMIT, and
      // insertParameters affects only WHERE and HAVING.
      var selectSql = GetSelect(model) + GetSelectColumns(model) + GetFrom(model) + GetWhere(model, parameters, insertParameters) +
             GetGroupBy(model) + GetHaving(model, parameters, insertParameters) + GetOrderByColumns(model) + GetLimit(model, parameters);
      return selectSql;
    }

    /// <summary>
    /// Validates quoted identifiers to conform to the specific dialect
    /// </summary>
    public override void ValidateQuotedIdentifier(string identifier)
    {
      // Identifiers are checked against the double quote, which is the quote character WrapName is
      // expected to produce.
      StringUtil.ValidateQuotedIdentifier(identifier, "\"");
    }
    #endregion

    public override string GenerateInsertCommand(InsertCommandData insertData, int firstRow, int lastRow)  // INSERT INTO SELECT
    {
      return _GenerateInsertCommandWithUnion(insertData, firstRow, lastRow);
    }

    public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
    {
      // Only Number and Boolean get their own type. Every other kind, dates included, becomes
      // VARCHAR(255).
      switch (columnType)
      {
        case ColumnType.Number:
          return DataTypeDefinition.Create(this, "NUMERIC");
        case ColumnType.Boolean:
          return DataTypeDefinition.Create(this, "BOOLEAN");
        default:
          return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
      }
    }

    # region Output parameters

    protected override DataType[] _GetDataTypes()
    {
      // The catalog of type names with their numeric limits. The Create* factories read these
      // limits.
      return new DataType[]
      {
        // Character data type identifiers
        DataType.CreateWithLength("CHAR", 1, 65000),
        DataType.CreateWithLength("VARCHAR", 80, 65000),
        DataType.CreateWithLength("LONG VARCHAR", 1048576, 32000000),

        // Binary data type identifiers
        DataType.CreateWithLength("BINARY", 1, 65000),
        DataType.CreateWithLength("VARBINARY", 80, 65000),
        DataType.CreateWithLength("LONG VARBINARY", 1048576, 32000000),

        //Boolean data type identifier
        new DataType("BOOLEAN"),

        //Exact Number data type identifiers
        DataType.CreateWithPrecisionAndScale("NUMERIC", 37, 15, 1024, 1023),
        new DataType("NUMBER"),
        new DataType("SMALLINT"),
        new DataType("INT"),

        //Datetime data type identifiers
        DataType.CreateWithFractionalSeconds("DATE", 6, 6),
        DataType.CreateWithFractionalSeconds("DATETIME", 6, 6),
        DataType.CreateWithFractionalSeconds("TIME", 6, 6),
        DataType.CreateWithFractionalSeconds("TIMESTAMP", 6, 6)
      };
    }

    /// <summary>
    /// This method is not mandatory to implement.
    /// </summary>
    protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
    {
      // Every case returns a type name or throws. Any kind with no case here raises
      // NotImplementedException.
      switch (columnType)
      {
        case DbColumnTypeExtended.INT:
          return NumberTypes.First();     // Canonical

        case DbColumnTypeExtended.BIGINT:
          return NumberTypes.Last();     // Canonical

        case DbColumnTypeExtended.DECIMAL:
          // Precision decides the form. No precision gives plain NUMERIC, and any scale is
          // ignored. Precision 10 alone gives "NUMERIC(10)". Precision 10 with scale 2 gives
          // "NUMERIC(10,2)".
          if (!precision.HasValue)
            return "NUMERIC";  //Lower Bound

          if (!scale.HasValue)
            return $"NUMERIC({precision.Value})";

          return $"NUMERIC({precision.Value},{scale.Value})";

        case DbColumnTypeExtended.REAL:
        case DbColumnTypeExtended.DOUBLE_PRECISION:
          return "FLOAT";


        case DbColumnTypeExtended.CHAR:
          // charMaxLength is required here. A null value throws InvalidOperationException from
          // .Value.
          return $"CHAR({charMaxLength.Value})";

        case DbColumnTypeExtended.VARCHAR:
        // NVARCHAR maps to the same VARCHAR form as VARCHAR, sized by charMaxLength.
        case DbColumnTypeExtended.NVARCHAR:
          return $"VARCHAR({charMaxLength.Value})";

        case DbColumnTypeExtended.DATE:
          return DateTypes.First();

        case DbColumnTypeExtended.DATETIME:
          // With no precision, the first TimestampTypes entry is returned. Precision 3 gives
          // "TIMESTAMP(3)".
          if (!datetimePrecision.HasValue)
            return TimestampTypes.First();

          return $"TIMESTAMP({datetimePrecision.Value})";

        case DbColumnTypeExtended.BOOLEAN:
          return "BOOLEAN";

        default:
          throw new NotImplementedException("Can't convert type '" + columnType.ToString() + "' to sql type");
      }
    }

    #endregion
  }
}
