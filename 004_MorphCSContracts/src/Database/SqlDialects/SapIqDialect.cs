using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.AdvancedDataTypes;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;

namespace Morph.CSContracts.Database.SqlDialects;

/// <summary>
/// Dialect for SAP IQ: identifiers go in square brackets, booleans are written as 1 and 0, and the
/// row limit is placed as TOP right after the select keyword.
/// </summary>
[DisplayName("Sybase (SAP) IQ")]
public class SapIqDialect : SqlDialectBase
{
	public SapIqDialect()
	{
		NumberTypes = new HashSet<string>
		{
			"INTEGER", "SMALLINT", "INT", "UNSIGNED INT", "BIGINT", "TINYINT", "DECIMAL", "UNSIGNED", "FLOAT", "REAL", "DOUBLE"
		};

		DateTypes = new HashSet<string>
		{
			"DATE"
		};

		TimestampTypes = new HashSet<string>
		{
			"DATETIME"
		};

		UuidTypes = new HashSet<string>
		{
			"UNIQUEIDENTIFIER"
		};

		TextTypes = new HashSet<string>
		{
			"CHAR", "VARCHAR", "LONG VARCHAR"
		};

		SystemSchemas = new HashSet<string>
		{
			"IQ_SYSTEM_MAIN", "SYS"
		};
	}

	public override bool IsCreateTableIfNotExistsSupported => true;

	public override bool IsDropTableIfExistsSupported => true;

	public override bool IsTruncateSupported => true;

	public override bool IsNullAllowedInMatching => true;

	public override string TrueLiteral => "1";

	public override string FalseLiteral => "0";

	public override string LikeEscapeSymbol => @"\";

	public override string TempTableKeyword => "LOCAL TEMPORARY";

	public override bool IsNotNullColumnConstraintSupported => true;

	public override bool IsUniqueColumnConstraintSupported => true;

	public override bool IsTransactionAbortedByError => false;

	public override bool IsRollbackToSavepointSupported => true;

	public override bool IsReleaseSavepointSupported => true;

	public override bool IsExpressionAliasInGroupByAndHavingRequired => true;

	public override bool IsColumnNamesShouldBeQualifiedInWhere => true;

	public override string WrapName(string name)
	{
		return WrapNameWith(name, true, "[", "]");
	}

