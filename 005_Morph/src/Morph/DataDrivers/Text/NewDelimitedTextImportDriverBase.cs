/*
 * Turns delimited text, read through a subclass-supplied reader, into a dataset. ReadColumnNames
 * parses the first row after Options.SkipLines to get the column names. LoadDatasetInternal uses
 * those names to choose which column indexes to keep and sets up a SpanDatasetBuilder. parseData
 * then opens the source again through CreateTextReader and streams the data rows into that
 * builder. CreateTextReader is called once for the header and once for the data, and both calls
 * count skipped lines from the start, so each reader it returns must begin at the top of the
 * source. Options must be set before any load call, because every path reads it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Util;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public abstract class NewDelimitedTextImportDriverBase
{
	public const int MaxPreviewLines = 100;

	public const int ProgressReportingThreshold = 32768;

	public DelimitedTextImportDriverOptions Options { get; protected set; }

	protected CancellationToken CancellationToken { get; set; }

	protected abstract TextSpanReader CreateTextReader();

	public abstract long GetSourceSizeInBytes();

	protected virtual void OnRowsProcessed(int rowsNumber)
	{
	}

	/// <summary>
	/// Reads list of column names from text file using reader provided by abstract <see cref="M:Morph.DataDrivers.Text.NewDelimitedTextImportDriverBase.CreateTextReader" /> method
	/// </summary>
	/// <param name="maxLineLimit">Maximum number of characters in the header line to parse. 0 means no limit.</param>
	/// <returns>List of column names</returns>
	protected internal List<string> ReadColumnNames(int maxLineLimit = 0)
	{
		List<string> list = new List<string>();
		// A non-positive limit becomes a very large cap, so the header line is in effect
		// unlimited.
		int value = ((maxLineLimit > 0) ? maxLineLimit : 1073741823);
		BufferedDelimitedTextParser bufferedDelimitedTextParser = new BufferedDelimitedTextParser(Options.TextSeparator, Options.IgnoreQuoting, -1);
		List<string> list2;
		using (DelimitedTextReader delimitedTextReader = new DelimitedTextReader(CreateTextReader(), bufferedDelimitedTextParser))
		{
			// Returns the fields of the first row after the skipped lines. Without headers, only
			// how many fields that row has matters.
			list2 = delimitedTextReader.ReadLines(CancellationToken, Options.SkipLines, value);
		}
		if (CollectionUtil.IsListNullOrEmpty(list2))
		{
			return list;
		}
		// Counts only blank header names, so they are numbered on their own: headers "a", "", "b",
		// "" become "a", "Column 1", "b", "Column 2". Without headers the numbers follow the
		// position instead, i + 1.
		int num = 1;
		for (int i = 0; i < list2.Count; i++)
		{
			CancellationToken.ThrowIfCancellationRequested();
			if (Options.ColumnsDontHaveHeaders)
			{
				list.Add($"{"Column"} {i + 1}");
			}
			else if (!string.IsNullOrWhiteSpace(list2[i]))
			{
				list.Add(list2[i]);
			}
			else
			{
				list.Add($"{"Column"} {num}");
				num++;
			}
		}
		if (!Options.ColumnsDontHaveHeaders)
		{
			// Only real header names are sanitized; the generated "Column n" names are not.
			list = new List<string>(Sanitizer.sanitizeColumnNames(list));
		}
		return list;
	}

	public Dataset LoadPreviewDataset()
	{
		// Preview row cap: MaxLines when it is from 1 to 99, otherwise 100. For example, MaxLines
		// 20 gives 20, and 0 or 500 gives 100. Each line is also capped at 200000 characters.
		int num = ((Options.MaxLines > 0 && Options.MaxLines < 100) ? Options.MaxLines : 100);
		return new Dataset(LoadDatasetInternal(200000, num).SingleDataset());
	}

	/// <summary>
	/// Loads all the file into a dataset
	/// </summary>
	/// <returns>Loaded dataset</returns>
	public ImportResult LoadDataset()
	{
		return LoadDataset(0);
	}

	/// <summary>
	/// Loads all the file into a dataset
	/// </summary>
	/// <returns>Loaded dataset</returns>
	public ImportResult LoadDataset(int rowsAlreadyImported)
	{
		// Remaining row budget. With MaxLines 1000 and 400 rows already imported, 600 rows are
		// left. 0 means no cap. A negative result goes on to LoadDatasetInternal, which throws.
		int maxLinesCount = ((Options.MaxLines > 0) ? (Options.MaxLines - rowsAlreadyImported) : 0);
		if (Options.MaxLines > 0 && maxLinesCount == 0)
		{
			return ImportResult.Empty;
		}
		return LoadDatasetInternal(0, maxLinesCount);
	}

	/// <summary>
	/// Maps the requested names to header positions in the requested order. Names not in the header
	/// are dropped. IndexOf takes the first match when the header repeats a name.
	/// </summary>
	private int[] getColumnIndexes(List<string> headerColumnNames)
	{
		int[] array = new int[0];
		if (Options.LoadAllColumns)
		{
			array = new int[headerColumnNames.Count];
			for (int i = 0; i < headerColumnNames.Count; i++)
			{
				array[i] = i;
			}
		}
		else if (!CollectionUtil.IsListNullOrEmpty(Options.ColumnNames))
		{
			List<int> list = new List<int>();
			foreach (string columnName in Options.ColumnNames)
			{
				int num = headerColumnNames.IndexOf(columnName);
				if (num >= 0)
				{
					list.Add(num);
				}
			}
			array = list.ToArray();
		}
		return array;
	}

	/// <summary>
	/// Loads data from CSV file to memory
	/// </summary>
	protected internal ImportResult LoadDatasetInternal(int maxLineLength, int maxLinesCount)
	{
		if (maxLinesCount < 0)
		{
			throw new SystemFailureException(string.Format(localize("Wrong maxLinesCount: {0} {1}"), maxLinesCount, Options.MaxLines));
		}
		CancellationToken.ThrowIfCancellationRequested();
		maxLineLength = ((maxLineLength > 0) ? maxLineLength : 1073741823);
		// The header row is read on every load, even without headers, because its field count
		// gives the column count the builder needs.
		List<string> headerColumnNames = ReadColumnNames(maxLineLength);
		int count = headerColumnNames.Count;
		if (CollectionUtil.IsListNullOrEmpty(headerColumnNames) && Options.LoadAllColumns && !Options.LoadAllValues)
		{
			return ImportResult.Empty;
		}
		List<string> list = null;
		int[] array = null;
		if (Options.LoadAllColumns)
		{
			list = headerColumnNames;
		}
		else
		{
			list = Options.ColumnNames;
			DataDriversUtil.CheckMissingColumns(Options.ColumnNames, headerColumnNames);
			array = getColumnIndexes(headerColumnNames);
			// None of the requested columns exist in the header, so there is nothing to load.
			if (CollectionUtil.IsListNullOrEmpty(array))
			{
				return ImportResult.Empty;
			}
		}
		bool hasMoreInFile;
		List<string> list2;
		using (SpanDatasetBuilder spanDatasetBuilder = new SpanDatasetBuilder(list, array, Options, count, maxLinesCount, GetSourceSizeInBytes()))
		{
			hasMoreInFile = parseData(spanDatasetBuilder, maxLineLength);
			list2 = new List<string>();
			// The summary message is added only when parsing errors are hidden from the output and
			// the counter reports some.
			if (!Options.ShowParsingErrors && spanDatasetBuilder.ErrorCounter != null && spanDatasetBuilder.ErrorCounter.TryGetCount(out var count2, out var rowsNotSkipped))
			{
				list2.Add(string.Format(localize("Parsing errors were excluded from output. {0}"), MessagesUtil.ItemNamesWithWas(rowsNotSkipped, count2, localize("Row"), localize("rows"), ContractsUtil.RowNumber)));
			}
			// hasMoreInFile is true only when the row cap stopped reading before the end of the
			// source.
			return new ImportResult(spanDatasetBuilder.BuildDataset(CancellationToken), list2, hasMoreInFile);
		}
	}

	private bool parseData(SpanDatasetBuilder datasetBuilder, int maxLineLength)
	{
		BufferedDelimitedTextParser bufferedDelimitedTextParser = new BufferedDelimitedTextParser(datasetBuilder, Options.TextSeparator, Options.IgnoreQuoting, maxLineLength);
		using DelimitedTextReader delimitedTextReader = new DelimitedTextReader(CreateTextReader(), bufferedDelimitedTextParser);
		// Skips the header row too, unless the file has no headers.
		int skipLines = Options.SkipLines + (Options.ColumnsDontHaveHeaders ? 0 : 1);
		// Nothing is left after the skipped lines: the builder's tasks are never started, and
		// false is returned.
		if (!delimitedTextReader.TryReadLines(CancellationToken, skipLines, maxLineLength))
		{
			return false;
		}
		datasetBuilder.StartTasks(CancellationToken, 2);
		uint num = 0u;
		do
		{
			num++;
			// Checks for cancellation every 16 chunks rather than on each one.
			if ((num & 0xF) == 0)
			{
				CancellationToken.ThrowIfCancellationRequested();
			}
			if (datasetBuilder.MaxLinesReached)
			{
				break;
			}
			// Progress fires only on chunks where the processed count is an exact multiple of
			// 32768, including 0 before the first chunk.
			if (datasetBuilder.ProcessedRowsCount % ProgressReportingThreshold == 0)
			{
				OnRowsProcessed(datasetBuilder.ProcessedRowsCount);
			}
			delimitedTextReader.ParseChunk();
		}
		while (!delimitedTextReader.IsAtEnd());
		// Queued work must finish before MaxLinesReached is read and before BuildDataset runs.
		datasetBuilder.CompleteAllQueuedWorkAndFinish();
		return datasetBuilder.MaxLinesReached;
	}

	private string localize(string text)
	{
		return Localizer.Localize(this, text);
	}
}
