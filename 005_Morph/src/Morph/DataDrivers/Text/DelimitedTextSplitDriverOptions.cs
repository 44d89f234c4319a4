/*
 * Collects the settings for splitting a delimited text column, built either from a
 * SplitDelimitedTextAction or from explicit values. Both constructors turn the separator into a
 * char array, derive the culture from the decimal and thousand separators, and replace a null list
 * of split column names with an empty one.
 */
using System;
using System.Globalization;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public struct DelimitedTextSplitDriverOptions
{
	public string SourceColumnName;

	public ColumnFormat SourceColumnFormat;

	public bool KeepOriginalColumn;

	public char[] TextSeparator;

	public CultureInfo CultureInfo;

	public char DecimalSeparator;

	public bool IgnoreQuoting;

	public StringCollection SplitColumnNames;

	public bool PutRemainingSymbolsIntoColumn;

	public string RemainingSymbolsColumnName;

	/// <summary>
	/// Throws on a null action; the input column format is looked up on the action for the named
	/// column.
	/// </summary>
	public DelimitedTextSplitDriverOptions(SplitDelimitedTextAction tran)
	{
		if (tran == null)
		{
			throw new ArgumentNullException("tran");
		}
		SourceColumnName = tran.ColumnName;
		SourceColumnFormat = ContractsUtil.GetInputColumnFormat(tran, SourceColumnName);
		TextSeparator = tran.Separator.ToChars();
		DecimalSeparator = TextUtil.DecimalSeparatorToChar(tran.DecimalSeparator);
		CultureInfo = TextUtil.CreateCultureInfo(DecimalSeparator, tran.ThousandSeparator);
		IgnoreQuoting = tran.IgnoreQuoting;
		KeepOriginalColumn = tran.KeepOriginalColumn;
		// SplitColumnNames is never null after construction.
		SplitColumnNames = tran.SplitColumnNames ?? new StringCollection();
		PutRemainingSymbolsIntoColumn = tran.PutRemainingSymbolsIntoColumn;
		RemainingSymbolsColumnName = tran.RemainingSymbolsColumnName;
	}

	public DelimitedTextSplitDriverOptions(string columnName, ColumnFormat columnFormat, TextSeparator textSeparator, DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator, bool ignoreQuoting, bool keepOriginalColumn, StringCollection splitColumnNames, bool putRemainingSymbolsIntoColumn, string remainingSymbolsColumnName)
	{
		SourceColumnName = columnName;
		SourceColumnFormat = columnFormat;
		TextSeparator = textSeparator.ToChars();
		DecimalSeparator = TextUtil.DecimalSeparatorToChar(decimalSeparator);
		// Unlike the action-based constructor, the culture is built from the decimal separator
		// value passed in rather than from the converted char.
		CultureInfo = TextUtil.CreateCultureInfo(decimalSeparator, thousandSeparator);
		IgnoreQuoting = ignoreQuoting;
		KeepOriginalColumn = keepOriginalColumn;
		SplitColumnNames = splitColumnNames ?? new StringCollection();
		PutRemainingSymbolsIntoColumn = putRemainingSymbolsIntoColumn;
		RemainingSymbolsColumnName = remainingSymbolsColumnName;
	}
}
