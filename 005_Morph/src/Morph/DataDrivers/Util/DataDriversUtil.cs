/*
 * Shared static helpers for data drivers, with no state kept between calls. Encoding detection
 * flows from GetEncoding through DetectEncoding, which reads the first five bytes, to
 * DetectEncodingFromBytes for the byte-order mark and EncodingToEncodingType for the driver enum.
 * TryDetectParsingOptionsForDelimitedFile uses the same mark check before handing a text sample to
 * DelimitedTextUtils. The column-name helpers fill blank names with a resolved prefix plus a
 * 1-based counter and then pass them to Sanitizer. The missing-column and index helpers match
 * selected names against actual ones. The remaining methods run external processes, allocate
 * column-major cell arrays and run cleanup under a timeout.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.FSContracts;
using Project = Morph.CSContracts.Project;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Util
{
  /// <summary>
  /// Provides functions and definitions common for all data drivers
  /// </summary>
  public static class DataDriversUtil
  {
    internal static string GetAssemblyDirectory()
    {
      // Uses the location of the assembly that contains this code, not the calling assembly.
      return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
    }

    /// <summary>
    /// Runs an external program and returns the process exit code
    /// </summary>
    /// <param name="fileName">The file name of the executable</param>
    /// <param name="arguments">The arguments to pass to the process</param>
    /// <returns>The program exit code</returns>
    public static int RunExternalProgram(string fileName, string arguments, CancellationToken token)
    {
      // Output is not redirected here, so both captured strings come back empty and are discarded.
      string standardOutput, standardError;
      return RunExternalProgramInternal(fileName, arguments, token, false, out standardOutput, out standardError);
    }

    /// <summary>
    /// Redirects and captures both streams; each captured string holds the non-empty lines, each
    /// ending with a line break.
    /// </summary>
    public static int RunExternalProgram(string fileName, string arguments, CancellationToken token, out string standartOutput, out string standartError)
    {
      return RunExternalProgramInternal(fileName, arguments, token, true, out standartOutput, out standartError);
    }

    private static int RunExternalProgramInternal(string fileName, string arguments, CancellationToken token, bool captureOutput, out string standardOutput, out string standardError)
    {
      // Cancellation is checked only before the process starts and while waiting for it to exit.
      token.ThrowIfCancellationRequested();
      StringBuilder outputBuilder = null;
      StringBuilder errorBuilder = null;
      Process process = new Process();
      process.StartInfo.FileName = fileName;
      process.StartInfo.Arguments = arguments;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.CreateNoWindow = true;
      if (captureOutput)
      {
        outputBuilder = new StringBuilder();
        errorBuilder = new StringBuilder();
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        // Handlers are attached before Start so that no lines are lost once asynchronous reading
        // begins.
        process.OutputDataReceived += (sender, e) =>
        {
          // Null marks the end of the stream, and empty lines are dropped as well, so blank lines
          // in the program's output do not appear in the captured text.
          if (!string.IsNullOrEmpty(e.Data))
            outputBuilder.AppendLine(e.Data);
        };
        process.ErrorDataReceived += (sender, e) =>
        {
          if (!string.IsNullOrEmpty(e.Data))
            errorBuilder.AppendLine(e.Data);
        };
      }
      process.Start();
      if (captureOutput)
      {
        // Asynchronous reading can only begin after Start, and both streams are drained so that a
        // full pipe cannot block the child.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
      }
      // The parameterless WaitForExit also waits for redirected asynchronous output to finish, so
      // the builders are complete when read below. If the token is cancelled, Wait throws
      // OperationCanceledException, but the process itself is not stopped here.
      Task.Run(() => process.WaitForExit()).Wait(token);
      if (captureOutput)
      {
        standardOutput = outputBuilder.ToString();
        standardError = errorBuilder.ToString();
      }
      else
      {
        standardOutput = string.Empty;
        standardError = string.Empty;
      }
      return process.ExitCode;
    }

    public static byte[] ReadStreamBytes(Stream stream, int count)
    {
      // The buffer holds the smaller of the whole stream length and count, e.g. a 3-byte stream
      // with count 10 gives 3 bytes. ReadExactly then fills it from the current position or
      // throws.
      byte[] buffer = new byte[Math.Min((int)stream.Length, count)];
      stream.ReadExactly(buffer, 0, buffer.Length);
      return buffer;
    }

    public static List<string> GenerateDefaultColumnNames(int numberOfColumns)
    {
      // Zero gives an empty list, while a negative count makes the List constructor throw
      // ArgumentOutOfRangeException.
      List<string> columnNames = new List<string>(numberOfColumns);
      for (int i = 0; i < numberOfColumns; i++)
      {
        // Numbering is 1-based: the resolved prefix followed by 1, 2, … up to numberOfColumns.
        columnNames.Add(StringResolver.Lookup(-1523332016) + (i + 1).ToString());
      }
      return columnNames;
    }

    public static List<string> GetColumnNamesFromCells(Cell[][] cells, bool columnsDontHaveHeaders, CancellationToken token)
    {
      token.ThrowIfCancellationRequested();
      List<string> columnNames = new List<string>();
      // Null or empty input returns null rather than an empty list.
      if (CollectionUtil.IsListNullOrEmpty(cells))
        return null;
      if (columnsDontHaveHeaders)
        return GenerateDefaultColumnNames(cells.Length);
      int emptyNameCounter = 1;
      for (int i = 0; i <= cells.Length - 1; i++)
      {
        // Row 0 of each column is taken as its header, so every column array needs at least one
        // cell.
        string content = cells[i][0].Content;
        if (!string.IsNullOrWhiteSpace(content))
        {
          columnNames.Add(content);
        }
        else
        {
          // The counter advances only on blank headers, so headers "A", "", "B", " " become A,
          // prefix1, B, prefix2 before sanitizing.
          columnNames.Add(StringResolver.Lookup(-1523332016) + emptyNameCounter.ToString());
          emptyNameCounter++;
        }
      }
      token.ThrowIfCancellationRequested();
      columnNames = new List<string>(Sanitizer.sanitizeColumnNames(columnNames));
      return columnNames;
    }

    /// <summary>
    /// Fills blank names the same way as GetColumnNamesFromCells and keeps positions, so the input
    /// and filled arrays have equal length.
    /// </summary>
    public static IEnumerable<string> FillAndSanitizeColumnNames(IList<string> columnNames, CancellationToken cancellationToken)
    {
      string[] filledNames = new string[columnNames.Count];
      int emptyNameCounter = 1;
      for (int i = 0; i < columnNames.Count; i++)
      {
        if (!string.IsNullOrWhiteSpace(columnNames[i]))
        {
          filledNames[i] = columnNames[i];
        }
        else
        {
          filledNames[i] = StringResolver.Lookup(-1523332016) + emptyNameCounter.ToString();
          emptyNameCounter++;
        }
      }
      cancellationToken.ThrowIfCancellationRequested();
      return Sanitizer.sanitizeColumnNames(filledNames);
    }

    public static List<string> FindMissingColumns(IEnumerable<string> selectedColumns, IEnumerable<string> actualColumns)
    {
      List<string> missingColumns = new List<string>();
      // A HashSet passed in is reused as is, along with its comparer; any other sequence is copied
      // into a default-comparer set.
      HashSet<string> actualSet = actualColumns as HashSet<string>;
      if (actualSet == null)
        actualSet = new HashSet<string>(actualColumns);
      // Output keeps the order and duplicates of selectedColumns, e.g. selected [A, X, X] against
      // [A, B] gives [X, X].
      foreach (string column in selectedColumns)
      {
        if (!actualSet.Contains(column))
          missingColumns.Add(column);
      }
      return missingColumns;
    }

    public static void CheckMissingColumns(IEnumerable<string> selectedColumns, IEnumerable<string> actualColumns, string exceptionMessage = null)
    {
      List<string> missingColumns = FindMissingColumns(selectedColumns, actualColumns);
      if (missingColumns.Count > 0)
      {
        // Without a custom message, the wording is chosen by count (one name or several) and
        // localized. A custom message is used directly as the format string, with the joined names
        // as argument {0}.
        if (exceptionMessage == null)
        {
          if (missingColumns.Count == 1)
            throw new Exception(string.Format(Localize(StringResolver.Lookup(-1523491578)), ContractsUtil.ColumnNames(missingColumns)));
          throw new Exception(string.Format(Localize(StringResolver.Lookup(-1523491606)), ContractsUtil.ColumnNames(missingColumns)));
        }
        throw new Exception(string.Format(exceptionMessage, ContractsUtil.ColumnNames(missingColumns)));
      }
    }

    public static void CheckMissingColumns(IEnumerable<string> selectedColumns, Dataset dataset, string exceptionMessage = null)
    {
      // Compares against the dataset's field names.
      CheckMissingColumns(selectedColumns, dataset.FieldNames, exceptionMessage);
    }

    public static List<int> GetFieldIndexes(Dataset dataset, IList<string> fieldNames, bool processAllFields)
    {
      // With processAllFields, fieldNames is ignored and 0 to Width-1 is returned.
      if (processAllFields)
      {
        List<int> allIndexes = new List<int>(dataset.Width);
        for (int i = 0; i < dataset.Width; i++)
        {
          allIndexes.Add(i);
        }
        return allIndexes;
      }
      List<int> indexes = new List<int>(fieldNames.Count);
      for (int i = 0; i < fieldNames.Count; i++)
      {
        FSharpOption<int> index = dataset.FindFieldIndex(fieldNames[i]);
        // Names that are not found are skipped silently, so the result can be shorter than
        // fieldNames and the positions no longer line up.
        if (OptionExt.IsSome(index))
          indexes.Add(index.Value);
      }
      return indexes;
    }

    public static List<int> GetColumnIndexesToLoad(List<string> fileColumnNames, List<string> selectedColumnNames, bool loadAllColumns)
    {
      // With loadAllColumns, selectedColumnNames is ignored and every file column index is
      // returned in order.
      if (loadAllColumns)
      {
        List<int> indexes = new List<int>(fileColumnNames.Count);
        for (int i = 0; i <= fileColumnNames.Count - 1; i++)
        {
          indexes.Add(i);
        }
        return indexes;
      }
      return GetColumnIndexesToLoad(fileColumnNames, selectedColumnNames);
    }

    public static List<int> GetColumnIndexesToLoad(List<string> fileColumnNames, List<string> selectedColumnNames)
    {
      // Null or empty selection yields an empty list, not all columns.
      if (CollectionUtil.IsListNullOrEmpty(selectedColumnNames))
        return new List<int>();
      List<int> indexes = new List<int>(selectedColumnNames.Count);
      foreach (string columnName in selectedColumnNames)
      {
        // IndexOf is linear, uses the first match and is case-sensitive. For file [A, B, C] and
        // selection [C, X, A], the result is [2, 0]: the order follows the selection and unknown
        // names are dropped.
        int index = fileColumnNames.IndexOf(columnName);
        if (index >= 0)
          indexes.Add(index);
      }
      return indexes;
    }

    public static bool TryGetEncoding(TypifiedPath fileName, Project project, ParameterCollection parameters, out TextEncodingType textEncoding, MetaDataset firstInput = null)
    {
      // Any failure, including path resolution, file checks or I/O, becomes false with the default
      // enum value.
      try
      {
        textEncoding = GetEncoding(fileName, project, parameters, firstInput);
        return true;
      }
      catch (Exception)
      {
        textEncoding = default;
        return false;
      }
    }

    public static bool TryGetEncoding(string fileName, out TextEncodingType textEncoding)
    {
      try
      {
        textEncoding = GetEncoding(fileName);
        return true;
      }
      catch (Exception)
      {
        textEncoding = default;
        return false;
      }
    }

    public static TextEncodingType GetEncoding(TypifiedPath fileName, Project project, ParameterCollection parameters, MetaDataset firstInput = null)
    {
      // Resolves the typed path against project and parameters before detection.
      return GetEncoding(MorphUtil.GetTypifiedPathValue(fileName, project, parameters, true, firstInput));
    }

    public static TextEncodingType GetEncoding(string fileName)
    {
      // Runs before detection, so a failing check surfaces as an exception, which the Try variants
      // turn into false.
      FileSystemUtil.CheckFile(fileName, true);
      return EncodingToEncodingType(DetectEncoding(fileName));
    }

    public static Encoding DetectEncodingFromBytes(byte[] buffer)
    {
      // Fewer than five bytes always yields Encoding.Default, even when a shorter mark is present.
      if (buffer.Length < 5)
        return Encoding.Default;
      // The checks are ordered: the longer four-byte little-endian mark must be tested before its
      // two-byte prefix, or it would be read as UTF-16.
      if (buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
        return Encoding.UTF8;
      if (buffer[0] == 0xFE && buffer[1] == 0xFF)
        return Encoding.BigEndianUnicode;
      // The little-endian UTF-32 mark (the UTF-32 export's) starts as the Unicode mark FF FE.
      if (buffer[0] == 0xFF && buffer[1] == 0xFE && buffer[2] == 0 && buffer[3] == 0)
        return Encoding.UTF32;
      if (buffer[0] == 0xFF && buffer[1] == 0xFE)
        return Encoding.Unicode;
      // The UTF-32 check compares a big-endian mark, yet Encoding.UTF32 is little-endian.
      if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xFE && buffer[3] == 0xFF)
        return Encoding.UTF32;
      if (buffer[0] == 0x2B && buffer[1] == 0x2F && buffer[2] == 0x76)
        return Encoding.UTF7;
      // Data without a recognised mark falls back to Encoding.Default.
      return Encoding.Default;
    }

    public static TextEncodingType EncodingToEncodingType(Encoding enc)
    {
      // Uses reference comparison against the static Encoding instances returned by
      // DetectEncodingFromBytes. Any other instance, Encoding.Default included, maps to UTF8.
      if (enc == Encoding.BigEndianUnicode)
        return TextEncodingType.BigEndianUnicode;
      if (enc == Encoding.Unicode)
        return TextEncodingType.Unicode;
      if (enc == Encoding.UTF32)
        return TextEncodingType.UTF32;
      if (enc == Encoding.UTF8)
        return TextEncodingType.UTF8;
      if (enc == Encoding.UTF7)
        return TextEncodingType.UTF7;
      return TextEncodingType.UTF8;
    }

    public static Encoding DetectEncoding(string fileName)
    {
      FileInfo fileInfo = new FileInfo(fileName);
      // Short files are answered without opening them, matching the five-byte minimum in
      // DetectEncodingFromBytes.
      if (fileInfo.Length < 5L)
        return Encoding.Default;
      byte[] buffer = new byte[5];
      using (FileStream stream = FileSystemUtil.OpenFileForImport(fileName))
      {
        stream.ReadExactly(buffer, 0, 5);
      }
      return DetectEncodingFromBytes(buffer);
    }

    public static bool TryDetectParsingOptionsForDelimitedFile(string fileName, TextSeparatorType defaultDelimiter, DecimalSeparator defaultDecSeparator, ThousandSeparator defaultGroupSeparator, char[] delimiterCandidates, out DefaultDelimitedParserArgs options)
    {
      // A Custom delimiter type, or one that maps to more than one character, falls back to a
      // comma.
      char[] delimiterChars = defaultDelimiter != TextSeparatorType.Custom ? TextSeparator.TextSeparatorToChars(defaultDelimiter, string.Empty) : new char[] { ',' };
      char fallbackDelimiter = delimiterChars.Length == 1 ? delimiterChars[0] : ',';
      FallbackParsingOptions fallbackOptions = new FallbackParsingOptions
      {
        FallbackDelimiter = fallbackDelimiter,
        FallbackDecimalSeparator = TextUtil.DecimalSeparatorToChar(defaultDecSeparator),
        FallbackDecimalGroupSeparator = TextUtil.ThousandSeparatorToChar(defaultGroupSeparator, defaultDecSeparator)
      };
      // Options are filled with the caller's defaults before anything can fail, so the out value
      // is always usable even when false is returned.
      options = new DefaultDelimitedParserArgs(defaultDelimiter, defaultDecSeparator, defaultGroupSeparator, TextEncodingType.UTF8, 0, false);
      byte[] bom = new byte[5];
      char[] buffer = new char[16384];
      int charsRead = -1;
      try
      {
        FileInfo fileInfo = new FileInfo(fileName);
        // Files under eight bytes are rejected as too short to analyse.
        if (fileInfo.Length < 8L)
          return false;
        using (FileStream stream = FileSystemUtil.OpenFileForImport(fileName))
        {
          stream.Read(bom, 0, 5);
          // Rewinds so the reader sees the mark. The reader is told not to detect marks itself, so
          // only the encoding chosen here decides.
          stream.Seek(0L, SeekOrigin.Begin);
          Encoding encoding = DetectEncodingFromBytes(bom);
          options.EncodingType = EncodingToEncodingType(encoding);
          // The reader leaves the stream open because the outer using owns and disposes it.
          using (StreamReader reader = new StreamReader(stream, encoding, false, 16384, true))
          {
            // Only a single Read is made, so detection sees at most the first 16384 characters and
            // possibly fewer.
            charsRead = reader.Read(buffer, 0, buffer.Length);
          }
        }
        // Detection runs without cancellation; an exception from here on turns the result into
        // false, but any fields already set stay in options.
        DetectedParsingArgs detected = DelimitedTextUtils.DetectParsingOptions(buffer.AsSpan(0, charsRead), fallbackOptions, delimiterCandidates, CancellationToken.None);
        options.SkipLines = detected.NumLeadingEmptyLines;
        options.ColumnsDontHaveHeaders = !detected.ColumnsHaveHeaders;
        // The detected single character is turned back into the driver's separator enum through
        // its string form.
        TextSeparator separator = TextSeparator.TextSeparatorFromString(new string(detected.TextDelimiter, 1));
        options.Delimiter = separator.SeparatorType;
        // Unrecognised characters fall back to the caller's defaults.
        options.DecimalSeparator = TextUtil.DecimalSeparatorFromChar(detected.DecimalSeparator, defaultDecSeparator);
        options.GroupSeparator = TextUtil.ThousandSeparatorFromChar(detected.DecimalGroupSeparator, defaultGroupSeparator);
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    public static bool TryDetectParsingOptionsForString(string delimitedText, TextSeparatorType defaultDelimiter, DecimalSeparator defaultDecSeparator, ThousandSeparator defaultGroupSeparator, char[] delimiterCandidates, out DefaultDelimitedParserArgs options)
    {
      // Unlike the file variant, this calls TextSeparatorToChars for every delimiter type, Custom
      // included.
      char[] delimiterChars = TextSeparator.TextSeparatorToChars(defaultDelimiter, string.Empty);
      char fallbackDelimiter = delimiterChars.Length == 1 ? delimiterChars[0] : ',';
      FallbackParsingOptions fallbackOptions = new FallbackParsingOptions
      {
        FallbackDelimiter = fallbackDelimiter,
        FallbackDecimalSeparator = TextUtil.DecimalSeparatorToChar(defaultDecSeparator),
        FallbackDecimalGroupSeparator = TextUtil.ThousandSeparatorToChar(defaultGroupSeparator, defaultDecSeparator)
      };
      // EncodingType is fixed to Unicode here and never changed by detection.
      options = new DefaultDelimitedParserArgs(defaultDelimiter, defaultDecSeparator, defaultGroupSeparator, TextEncodingType.Unicode, 0, false);
      // Null or empty text returns false with the defaults already set.
      if (string.IsNullOrEmpty(delimitedText))
        return false;
      DetectedParsingArgs detected = DelimitedTextUtils.DetectParsingOptions(delimitedText.AsSpan(), fallbackOptions, delimiterCandidates, CancellationToken.None);
      options.SkipLines = detected.NumLeadingEmptyLines;
      options.ColumnsDontHaveHeaders = !detected.ColumnsHaveHeaders;
      TextSeparator separator = TextSeparator.TextSeparatorFromString(new string(detected.TextDelimiter, 1));
      options.Delimiter = separator.SeparatorType;
      options.DecimalSeparator = TextUtil.DecimalSeparatorFromChar(detected.DecimalSeparator, defaultDecSeparator);
      options.GroupSeparator = TextUtil.ThousandSeparatorFromChar(detected.DecimalGroupSeparator, defaultGroupSeparator);
      return true;
    }

    public static Dictionary<string, ColumnFormat> GetColumnFormats(IDataset dataset)
    {
      // ToDictionary throws if two fields share a name.
      return dataset.Fields.ToDictionary(field => field.Name, field => field.MetaColumn.Format);
    }

    public static ColumnFormat[] GetColumnFormatsArray(Dataset dataset)
    {
      // The formats keep field order, so array index equals field index.
      return Array.ConvertAll<Field, ColumnFormat>(dataset.Fields, field => field.MetaColumn.Format);
    }

    public static Cell[][] AllocateCellsArray(int cols, int rows, CancellationToken token)
    {
      // Cells are column-major: cells[column][row], matching how GetColumnNamesFromCells reads
      // headers.
      Cell[][] cells = new Cell[cols][];
      for (int i = 0; i < cols; i++)
      {
        // Cancellation is checked once per column allocation.
        token.ThrowIfCancellationRequested();
        cells[i] = new Cell[rows];
      }
      return cells;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddEmptyRows(IProtoColumn[] protoColumns, int numberOfEmptyRows)
    {
      // Arguments are validated before any column changes; zero rows is allowed and does nothing.
      if (protoColumns == null)
        throw new ArgumentNullException(StringResolver.Lookup(-1523491633));
      if (numberOfEmptyRows < 0)
        throw new ArgumentException(StringResolver.Lookup(-1523341540), StringResolver.Lookup(-1523491646));
      for (int i = 0; i < protoColumns.Length; i++)
      {
        IProtoColumn column = protoColumns[i];
        for (int j = 0; j < numberOfEmptyRows; j++)
        {
          // Each column receives the same number of empty entries, so equal-length columns stay
          // equal.
          column.AddNothing();
        }
      }
    }

    public static async Task RunCleanupWithTimeout(Func<CancellationToken, Task> cleanupFunc, int cleanupTimeoutInMilliseconds, bool ignoreExceptions = true)
    {
      try
      {
        // Runs with no outer cancellation. When ignoreExceptions is false, the filter does not
        // match and any exception from the timed cleanup propagates.
        await TaskUtil.AddTimeout(cleanupFunc, cleanupTimeoutInMilliseconds, null, false, CancellationToken.None);
      }
      catch (Exception) when (ignoreExceptions)
      {
      }
    }

    public static async Task<IReadOnlyCollection<string>> RunCleanupWithTimeout(Func<CancellationToken, Task> cleanupFunc, int cleanupTimeoutInMilliseconds, Exception initialException, string cleanupExceptionMessage)
    {
      // Capturing keeps the original stack trace for the later rethrow.
      ExceptionDispatchInfo initialExceptionInfo = null;
      if (initialException != null)
        initialExceptionInfo = ExceptionDispatchInfo.Capture(initialException);
      try
      {
        await TaskUtil.AddTimeout(cleanupFunc, cleanupTimeoutInMilliseconds, null, false, CancellationToken.None);
      }
      catch (Exception ex)
      {
        // If cleanup fails after an earlier failure, both are thrown together: the original first,
        // then the cleanup error, wrapped in the message when one is given.
        if (initialException != null)
        {
          if (cleanupExceptionMessage != null)
            ex = new Exception(cleanupExceptionMessage, ex);
          throw new AggregateException(new Exception[] { initialExceptionInfo.SourceException, ex });
        }
        // If cleanup fails with no earlier failure, the error becomes a single warning string
        // instead of an exception.
        string warning = cleanupExceptionMessage != null
          ? HelperUtil.CreateWarningText(cleanupExceptionMessage, ex, null)
          : HelperUtil.FlattenExceptionMessage(ex, null);
        return new string[] { warning };
      }
      // If cleanup succeeds, an earlier failure is rethrown unchanged; otherwise an empty
      // collection means no warnings.
      if (initialException != null)
        initialExceptionInfo.Throw();
      return Array.Empty<string>();
    }

    private static string Localize(string text)
    {
      return Localizer.Localize(text);
    }
  }

  /// <summary>
  /// Mutable value type, so copies made by assignment or by passing it as an argument do not share
  /// later field changes.
  /// </summary>
  public struct DefaultDelimitedParserArgs
  {
    public TextSeparatorType Delimiter;
    public DecimalSeparator DecimalSeparator;
    public ThousandSeparator GroupSeparator;
    public TextEncodingType EncodingType;
    /// <summary>
    /// Number of leading lines to skip, taken from the detected count of leading empty lines.
    /// </summary>
    public int SkipLines;
    /// <summary>
    /// Inverse of the detector's ColumnsHaveHeaders flag.
    /// </summary>
    public bool ColumnsDontHaveHeaders;

    public DefaultDelimitedParserArgs(TextSeparatorType delimiter, DecimalSeparator decSeparator, ThousandSeparator groupSeparator, TextEncodingType encodingType = TextEncodingType.UTF8, int skipLines = 0, bool colsDontHaveHeaders = false)
    {
      Delimiter = delimiter;
      DecimalSeparator = decSeparator;
      GroupSeparator = groupSeparator;
      EncodingType = encodingType;
      SkipLines = skipLines;
      ColumnsDontHaveHeaders = colsDontHaveHeaders;
    }
  }
}
