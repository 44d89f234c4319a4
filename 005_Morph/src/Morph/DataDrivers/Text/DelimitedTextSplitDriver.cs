/*
 * Splits the text of one dataset column into new columns on a delimiter. Each source row is
 * rendered to text, through the configured column format when one is set, parsed by one
 * DelimitedStringParser reused across rows, and written into buffered proto columns that the
 * factory turns into fields. LoadPreview and LoadPreviewDataset look at no more than 100 rows;
 * LoadDataset splits every row and merges the new fields into the original set at the source
 * column's position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataDrivers.Text.DelimitedTextParser;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public class DelimitedTextSplitDriver : IDelimitedTextSplitDriver
{
	public const int MaxPreviewLines = 100;

	private readonly DelimitedTextSplitDriverOptions _options;

	private readonly Dataset _dataset;

	private readonly int _srcColNo;

	private CancellationToken _cancellationToken;

	public DelimitedTextSplitDriver(Dataset dataset, DelimitedTextSplitDriverOptions options, CancellationToken cancellationToken)
	{
		if (dataset == null)
		{
			throw new ArgumentNullException("dataset");
		}
		_dataset = dataset;
		_options = options;
		_srcColNo = dataset.GetFieldIndex(_options.SourceColumnName);
		_cancellationToken = cancellationToken;
	}

	/// <summary>
	/// Returns up to 100 source cells as text, one per line.
	/// </summary>
	public string LoadPreview()
	{
		int num = ((_dataset.Length > 100) ? 100 : _dataset.Length);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < num; i++)
		{
			Cell cell = _dataset.RefCell(_srcColNo, i);
			string value = ((_options.SourceColumnFormat == ColumnFormat.NoFormat) ? cell.Content : ContractsUtil.GetCellText(cell, _options.SourceColumnFormat, null));
			stringBuilder.AppendLine(value);
		}
		return stringBuilder.ToString();
	}

	public Dataset LoadPreviewDataset()
	{
		return new Dataset(_Split(100));
	}

	public Dataset LoadDataset()
	{
		Field[] array = _Split();
		Field[] fields = _BuildFinalArrayOfFields(array);
		return new Dataset(fields);
	}

	/// <summary>
	/// numberOfLines 0, or any value at or above the row count, splits every row; negative values
	/// throw.
	/// </summary>
	private Field[] _Split(int numberOfLines = 0)
	{
		if (numberOfLines < 0)
		{
			throw new SystemFailureException($"numberOfLines must be greater or equal to zero ({numberOfLines})");
		}
		_cancellationToken.ThrowIfCancellationRequested();
		// The remainder column, when enabled, is always the last proto column; count excludes it
		// and is the field limit passed to the parser.
		List<string> list = _options.SplitColumnNames.ToList();
		int count = list.Count;
		if (_options.PutRemainingSymbolsIntoColumn)
		{
			list.Add(_options.RemainingSymbolsColumnName);
		}
		BufferedProtoColumnsFactory bufferedProtoColumnsFactory = BufferedProtoColumnsFactory.CreateWithParseTextProcessor(_options.CultureInfo, _options.DecimalSeparator);
		try
		{
			BufferedProtoColumn[] array = bufferedProtoColumnsFactory.CreateProtoColumns(list);
			DelimitedStringParser delimitedStringParser = new DelimitedStringParser(isSeparatorLineBreak: false, _options.TextSeparator, _options.IgnoreQuoting, _cancellationToken);
			int num = ((numberOfLines > 0 && numberOfLines < _dataset.Length) ? numberOfLines : _dataset.Length);
			for (int i = 0; i < num; i++)
			{
				_cancellationToken.ThrowIfCancellationRequested();
				Cell cell = _dataset.RefCell(_srcColNo, i);
				string str = ((_options.SourceColumnFormat == ColumnFormat.NoFormat) ? cell.Content : ContractsUtil.GetCellText(cell, _options.SourceColumnFormat, null));
				_AddSplitValues(array, str, delimitedStringParser, count);
			}
			return bufferedProtoColumnsFactory.ToDataset(array, _cancellationToken);
		}
		finally
		{
			// The factory is disposed whether the split completes, is cancelled or fails.
			bufferedProtoColumnsFactory?.Dispose();
		}
	}

	/// <summary>
	/// Adds exactly one entry to every column per source row, so all columns keep the same length.
	/// A blank or whitespace-only source fills every column with nothing; otherwise missing fields
	/// do, so "a;b" with three split columns gives a, b and nothing. With no split columns, count
	/// is 0, which the parser treats as no limit, so the remainder is always null.
	/// </summary>
	private void _AddSplitValues(BufferedProtoColumn[] columns, string sourceValue, DelimitedStringParser parser, int splitColumnNumber)
	{
		if (!string.IsNullOrWhiteSpace(sourceValue))
		{
			string remainingString;
			List<string> list = parser.ParseLine(sourceValue, splitColumnNumber, out remainingString);
			for (int i = 0; i < splitColumnNumber; i++)
			{
				if (i >= list.Count)
				{
					columns[i].AddNothing();
				}
				else
				{
					columns[i].AddCustom(list[i]);
				}
			}
			if (_options.PutRemainingSymbolsIntoColumn)
			{
				if (!string.IsNullOrEmpty(remainingString))
				{
					columns[columns.Length - 1].Add(remainingString);
				}
				else
				{
					columns[columns.Length - 1].AddNothing();
				}
			}
			return;
		}
		for (int j = 0; j < columns.Length; j++)
		{
			columns[j].AddNothing();
		}
	}

	/// <summary>
	/// Drops the source field when it is not kept, sanitizes the new names against the remaining
	/// fields, and inserts the new fields at the source column's index.
	/// </summary>
	private Field[] _BuildFinalArrayOfFields(Field[] srcDataFields)
	{
		Field[] array = _dataset.Fields;
		if (!_options.KeepOriginalColumn)
		{
			array = DatasetModule.RemoveField(_options.SourceColumnName, array);
		}
		srcDataFields = Sanitizer.sanitizeNewFieldNames(array, srcDataFields);
		return DatasetModule.InsertFields(srcDataFields, _srcColNo, _options.KeepOriginalColumn, _dataset.Fields);
	}
}
