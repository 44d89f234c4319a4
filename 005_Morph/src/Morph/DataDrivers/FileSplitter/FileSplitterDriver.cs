/*
 * Splits a delimited text file into several files in an output folder and returns a dataset
 * listing their paths. The constructor resolves and checks all settings up front, and Split then
 * picks one of two modes. By-column mode writes one file per distinct key value and rereads the
 * source once per block of up to 250,000 new values, which caps how many writers are open at once.
 * By-row-count mode cuts the file into fixed-size pieces in a single pass. Every output file
 * starts with the source header line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.DataServices;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using DelimitedLinesParser = Morph.DataDrivers.Text.DelimitedTextParser.DelimitedLinesParser;
using ParsedLine = Morph.DataDrivers.Text.DelimitedTextParser.ParsedLine;

namespace Morph.DataDrivers.FileSplitter
{
	/// <summary>
	/// Holds the resolved settings for one split run, and a TempFileNamer that both modes use to
	/// build output paths.
	/// </summary>
	public class FileSplitterDriver
	{
		/// <summary>
		/// Most new key values given to one chunk in by-column mode, so also the most writers open
		/// during any one pass over the file.
		/// </summary>
		private const int SplitByOneOperationMaxCapacity = 250000;
		/// <summary>
		/// Cap on distinct key values in total; divided by the per-chunk capacity it allows 1000000
		/// / 250000 = 4 chunks, so at most four passes over the source.
		/// </summary>
		private const int SplitByOneOperationMaxTables = 1000000;

		private TempFileNamer _tempFileNamer;

		/// <summary>
		/// Validates and resolves every setting, so that an invalid path or chunk size fails here
		/// rather than part-way through writing files.
		/// </summary>
		public FileSplitterDriver(FileSplitterAction tran, Project project, ParameterCollection parameters,
			CancellationToken token)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (tran == null)
			{
				throw new ArgumentNullException("tran");
			}

			// The source file must exist; the output folder is resolved and checked next.
			SourceFile = MorphUtil.GetTypifiedPathValue(tran.FileName, project, parameters, true, tran.FirstInput);
			FileSystemUtil.CheckFile(SourceFile, true);
			try
			{
				OutputFolder = MorphUtil.GetTypifiedPathValue(
					tran.OutputFolderPath, project, parameters, true,
					tran.FirstInput);
				// Folder paths over 200 characters are rejected, which leaves room for the file
				// names built under it; a PathTooLongException during resolution is reported with
				// the same message.
				if (OutputFolder.Length > 200)
				{
					throw new Exception("The path to output folder is too long. Try specifying a shorter path, or move the project file to a shallower level.");
				}
				FileSystemUtil.CheckFolder(OutputFolder, true);
			}
			catch (PathTooLongException)
			{
				throw new Exception("The path to output folder is too long. Try specifying a shorter path, or move the project file to a shallower level.");
			}
			Encoding = tran.Encoding.ToEncoding(false);
			TextSeparator = tran.Separator.ToChars();
			// Only the raw line text is copied to the outputs, so the decimal separator is fixed
			// to a dot rather than taken from the action.
			DecimalSeparator = TextUtil.DecimalSeparatorToChar(Morph.CSContracts.DecimalSeparator.Dot);
			// A skip-lines value that does not resolve to an integer counts as zero.
			SkipLines = tran.SkipLines.GetIntValue(parameters, tran.FirstInput) ?? 0;
			IgnoreQuoting = tran.IgnoreQuoting;
			Mode = tran.Mode;
			// A chunk size is required only in row-count mode; by-column mode leaves ChunkSize
			// null.
			if (Mode == FileSplitterMode.SplitByRowCount)
			{
				var chunkSize = tran.ChunkSize.GetIntValue(parameters, tran.FirstInput);
				if (chunkSize.HasValue)
					ChunkSize = chunkSize.Value;
				else
#pragma warning disable EMUNUSED0004 // Expression isn't returned
					throw new Exception(@"Invalid chunk size value.");
#pragma warning restore EMUNUSED0004 // Expression isn't returned
			}
			ColumnName = tran.ColumnName;
			CancellationToken = token;
			_tempFileNamer = new TempFileNamer(SourceFile, OutputFolder);
		}

		public string SourceFile { get; private set; }
		public string OutputFolder { get; private set; }

		public Encoding Encoding { get; private set; }
		public char[] TextSeparator { get; private set; }
		public char DecimalSeparator { get; private set; }
		public int SkipLines { get; private set; }
		public bool IgnoreQuoting { get; private set; }
		public FileSplitterMode Mode { get; set; }
		public int? ChunkSize { get; set; }
		public string ColumnName { get; set; }
		public CancellationToken CancellationToken { get; set; }

		/// <summary>
		/// Reads only the header of a file, through the delimited import driver, with a dot decimal
		/// separator and comma thousands separator.
		/// </summary>
		public static List<string> GetColumnNames(string filePath, TextSeparator separator, TextEncoding encoding, int skipLines, bool ignoreQuoting, CancellationToken cancellationToken)
		{
			var s = DelimitedTextImportDriverOptions.CreateForColumnsList(separator, Morph.CSContracts.DecimalSeparator.Dot, ThousandSeparator.Comma,
				encoding, skipLines, ignoreQuoting, false);
			// The legacy delimited driver stands nowhere; the column names are read with the built delimited driver.
			var driver = new NewDelimitedTextFileImportDriver(filePath, s, cancellationToken);
			return driver.GetColumnNames();
		}

		/// <summary>
		/// Both modes return the list of written file paths, which becomes the single-column
		/// result.
		/// </summary>
		public Dataset Split()
		{
			var columnNames = Mode == FileSplitterMode.SplitByColumnValue
				? SplitByValueOfColumn()
				: SplitByRowCount();
			return GenerateResultsTable(columnNames);
		}

		private List<string> SplitByValueOfColumn()
		{
			// Maps each key value to (chunk number, unique file name, writer); the writer is null
			// while the group's file is closed or has not been created yet.
			var streamWriters = new Dictionary<string, Tuple<int, string, StreamWriter>>();
			var chunkIndex = 1;
			string col;
			DelimitedLinesParser fileReader;
			string columnValue;
			int i;
			DelimitedLinesParser parser;
			// capacity counts down the new key values still allowed in the current chunk.
			var chunkSize = SplitByOneOperationMaxCapacity;
			var capacity = chunkSize;
			StreamWriter newStreamWriter;
			string headerRowLine;
			int numberOfChunks, colIndex;
			string outFile;
			string rowLine;
			StreamWriter sw;

			var fileNameProvider = new UniqueFileNamer(CancellationToken);

			var filePaths = new List<string>();

			fileReader = DelimitedLinesParser.ParseFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting, CancellationToken);
			try
			{
				// A source with no lines at all gives a single zero-byte output file.
				if (fileReader.EndOfStream)
				{
					return GenerateEmptyFile();
				}
				// Row numbers for messages start after the skipped lines and the header, so they
				// match the line numbers in the source file.
				var rowsRead = SkipLines + 1;
				colIndex = GetIndexOfColumnName(GetColumnNames(fileReader, out headerRowLine), ColumnName, rowsRead);

				try
				{
					while (!fileReader.EndOfStream)
					{
						CancellationToken.ThrowIfCancellationRequested();
						if (!NextGetColumnValue(fileReader, colIndex, ref rowsRead, out rowLine, out columnValue))
							continue; // Empty row
						// A known value only has its row written in this pass if its group belongs
						// to chunk 1; rows of later-chunk groups wait for that chunk's pass.
						if (streamWriters.ContainsKey(columnValue))
						{
							if (streamWriters[columnValue].Item1 == 1)
							{
								// Group of the first chunk
								streamWriters[columnValue].Item3.WriteLine(rowLine);
							}
							continue;
						}
						// Example: with 600,000 distinct values, values 1 to 250,000 go to chunk
						// 1, 250,001 to 500,000 to chunk 2 and the rest to chunk 3, so the file is
						// read three times.
						if (capacity == 0)
						{
							chunkIndex++;
							capacity = chunkSize;
							// The 1,000,001st distinct value raises chunkIndex to 5, which is over
							// the four-chunk cap and throws.
							if (chunkIndex > SplitByOneOperationMaxTables / chunkSize)
								throw new Exception("Whoa! Too many chunks. " +
									"Something gone wrong? To avoid problems in the future, we don't allow splitting one column into more than 1000000 files/tables.");
						}
						capacity--;
						// The name is stored in the tuple so that a later pass builds the same
						// path for the group.
						col = fileNameProvider.MakeUniqueFileName(columnValue);
						if (chunkIndex == 1)
						{
							// Create new groups from the first chunk only
							outFile = _tempFileNamer.BuildPath(col);
							newStreamWriter = new StreamWriter(outFile, false, Encoding);
							newStreamWriter.WriteLine(headerRowLine);
							newStreamWriter.WriteLine(rowLine);
							streamWriters[columnValue] = new Tuple<int, string, StreamWriter>(chunkIndex, col, newStreamWriter);
							filePaths.Add(outFile);
						}
						else
						{
							// Create new stub for the column name so we can distinguish an empty groups
							// Reuse names of empty groups (that don't have any rows)
							streamWriters[columnValue] = new Tuple<int, string, StreamWriter>(chunkIndex, col, null);
						}
					}
				}
				finally
				{
					// Close all the open writers.
					CloseAllWriters(streamWriters, 1);
				}
			}
			finally
			{
				if (fileReader != null)
				{
					fileReader.Dispose();
				}
			}
			// Go to the second and next chunks.
			numberOfChunks = chunkIndex;
			// Each later pass rereads the whole file but writes only the rows whose group was
			// assigned to chunk i, so at most one chunk's writers are open at a time.
			if (numberOfChunks > 1)
			{
				var rows2ReadFast = 200000; // This much rows we can return for processing in one step.
				for (i = 2; i <= numberOfChunks; i++)
				{
					// Quoting is handled with the same IgnoreQuoting setting as in the first pass,
					// so each line splits the same way it did in the first pass.
					parser = DelimitedLinesParser.ParseFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting, CancellationToken);
					try
					{
						// Skips the leading lines and the header line, since headerRowLine is
						// already known from the first pass.
						parser.SkipLines(SkipLines + 1, rows2ReadFast);
						// Starts numbering where the first pass did, so messages point at the same
						// source lines.
						var rowNumber = SkipLines + 1;
						try
						{
							while (!parser.EndOfStream)
							{
								CancellationToken.ThrowIfCancellationRequested();
								if (!NextGetColumnValue(parser, colIndex, ref rowNumber, out rowLine, out columnValue))
									continue; // Empty row
								// Every key value was registered during the first pass, so a value
								// that is missing here means the second read of the file differed
								// from the first.
								if (!streamWriters.ContainsKey(columnValue))
								{
									throw new Exception(
										$"Can't process the line #{rowNumber} of the file: the value of the key column {ColumnName.ColumnName()} was not found in the first pass.");
								}
								// Groups of chunk 1 were finished in the first pass, and groups of
								// other chunks are written in their own pass.
								if (streamWriters[columnValue].Item1 != i)
								{
									continue; // Skip all the rows that are not of the current chunk
								}
								// Found an appropriate chunk of rows
								// Avoid writing header into a non-empty group.
								if (streamWriters[columnValue].Item3 == null)
								{
									// Create a new resulting file.
									outFile = _tempFileNamer.BuildPath(streamWriters[columnValue].Item2);
									sw = new StreamWriter(outFile, false, Encoding);
									sw.WriteLine(headerRowLine);
									streamWriters[columnValue] = new Tuple<int, string, StreamWriter>(
										streamWriters[columnValue].Item1,
										streamWriters[columnValue].Item2, sw);
									// Track each created file (table) for output
									filePaths.Add(outFile);
								}
								streamWriters[columnValue].Item3.WriteLine(rowLine);
							}
							// File chunk processing complete
						}
						finally
						{
							// Close all the open writers.
							CloseAllWriters(streamWriters, i);
						}
					}
					finally
					{
						if (parser != null)
						{
							parser.Dispose();
						}
					}
				}
			}
			// Reached when the header exists but every data line was blank.
			if (filePaths.Count == 0)
			{
				// Empty table but the header is known.
				return GenerateEmptyFile(headerRowLine);
			}
			return filePaths;
		}

		bool NextGetColumnValue(DelimitedLinesParser parser, int colIndex, ref int rowsRead, out string rowLines, out string columnValue)
		{
			List<string> cols = null;
			// Skips blank lines and counts each line read, so rowsRead keeps tracking the source
			// line number; at end of stream it returns false with both outputs set to null.
			do
			{
				ParsedLine line = parser.ParseLine(0, out rowLines);
				if (line == null)
				{
					columnValue = null;
					rowLines = null;
					return false; // Reached EOS.
				}
				cols = line.Values;
				rowsRead += 1;
			} while (string.IsNullOrWhiteSpace(rowLines));

			// A parser error on the row is raised with its line number instead of splitting on a
			// wrongly parsed value.
			if (!string.IsNullOrEmpty(parser.ErrorMessage))
				throw new Exception($"The following error occurred while parsing the line #{rowsRead}:" + Environment.NewLine + parser.ErrorMessage);

			// A row with fewer fields than the key column's index cannot be placed in a group, so
			// the split stops.
			if (cols.Count <= colIndex)
				throw new Exception($"The line #{rowsRead} of the file doesn't have a value of the key column {ColumnName.ColumnName()}.");

			columnValue = cols[colIndex];

			return true;
		}

		private void CloseAllWriters(Dictionary<string, Tuple<int, string, StreamWriter>> dict, int chunkIndex)
		{
			// The keys are copied into a list first, because each closed entry is written back
			// into the same dictionary; a tuple cannot be changed, so it is replaced with a
			// null-writer copy.
			foreach (var cw in dict.Where(kv => kv.Value.Item1 == chunkIndex && kv.Value.Item3 != null).Select(v => v.Key).ToList())
			{
				var tpl = dict[cw];
				tpl.Item3.Dispose();
				dict[cw] = new Tuple<int, string, StreamWriter>(tpl.Item1, tpl.Item2, null);
			};
		}

		/// <summary>
		/// Reads raw lines with no field parsing, so blank lines and malformed rows are copied and
		/// counted like any other row.
		/// </summary>
		private List<string> SplitByRowCount()
		{
			StreamWriter newStreamWriter;
			DelimitedLinesParser fileReader;
			List<string> filePaths;
			long rowsRead;
			string col;
			string outFile;
			string chunkName;
			string rowLines;
			// Example: with ChunkSize 1000, rows 0 to 999 give chunk "00000001" and row 1000 gives
			// "00000002".
			long? colNr = ChunkSize.HasValue ? ChunkSize.Value : null;
			string headerRowLine;
			if (!ChunkSize.HasValue)
			{
				throw new Exception(@"Invalid chunk size value.");
			}
			fileReader = DelimitedLinesParser.ParseFile(SourceFile, Encoding, TextSeparator, IgnoreQuoting, CancellationToken);
			try
			{
				// A source with no lines at all gives a single zero-byte output file, as in
				// by-column mode.
				if (fileReader.EndOfStream)
				{
					return GenerateEmptyFile();
				}

				// Only the raw header line is needed here; the parsed names are read to move past
				// the header and to validate it.
				GetColumnNames(fileReader, out headerRowLine);

				filePaths = new List<string>();
				rowsRead = 0;
				col = null;
				newStreamWriter = null;
				try
				{
					while (!fileReader.EndOfStream)
					{
						CancellationToken.ThrowIfCancellationRequested();
						rowLines = fileReader.ReadLine(0);
						// Integer division puts each run of ChunkSize consecutive rows into the
						// same chunk number.
						var rowNumber = rowsRead / colNr;
						// Zero-padding to eight digits keeps the chunk names sorting in row order.
						chunkName = (rowNumber + 1).ToString().PadLeft(8, '0');
						// Chunk names only increase, so a file is closed once and never reopened.
						if (col == null || chunkName != col)
						{
							if (newStreamWriter != null)
							{
								newStreamWriter.Dispose();
							}
							col = chunkName;
							outFile = _tempFileNamer.BuildPath(chunkName);
							newStreamWriter = new StreamWriter(outFile, false, Encoding);
							newStreamWriter.WriteLine(headerRowLine);
							// Track each created file (table) for output
							filePaths.Add(outFile);
						}
						newStreamWriter.WriteLine(rowLines);
						rowsRead++;
					}
				}
				finally
				{
					// Closes the last chunk's writer, or the open one if an exception or
					// cancellation stopped the loop.
					if (newStreamWriter != null)
					{
						newStreamWriter.Dispose();
					}
				}
				// We haven't found any records and the header is known.
				if (filePaths.Count == 0)
				{
					// Empty table but the header is known.
					return GenerateEmptyFile(headerRowLine);
				}
				return filePaths;
			}
			finally
			{
				if (fileReader != null)
				{
					fileReader.Dispose();
				}
			}
		}

		/// <summary>
		/// Extracts column names from the parser.
		/// </summary>
		private List<string> GetColumnNames(DelimitedLinesParser parser, out string rowLines)
		{
			// Skips SkipLines lines, then parses the next line as the header and returns its raw
			// text through rowLines.
			var headerCols = parser.SkipLinesAndParseHeaders(SkipLines, 200000, out rowLines);
			if (headerCols != null && !string.IsNullOrEmpty(headerCols.ParsingError))
				throw new Exception($"The following error occurred while parsing the header line #{SkipLines + 1}:" + Environment.NewLine + parser.ErrorMessage);

			// A missing header or one with no fields leaves nothing to copy into the outputs, so
			// the split stops.
			if (headerCols == null || headerCols.Values.IsListNullOrEmpty())
				throw new Exception($"The header line #{SkipLines + 1} couldn't be parsed.");

			return headerCols.Values;
		}

		/// <summary>
		/// Returns the dataset with the paths of the resulting files.
		/// </summary>
		private Dataset GenerateResultsTable(List<string> columnNames)
		{
			// One text cell per written file, in the order the files were created.
			var col = new ColumnBuilder("Path");
			columnNames.ForEach(x => col.Add(Cell.NewText(x)));
			return new Dataset(new[] { col.ToField() });
		}

		/// <summary>
		/// Creates an empty resulting file and returns its path.
		/// </summary>
		private List<string> GenerateEmptyFile()
		{
			// Built from an empty name, so this path is the same one the header-only variant uses.
			var path = _tempFileNamer.BuildPath(string.Empty);
			File.Create(path).Dispose();
			return new List<string> { path };
		}

		/// <summary>
		/// Creates a file with only the header line.
		/// </summary>
		private List<string> GenerateEmptyFile(string headerRowLine)
		{
			// Called only after a header was parsed, so a blank header here stops the split.
			if (string.IsNullOrWhiteSpace(headerRowLine))
			{
				throw new ArgumentException(@"Header row is empty.");
			}
			var path = _tempFileNamer.BuildPath(string.Empty);
			// Writes the header without a trailing line break, and the file holds no data rows.
			File.WriteAllText(path, headerRowLine, Encoding);
			return new List<string> { path };
		}

		/// <returns>Index of the column in case it's found in the header row. Or generates an exception, if it's not found.</returns>
		private static int GetIndexOfColumnName(List<string> headerRow, string colNameRequired, int line)
		{
			// Matching uses the sanitized header names, so ColumnName must equal the sanitized
			// form, with ordinal, case-sensitive string equality.
			var cols = new List<string>(Sanitizer.sanitizeColumnNames(headerRow));
			// If the same sanitized name appears more than once, IndexOf returns its first
			// occurrence.
			var index = cols.IndexOf(colNameRequired);
			if (index < 0)
			{
				throw new Exception($"The key column {colNameRequired.ColumnName()} of type Text was not detected in the line #{line}.");
			}
			return index;
		}
	}
}