	public override string TextLiteral(string text, bool escapeQuotes = true)
	{
		// Null text throws here when escaping is on. With escaping off, the text is only wrapped,
		// so the caller must pass text that is already escaped.
		if (escapeQuotes)
		{
			// Quotes and backslashes are both doubled, so O'B\x becomes O''B\\x before wrapping.
			// Neither replacement adds a character the other one rewrites, so their order does not
			// matter.
			text = text.Replace("'", "''");
			text = text.Replace(@"\", @"\\");
		}

		return text.InQuotes();
	}

	public override string EscapeForLike(string text)
	{
		// The base already encloses [ and % in brackets, e.g. a[b becomes a[[]b; a ] outside a
		// bracket set matches itself. A second pass would rewrite the brackets the base added.
		return base.EscapeForLike(text);
	}

	public override string DateLiteral(string date)
	{
		// The value is put between single quotes as given, with no escaping, so it must already be
		// in a form the server parses as a date.
		return "'" + date + "'";
	}

	public override string DateTimeLiteral(string datetime)
	{
		return "'" + datetime + "'";
	}

	public override string CastDateTimeWithTruncation(string expression)
	{
		// Drops the fraction of a second, so 10:00:00.7 becomes 10:00:00, while the rounding
		// variant below gives 10:00:01.
		return "DATEFLOOR(second, " + expression + ")";
	}

	public override string CastDateTimeWithRounding(string expression)
	{
		return "DATEROUND(second, " + expression + ")";
	}

	protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
	{
		SqlQueryModel model = modelWrapper.Model;

		string select = GetSelect(model);

		string maxRows = modelWrapper.GetRowsLimit();
		// A null limit means no TOP at all. Otherwise TOP must sit between the select keyword and
		// the column list, so it is appended before the columns are added, giving for example
		// SELECT TOP 10 followed by the columns.
		if (maxRows != null)
		{
			select += " TOP " + maxRows + " ";
		}

		string selectColumns = GetSelectColumns(model);
		string from = GetFrom(modelWrapper);
		string where = GetWhere(modelWrapper, insertParameters);
		string groupBy = GetGroupBy(model);
		string having = GetHaving(modelWrapper, insertParameters);
		string orderByColumns = GetOrderByColumns(model);

		// Clause order is fixed by SQL syntax; reordering these parts produces invalid statements.
		return select + selectColumns + from + where + groupBy + having + orderByColumns;
	}

	public override void ValidateQuotedIdentifier(string identifier)
	{
		// Quoted identifiers are capped at 128 characters; the character array is passed to the
		// validator along with that cap.
		SqlDialectValidator.ValidateQuotedIdentifier(identifier, "Sybase (SAP) IQ", true, false, true, new[] { '"', '\\', '[', ']', '`' }, null, false, false, maxLength: 128);
	}

	public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
	{
		switch (columnType)
		{
			case ColumnType.Number:
				return DataTypeDefinition.Create(this, "DOUBLE");
			case ColumnType.Date:
				// DATETIME columns default to DATE, so the default type keeps no time of day.
				return DataTypeDefinition.Create(this, "DATE");
			default:
				// Every other kind, text included, falls back to VARCHAR(255).
				return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
		}
	}

	protected override DataType[] _GetDataTypes()
	{
		// "If either length or scale are specified, both parameters must be specified"

		// "locales" or "code pages" = "Unicode support"

		return new[]
		{
			// Exact Numeric Types
			new DataType("INTEGER"),
			new DataType("SMALLINT"),
			new DataType("INT"),
			new DataType("UNSIGNED INT"),
			new DataType("BIGINT"),
			new DataType("NUMERIC"),
			// else "If no precision and scale is not specified defaults to maximum database scale (126) and maximum database scale (126)"
			DataType.CreateWithPrecisionAndScale("DECIMAL", 126, 38, 126, 126),
			new DataType("BIT"),

			// Approximate Numeric Types
			DataType.CreateWithFractionalSeconds("FLOAT", 53, 53),
			new DataType("REAL"),
			new DataType("DOUBLE"),

			// Date and Time Types
			new DataType("DATE"),
			new DataType("TIMESTAMP"),
			new DataType("DATETIME"),

			// String and Character Types
			// CHAR (n) - character (single byte) (n - up to 32767).
			DataType.CreateWithLength("CHAR", 1, 32767),
			// VARCHAR (n) - variable length character (single byte). (n - up to 255, min is 255 for -gd ALL).
			DataType.CreateWithLength("VARCHAR", 255, 32767),
			new DataType("LONG VARCHAR"),
			// NCHAR (n) - Unicode character (two bytes) (n - up to 32767).
			DataType.CreateWithLength("NCHAR", 1, 32767),
			// NVARCHAR (n) - Unicode variable length character (two bytes) (n - up to 255, min is 255 for -gd ALL).
			DataType.CreateWithLength("NVARCHAR", 255, 32767),
			new DataType("LONG NVARCHAR"),

			new DataType("UNIQUEIDENTIFIER"),
		};
	}

	/// <summary>
	/// Maps a portable column type to an IQ type name. The CHAR and VARCHAR cases read
	/// charMaxLength.Value, so they throw when no length is given. Any type without a case throws
	/// NotImplementedException.
	/// </summary>
	protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
	{
		switch (columnType)
		{
			// Exact Numeric Types
			case DbColumnTypeExtended.INT:
				return "INT";
			case DbColumnTypeExtended.BIGINT:
				return "BIGINT";
			case DbColumnTypeExtended.DECIMAL:
				// A scale without a precision is ignored, giving plain DECIMAL. Precision 10 and
				// scale 2 give DECIMAL(10,2).
				if (!precision.HasValue)
				{
					return "DECIMAL";
				}
				if (!scale.HasValue)
				{
					return "DECIMAL(" + precision.Value + ")";
				}
				return "DECIMAL(" + precision.Value + "," + scale.Value + ")";

			// Approximate Numeric Types
			case DbColumnTypeExtended.REAL:
				return "REAL";
			case DbColumnTypeExtended.DOUBLE_PRECISION:
				return "DOUBLE";

			// String and Character Types
			case DbColumnTypeExtended.CHAR:
				return "CHAR(" + charMaxLength.Value + ")";
			case DbColumnTypeExtended.VARCHAR:
				return "VARCHAR(" + charMaxLength.Value + ")";
			case DbColumnTypeExtended.NVARCHAR:
				return "VARCHAR(" + charMaxLength.Value + ")"; // for SAP IQ import is not possible without cast: CAST(a AS VARCHAR)
			case DbColumnTypeExtended.NTEXT:
				return "LONG VARCHAR";

			// Date and Time Types
			case DbColumnTypeExtended.DATE:
				return "DATE";
			case DbColumnTypeExtended.DATETIME:
			case DbColumnTypeExtended.DATETIME_SECONDARY:
				// Any precision, 0 included, is rejected; only null yields DATETIME.
				if (datetimePrecision != null)
				{
					throw new Exception("SAP IQ does not support fractional seconds precification even if a CSV data has fractional seconds");
				}
				return "DATETIME";

			// Miscellaneous Types
			case DbColumnTypeExtended.BOOLEAN:
				return "BIT";
			case DbColumnTypeExtended.GUID:
				return "UNIQUEIDENTIFIER";

			default:
				throw new NotImplementedException($"DbColumnTypeExtended value ({columnType}) is not supported");
		}
	}
}
