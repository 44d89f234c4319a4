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
/// Dialect for Snowflake: identifiers go in double quotes, booleans are true and false, and the row
/// limit is added at the end of the query. It also builds the LIST, PUT and REMOVE stage commands.
/// </summary>
[DisplayName("Snowflake")]
public class SnowflakeDialect : SqlDialectBase
{
	public SnowflakeDialect()
	{
		NumberTypes = new HashSet<string>
		{
			// data_type in INFORMATION_SCHEMA.COLUMNS
			"NUMBER", "DECIMAL", "FLOAT", "DOUBLE"
		};

		DateTypes = new HashSet<string>
		{
			// data_type in INFORMATION_SCHEMA.COLUMNS
			"DATE"
		};

		TimestampTypes = new HashSet<string>
		{
			"DATETIME", "TIMESTAMP_LTZ", "TIMESTAMP_NTZ", "TIMESTAMP_TZ"
		};

		TextTypes = new HashSet<string>
		{
			"VARCHAR", "CHAR", "TEXT"
		};

		SystemSchemas = new HashSet<string>
		{
			"INFORMATION_SCHEMA"
		};
	}

	public override bool IsCreateTableIfNotExistsSupported => true;

	public override bool IsDropTableIfExistsSupported => true;

	public override bool IsTruncateSupported => true;

	public override bool IsNullAllowedInMatching => true;

	public override string TrueLiteral => "true";

	public override string FalseLiteral => "false";

	/// <summary>
	/// The verbatim string holds two backslashes. Inside a Snowflake single-quoted literal a
	/// backslash escapes the next character, so this denotes one backslash.
	/// </summary>
	public override string LikeEscapeSymbol => @"\\";

	public override string TempTableKeyword => "TEMPORARY";

	public override bool IsNotNullColumnConstraintSupported => true;

	public override bool IsUniqueColumnConstraintSupported => true;

	public override bool IsTransactionAbortedByError => false;

	public override bool IsRollbackToSavepointSupported => false;

	public override bool IsReleaseSavepointSupported => false;

	public override string WrapName(string name)
	{
		return WrapNameWith(name, true, "\"", null);
	}

