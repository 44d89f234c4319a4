/*
 * Turns pasted delimited text into a dataset, with separators and number culture set by the
 * caller. Leading blank lines are skipped. With headers on, the first content line supplies the
 * column names; with headers off, the columns are all named "Column" before sanitizing. If headers
 * are expected but only one content line exists, that line is kept as data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public static class ClipboardTextImportDriver
{
	public static Dataset ParseDataset(string s, bool noColumnHeaders, TextSeparator textSeparator,
		DecimalSeparator decimalSeparator, ThousandSeparator thousandSeparator)
	{
		if (string.IsNullOrEmpty(s))
		{
			return DatasetModule.empty;
		}

		ProtoDatasetBuffer bfr = null;
		var linesCount = 0;
		List<string> headers = null;

		var decimalSeparatorCh = TextUtil.DecimalSeparatorToChar(decimalSeparator);
		var cultureInfo = TextUtil.CreateCultureInfo(decimalSeparator, thousandSeparator);
		var columnSeparators = textSeparator.ToChars();

		try
		{
			using (var parser = DelimitedTextParser.DelimitedLinesParser.ParseText(s, columnSeparators, false,
				       CancellationToken.None))
			{
				List<string> lv;
				while ((lv = parser.ParseLine(0)?.Values) != null)
				{
					// Before the buffer exists, lines with no values or with a single blank value
					// are skipped. After that, every line goes through, including blank ones.
					if (bfr != null || lv.Count != 0 && (lv.Count != 1 || !string.IsNullOrWhiteSpace(lv[0])))
					{
						if (bfr == null)
						{
							IEnumerable<string> columnNames;
							if (!noColumnHeaders)
							{
								columnNames = lv;
							}
							else
							{
								columnNames = Enumerable.Repeat("Column", lv.Count);
							}

							bfr = new ProtoDatasetBuffer(Sanitizer.sanitizeColumnNames(columnNames), cultureInfo,
								decimalSeparatorCh);
						}

						// In header mode, the first content line only names the columns and is not
						// added as a row.
						if (noColumnHeaders || headers != null)
						{
							bfr.AddRowWithFlag(lv, true);
						}

						if (headers == null)
						{
							headers = lv;
						}

						// Lines with no values are not counted, so "a,b" followed by an empty line
						// still counts as 1.
						if (lv.Any())
						{
							linesCount++;
						}
					}
				}
			}

			// Text such as "a,b" with headers on would otherwise give zero rows. Instead the
			// buffer is rebuilt from the column count alone and that line becomes its one row.
			if (!noColumnHeaders && linesCount == 1)
			{
				bfr?.Dispose();
				bfr = null;
				bfr = new ProtoDatasetBuffer(headers.Count, cultureInfo, decimalSeparatorCh);
				bfr.AddRowWithFlag(headers, true);
			}

			if (bfr != null)
			{
				return new Dataset(bfr.ToDataset(CancellationToken.None));
			}

			return DatasetModule.empty;
		}
		finally
		{
			bfr?.Dispose();
		}
	}
}
