/*
 * Splits one text column of an existing dataset into several columns by parsing each cell's text
 * as a single delimited line. The constructor resolves the source column index once.
 * splitDatasetCore feeds every row into a SpanDatasetBuilder and can gather the unparsed leftover
 * text into an extra column. LoadDataset merges the new fields back beside the source column.
 * LoadPreviewDataset returns only the split fields for the first 100 rows, and LoadPreview returns
 * the raw source text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public class NewDelimitedTextSplitDriver : IDelimitedTextSplitDriver
{
	public const int MaxPreviewLines = 100;

	private readonly DelimitedTextSplitDriverOptions split_options;

	private readonly Dataset operation_dataset;

	private readonly int source_col_index;

	private CancellationToken cancel_token;

	public NewDelimitedTextSplitDriver(Dataset dataset, DelimitedTextSplitDriverOptions options, CancellationToken cancellationToken)
	{
		if (dataset == null)
		{
			throw new ArgumentNullException("dataset");
		}
		operation_dataset = dataset;
		split_options = options;
		source_col_index = dataset.GetFieldIndex(split_options.SourceColumnName);
		cancel_token = cancellationToken;
	}

	public string LoadPreview()
	{
		// The preview covers min(Length, 100) rows.
		int num = ((operation_dataset.Length > 100) ? 100 : operation_dataset.Length);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < num; i++)
		{
			Cell cell = operation_dataset.RefCell(source_col_index, i);
			// A format of 0 uses the raw cell content; any other value uses the formatted text,
			// matching what splitDatasetCore parses.
			string value = ((split_options.SourceColumnFormat != 0) ? cell.GetCellText(split_options.SourceColumnFormat) : cell.Content);
			stringBuilder.AppendLine(value);
		}
		return stringBuilder.ToString();
	}

	public Dataset LoadPreviewDataset()
	{
		return new Dataset(splitDatasetCore(100));
	}

	/// <summary>
	/// Splits column's content
	/// </summary>
	/// <returns>Dataset with split column</returns>
	public Dataset LoadDataset()
	{
		Field[] fields = splitDatasetCore(0);
		Field[] value = deleteOriginalColumn(fields);
		return new Dataset(value);
	}

	private Field[] splitDatasetCore(int maxRowCount)
	{
		if (maxRowCount < 0)
		{
			throw new SystemFailureException(string.Format("{0}: {1}", "Expected maxRowCount >= 0 but got", maxRowCount));
		}
		cancel_token.ThrowIfCancellationRequested();
		// 0 means all rows. maxRowCount 100 with 40 rows gives 40; with 500 rows it gives 100.
		int num = ((maxRowCount > 0 && maxRowCount < operation_dataset.Length) ? maxRowCount : operation_dataset.Length);
		List<string> list = Enumerable.ToList(split_options.SplitColumnNames);
		int count = list.Count;
		ProtoColumn protoColumn = null;
		if (split_options.PutRemainingSymbolsIntoColumn)
		{
			protoColumn = new ProtoColumn(split_options.RemainingSymbolsColumnName);
		}
		char[] textSeparator = split_options.TextSeparator;
		// One-character scratch buffer handed to ConsumeLine for rows that have no text.
		char[] buffer = new char[1];
		Field[] result;
		using (SpanDatasetBuilder spanDatasetBuilder = new SpanDatasetBuilder(list, split_options, -1L))
		{
			BufferedDelimitedTextParser bufferedDelimitedTextParser = new BufferedDelimitedTextParser(spanDatasetBuilder, textSeparator, split_options.IgnoreQuoting, -1);
			spanDatasetBuilder.StartTasks(cancel_token, 2);
			for (int i = 0; i < num; i++)
			{
				cancel_token.ThrowIfCancellationRequested();
				Cell cell = operation_dataset.RefCell(source_col_index, i);
				string text = ((split_options.SourceColumnFormat != 0) ? cell.GetCellText(split_options.SourceColumnFormat) : cell.Content);
				bool isNullOrEmpty = string.IsNullOrEmpty(text);
				// After parsing, the code treats span as the text left over beyond the expected
				// column count; it goes into the remaining-symbols column.
				ReadOnlySpan<char> span = (isNullOrEmpty ? "".AsSpan() : text.AsSpan());
				if (!isNullOrEmpty)
				{
					bufferedDelimitedTextParser.ParseBufferAsSingleLine(ref span, count, true, true);
				}
				else
				{
					// Null or empty cells still produce a row, so output rows stay aligned with
					// source rows.
					spanDatasetBuilder.ConsumeLine(ref buffer, 0, default(ReadOnlySpan<ParsedValueSpan>));
				}
				if (protoColumn != null)
				{
					// Each row adds exactly one entry, using AddNothing when there is no leftover
					// text, so the extra column has the same length as the split fields.
					if (!isNullOrEmpty && span.Length > 0)
					{
						protoColumn.Add(span.ToString());
					}
					else
					{
						protoColumn.AddNothing();
					}
				}
			}
			Field[] array = spanDatasetBuilder.BuildDataset(cancel_token);
			if (protoColumn != null)
			{
				// The remaining-symbols column goes after the split columns.
				array = DatasetModule.AppendField(protoColumn.ToField(), array);
			}
			result = array;
		}
		return result;
	}

	/// <summary>
	/// Drops the source column unless it is kept, then makes the new field names unique against the
	/// fields that remain. The new fields are inserted at the source column's position in the
	/// dataset's original field list.
	/// </summary>
	private Field[] deleteOriginalColumn(Field[] fields)
	{
		Field[] array = operation_dataset.Fields;
		if (!split_options.KeepOriginalColumn)
		{
			array = DatasetModule.RemoveField(split_options.SourceColumnName, array);
		}
		fields = Sanitizer.sanitizeNewFieldNames(array, fields);
		return DatasetModule.InsertFields(fields, source_col_index, split_options.KeepOriginalColumn, operation_dataset.Fields);
	}
}