	public override string TextLiteral(string text, bool escapeQuotes = true)
	{
		if (escapeQuotes)
		{
			text = text.Replace("'", "''");
			// Snowflake literals treat backslash as an escape, so it is doubled to stay literal.
			// For example, C:\a'b becomes C:\\a''b before wrapping.
			text = text.Replace(@"\", @"\\");
		}

		return text.InQuotes();
	}

	public override string EscapeForLike(string text)
	{
		// "the percent sign (%) character represents zero, one, or multiple characters"
		// "the underscore (_) character represents a single character"

		// "To escape the special meaning of a _ or % in pattern, precede the character with \"

		return text.Replace("%", "\\%").Replace("_", "\\_");
	}

	public override string CastDateTimeWithTruncation(string expression)
	{
		// The value is parsed back from its text form, so what is truncated depends on how that
		// text renders a timestamp.
		return "TO_TIMESTAMP(CAST(CAST((" + expression + ") AS TIMESTAMP) AS STRING))";
	}

	protected override string _GenerateSql(SqlQueryModelWrapper modelWrapper, bool insertParameters)
	{
		SqlQueryModel model = modelWrapper.Model;

		// The row limit comes from GetFetchFirstRows and must follow ORDER BY, unlike TOP in the
		// IQ dialect.
		return GetSelect(model) +
			GetSelectColumns(model) +
			GetFrom(modelWrapper) +
			GetWhere(modelWrapper, insertParameters) +
			GetGroupBy(model) +
			GetHaving(modelWrapper, insertParameters) +
			GetOrderByColumns(model) +
			GetFetchFirstRows(modelWrapper);
	}

	public string GenerateListCommand(string stangeName, string pattern = null)
	{
		// How to list files in a Snowflake stage
		// https://docs.snowflake.net/manuals/sql-reference/sql/list.html

		string result = "LIST " + stangeName;

		if (pattern != null)
		{
			result += " PATTERN = '" + pattern + "'";
		}

		return result;
	}

	public string GeneratePutCommand(string localFilePath, string internalStageName, bool overwrite)
	{
		// https://docs.snowflake.com/en/user-guide/data-load-local-file-system-create-stage#loading-data-from-local-files
		// PUT file://d:/temp/orders_*.csv @mydb.public.files auto_compress=false overwrite=true;

		// Snowflake file:// URI must use forward slashes
		localFilePath = localFilePath.Replace('\\', '/');

		string result = "PUT file://" + localFilePath + " " + internalStageName;

		// When overwrite is false no option is written, so the server default applies.
		if (overwrite)
		{
			result += " overwrite=true";
		}

		return result;
	}

	public string GenerateRemoveCommand(string internalStageName, string pattern = null)
	{
		// https://docs.snowflake.com/en/sql-reference/sql/remove

		// How to clear a Snowflake stage
		// https://docs.snowflake.net/manuals/sql-reference/sql/remove.html

		string result = "REMOVE " + internalStageName;

		// With a null pattern the command covers every file under the given stage path.
		if (pattern != null)
		{
			result += " PATTERN = '" + pattern + "'";
		}

		return result;
	}

	public override void ValidateQuotedIdentifier(string identifier)
	{
		// Quoted identifiers are capped at 255 characters.
		SqlDialectValidator.ValidateQuotedIdentifier(identifier, "Snowflake", true, false, false, null, null, false, false, maxLength: 255);
	}

	public override DataTypeDefinition GetTableColumnDefaultType(ColumnType columnType)
	{
		switch (columnType)
		{
			case ColumnType.Number:
				return DataTypeDefinition.Create(this, "FLOAT");
			case ColumnType.Date:
				return DataTypeDefinition.Create(this, "DATE");
			default:
				return DataTypeDefinition.CreateWithIntParameter(this, "VARCHAR", 255);
		}
	}

	protected override DataType[] _GetDataTypes()
	{
		return new[]
		{
			// Text types
			// https://docs.snowflake.net/manuals/sql-reference/data-types-text.html
			DataType.CreateWithLength("VARCHAR", 255, 16777216),
			DataType.CreateWithLength("NCHAR", 255, 8388608),

			// Numeric Data Types
			// https://docs.snowflake.net/manuals/sql-reference/data-types-numeric.html
			// NUMBER - Uses precision and scale params. By default, precision = 38, scale = 0
			DataType.CreateWithPrecisionAndScale("NUMBER", 38, 0, 38, 37), // NUMERIC, DECIMAL, INT, INTEGER, BIGINT, SMALLINT, TINYINT, BYTEINT
			new("FLOAT"), // FLOAT4, FLOAT8, DOUBLE, DOUBLE PRECISION, REAL - These are all synonymous with FLOAT. Snowflake FLOAT values are approximations

			// TYPE - Logical Boolean data type (true/false)
			// https://docs.snowflake.net/manuals/sql-reference/data-types-logical.html
			new("BOOLEAN"),

			// Date & Time Data Types
			// https://docs.snowflake.net/manuals/sql-reference/data-types-datetime.html
			new("DATE"),
			// TYPE - Uses scale param.
			DataType.CreateWithFractionalSeconds("TIMESTAMP", 9, 9),
			// TYPE - Uses scale param.
			DataType.CreateWithFractionalSeconds("TIMESTAMP_NTZ", 9, 9),

			// Semi-Structured Data Types
			// https://docs.snowflake.net/manuals/sql-reference/data-types-semistructured.html
			new("VARIANT"),
			new("OBJECT"),
			new("ARRAY")
		};
	}

	/// <summary>
	/// CHAR, VARCHAR and NVARCHAR all produce VARCHAR(n) and throw when charMaxLength is null. REAL
	/// and DOUBLE_PRECISION both become FLOAT. GUID has no case and falls through to the exception.
	/// </summary>
	protected override string _GetExtendedColumnType(DbColumnTypeExtended columnType, int? charMaxLength = null, int? precision = null, int? scale = null, int? datetimePrecision = null)
	{
		switch (columnType)
		{
			// Numeric Data Types

			case DbColumnTypeExtended.INT:
				return "INT";
			case DbColumnTypeExtended.BIGINT:
				return "BIGINT";
			case DbColumnTypeExtended.DECIMAL:
				if (!precision.HasValue)
				{
					return "NUMBER";
				}
				if (!scale.HasValue)
				{
					return "NUMBER(" + precision.Value + ")";
				}
				return "NUMBER(" + precision.Value + "," + scale.Value + ")";

			// Approximate Data Types
			// https://docs.snowflake.net/manuals/sql-reference/data-types-numeric.html#approximate-data-types
			case DbColumnTypeExtended.REAL:
				return "FLOAT";
			case DbColumnTypeExtended.DOUBLE_PRECISION:
				return "FLOAT";

			// Text Data Types
			case DbColumnTypeExtended.CHAR:
				return "VARCHAR(" + charMaxLength.Value + ")";
			case DbColumnTypeExtended.VARCHAR:
				return "VARCHAR(" + charMaxLength.Value + ")";
			case DbColumnTypeExtended.NVARCHAR:
				return "VARCHAR(" + charMaxLength.Value + ")";
			case DbColumnTypeExtended.NTEXT:
				return "TEXT"; 

			// Date and Time Data Types
			case DbColumnTypeExtended.DATE:
				return "DATE";
			case DbColumnTypeExtended.DATETIME:
			case DbColumnTypeExtended.DATETIME_SECONDARY:
				// TIMESTAMP_NTZ for datetime and datetime2 and zero precification
				// TIMESTAMP_NTZ(9) for datetime2 and non-zero precification
				if (datetimePrecision == null)
				{
					return "TIMESTAMP_NTZ";
				}
				return "TIMESTAMP_NTZ(" + datetimePrecision.Value + ")";

			// Miscellaneous Data Types
			case DbColumnTypeExtended.BOOLEAN:
				return "BOOLEAN";

			default:
				throw new NotImplementedException($"DbColumnTypeExtended value ({columnType}) is not supported");
		}
	}
}
