using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

/// <summary>
/// Checks dataset cells against target database column types before writing, throwing on the first
/// invalid value.
/// </summary>
internal static class DbColumnValueValidator
{
	/// <summary>
	/// Text and String columns reject values longer than 255 characters.
	/// </summary>
	private const int MaxTextLength = 255;

	public static void ValidateDataset(Dataset df, DbColumnType[] canonicalColumnTypes, bool allowNulls, bool overflowAsDouble, CancellationToken cancellationToken)
	{
		ValidateFields(df.Fields, canonicalColumnTypes, allowNulls, overflowAsDouble, cancellationToken);
	}

	public static void ValidateFields(Field[] fields, DbColumnType[] canonicalColumnTypes, bool allowNulls, bool overflowAsDouble, CancellationToken cancellationToken)
	{
		var parallelOptions = new ParallelOptions()
		{
			CancellationToken = cancellationToken
		};
		// canonicalColumnTypes must have at least as many entries as there are fields, or indexing
		// fails inside the parallel loop.
		void RunValidationOnField(int i) => ValidateColumnCells(i, fields, canonicalColumnTypes[i], allowNulls, overflowAsDouble, cancellationToken);

		// Columns are validated in parallel; an exception in any column surfaces from Parallel.For
		// as an AggregateException, not the original exception.
		System.Threading.Tasks.Parallel.For(0, fields.Length, parallelOptions, RunValidationOnField);
	}

	public static void ValidateColumnAt(int fieldIndex, Dataset df, DbColumnType dbct, bool allowNulls, bool overflowAsDouble, CancellationToken token)
	{
		ValidateColumnCells(fieldIndex, df.Fields, dbct, allowNulls, overflowAsDouble, token);
	}

	public static void ValidateColumnCells(int fieldIndex, Field[] fields, DbColumnType dbct, bool allowNulls, bool overflowAsDouble, CancellationToken token)
	{
		var field = fields[fieldIndex];

		for (var row = 0; row < field.Length; row++)
		{
			token.ThrowIfCancellationRequested();
			ValidateCell(row, field, dbct, allowNulls, overflowAsDouble);
		}
	}

	public static void ValidateRow(int row, Dataset df, DbColumnType[] canonicalColumnTypes, bool allowNulls, bool overflowAsDouble)
	{
		for (var col = 0; col < df.Width; col++)
		{
			var dbct = canonicalColumnTypes[col];
			ValidateCellInDataset(col, row, df, dbct, allowNulls, overflowAsDouble);
		}
	}

	public static void ValidateRowRange(int startingRow, int endingRow, Dataset df, DbColumnType[] canonicalColumnTypes, bool allowNulls, bool overflowAsDouble)
	{
		// Both bounds are inclusive, so equal indexes validate exactly one row.
		if (startingRow > endingRow)
		{
			throw new ArgumentException("The starting row index must be less than or equal to the ending row index.");
		}

		for (var row = startingRow; row <= endingRow; row++)
		{
			ValidateRow(row, df, canonicalColumnTypes, allowNulls, overflowAsDouble);
		}
	}

	/// <summary>
	/// This function raises an exception if the parameter passed to it does not evaluate to the type specified by the DbColumnType provided
	/// </summary>
	/// <exception cref="Exception"></exception>
	public static void ValidateParameter(ParameterBase parameter, DbColumnType type, bool allowNulls, bool overflowAsDouble)
	{
		if (!parameter.IsEvaluated)
		{
			throw new Exception("Parameter '" + parameter.Name + "' must be evaluated before running ValidateCellAgainstType() in order to verify the `Final Result'");
		}

		var parametersAreValid = TryValidateCell(parameter.Result.Value, type, allowNulls, overflowAsDouble, out var messageIfInvalid);

		if (!parametersAreValid)
		{
			throw new Exception("Parameter '" + parameter.Name + "' is not a valid DbColumn Type: " + messageIfInvalid);
		}
	}

	public static void ValidateCellInDataset(int column, int position, Dataset df, DbColumnType cct, bool allowNulls, bool overflowAsDouble)
	{
		var field = df.Fields[column];
		ValidateCell(position, field, cct, allowNulls, overflowAsDouble);
	}

	/// <summary>
	/// This function takes in a Field, an integer index, allowNulls boolean, a boolean for handling when numbers overflow, and a DbColumnType to validate against.
	/// If any validation fails, it throws an error, and only returns when validation succeeds.
	/// </summary>
	/// <exception cref="Exception"></exception>
	public static void ValidateCell(int position, Field field, DbColumnType columnType, bool allowNulls, bool overflowAsDouble)
	{
		var isValid = TryValidateCell(field[position], columnType, allowNulls, overflowAsDouble, out var messageIfInvalid);

		if (!isValid)
		{
			// Row numbers in the message are one-based, so position 0 is reported as row 1.
			throw new Exception($"The value '{ContractsUtil.ColumnName(field.Name)}' in row {position + 1} is invalid because: {messageIfInvalid}");
		}
	}

	/// <summary>
	/// This function takes in a cell and a DbColumnType and returns a boolean as to whether it is valid for the DbColumnType provided
	/// If it is invalid, it also returns a string message as to why it is not valid.
	/// </summary>
	/// <exception cref="UnsupportedEnumValueException"></exception>
	public static bool TryValidateCell(Cell cell, DbColumnType columnType, bool allowNulls, bool overflowAsDouble, out string messageIfInvalid)
	{
		messageIfInvalid = string.Empty;


		// no further checks are required if the value is null
		if (cell.IsNothing)
		{
			// Null handling comes first and applies to every column type, so a null never reaches
			// the type checks below.
			if (allowNulls)
				return true;

			messageIfInvalid = "it is required to have a non-null value";
			return false;
		}
		else // for every non-null column type we need to test if the provided value is valid for a given column type
		{
			if (columnType == DbColumnType.Text)
			{
				if (!cell.IsText)
				{
					messageIfInvalid = "it is required to be text";
					return false;
				}
				if (((Cell.Text)cell).Item.Length > MaxTextLength)
				{
					messageIfInvalid = $"The value must be at most {MaxTextLength} characters";
					return false;
				}
			}
			else if (columnType == DbColumnType.Number)
			{
				decimal? numericValue = null;
				if (cell.IsNumber)
					numericValue = ((Cell.Number)cell).Item;

				// A Number column may hold fractions (the dialects read DOUBLE, FLOAT and DECIMAL
				// columns as Number too), so only a value that is not a number is refused here.
				if (numericValue is null)
				{
					messageIfInvalid = $"The value must be an INTEGER or DOUBLE for column type {columnType}, you can bypass this error by using an element with AllowNumericMismatch=True set";
					return false;
				}
				if (columnType == DbColumnType.Number)
				{
					// With overflowAsDouble the Int range widens to the long range, so 3000000000
					// passes only when that flag is set.
					var min = !overflowAsDouble ? int.MinValue : long.MinValue;
					var max = !overflowAsDouble ? int.MaxValue : long.MaxValue;
					if (numericValue > max || numericValue < min)
					{
						messageIfInvalid = "You specified a too large int32 or too small int32 number, please use the DOUBLE type when possible, you can also set OverflowAsDouble=True to ignore this error. This error could also mean that an Int column had an overwritten Double column Format string, establishing the Format as no longer compatible with Int";
						return false;
					}
				}
				else
				{
					// Double and Long values must also pass the OADate range check; there is no
					// separate int64 range test.
					if (!ContractsUtil.IsOADate(numericValue.Value))
					{
						messageIfInvalid = $"The value must be an INTEGER or DOUBLE for column type {columnType}, you can bypass this error by using an element with AllowNumericMismatch=True set";
						return false;
					}
				}
			}
			else
			{
				// Any column type other than text or the three numeric kinds throws rather than
				// returning false.
				throw new UnsupportedEnumValueException(columnType);
			}
		}
		return true;
	}
}
