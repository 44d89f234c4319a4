using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

/// <summary>
/// Writes a dataset to a delimited text file: an optional header line, then one line per row,
/// values joined by the separator and lines joined by CRLF (no line break after the last one).
/// A new file is written through a temp file, so a failed export leaves the target as it was;
/// in append mode the rows go to the end of an existing file, without a header unless the file
/// is empty.
/// </summary>
public sealed class DelimitedTextExportDriver
{
    private const string LineBreak = "\r\n";

    private readonly string fileName;
    private readonly DelimitedTextExportDriverOptions options;
    private readonly Dataset dataset;
    private readonly CancellationToken cancellationToken;

    public DelimitedTextExportDriver(string fileName, DelimitedTextExportDriverOptions options, Dataset dataset, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new Exception("File name undefined");
        }
        if (dataset == null)
        {
            throw new ArgumentNullException(nameof(dataset));
        }
        // NoSeparator gives an empty separator: the values are written side by side.
        if (options.Separator == null)
        {
            throw new ArgumentException("The text separator is not specified", nameof(options));
        }
        if (options.Encoding == null)
        {
            throw new ArgumentException("The encoding is not specified", nameof(options));
        }

        this.fileName = fileName;
        this.options = options;
        this.dataset = dataset;
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Exports the fields to a new file with the quick-export options (tab separated, UTF-8).
    /// </summary>
    public static void RunQuickExport(string fileName, Field[] fields, CancellationToken cancellationToken)
    {
        new DelimitedTextExportDriver(fileName, DelimitedTextExportDriverOptions.CreateForQuickExport(), new Dataset(fields), cancellationToken).Export();
    }

    public void Export()
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (options.AppendExistingFile && File.Exists(fileName))
        {
            ExportToExistingFile();
        }
        else
        {
            ExportToNewFile();
        }
    }

    private void ExportToNewFile()
    {
        // Append mode reaches here only when the file is missing, so it is written as a new file.
        FileExistsOptionWithRename fileExistsOption = options.AppendExistingFile ? FileExistsOptionWithRename.Overwrite : options.FileExistsOption;
        FileSystemUtil.ExportThroughTempFile(fileName, fileExistsOption, cancellationToken, delegate (string f)
        {
            using StreamWriter output = new StreamWriter(f, append: false, options.Encoding);
            WriteDataset(output, !options.DontWriteColumnHeaders);
        });
    }

    private void ExportToExistingFile()
    {
        FileSystemUtil.CheckFile(fileName, canRead: true);
        bool isEmpty = FileSystemUtil.IsFileEmpty(fileName, options.Encoding);
        bool endsWithLineBreak = !isEmpty && FileSystemUtil.IsFileEndsWidthLineBreak(fileName, options.Encoding);
        // The encoding's preamble is not repeated in the middle of the file.
        Encoding encoding = isEmpty ? options.Encoding : WithoutPreamble(options.Encoding);
        using StreamWriter output = new StreamWriter(fileName, append: true, encoding);
        if (!isEmpty && !endsWithLineBreak && dataset.Length > 0)
        {
            output.Write(LineBreak);
        }
        // The rows of an existing file follow its own header, so a header is written only into an
        // empty file.
        WriteDataset(output, isEmpty && !options.DontWriteColumnHeaders);
    }

    private void WriteDataset(TextWriter output, bool writeHeader)
    {
        cancellationToken.ThrowIfCancellationRequested();

        int rowCount = dataset.Length;
        int colCount = dataset.Width;
        Field[] fields = dataset.Fields;
        bool wrapAlways = options.WrapTextMode == WrapTextMode.Everything;
        bool wrapNever = options.WrapTextMode == WrapTextMode.Nothing;
        CultureInfo culture = TextUtil.CreateCultureInfo(options.DecimalSeparator, ThousandSeparator.Space);
        ColumnFormat[] formats = new ColumnFormat[colCount];
        if (options.PreserveFormatting)
        {
            for (int i = 0; i < colCount; i++)
            {
                formats[i] = fields[i].MetaColumn?.Format ?? ColumnFormat.NoFormat;
            }
        }

        StringBuilder sb = new StringBuilder();

        if (writeHeader)
        {
            for (int col = 0; col < colCount; col++)
            {
                if (col > 0)
                {
                    sb.Append(options.Separator);
                }
                AppendValue(sb, fields[col].Name, wrapAlways, wrapNever);
            }
            // A header-only file has no line break after the header.
            if (rowCount > 0)
            {
                sb.Append(LineBreak);
            }
            output.Write(sb.ToString());
            sb.Clear();
        }

        for (int row = 0; row < rowCount; row++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            for (int col = 0; col < colCount; col++)
            {
                if (col > 0)
                {
                    sb.Append(options.Separator);
                }

                Cell cell = fields[col][row];
                string value = cell.GetCellText(formats[col], culture) ?? string.Empty;

                // An empty text is quoted when asked, to tell it from a missing value.
                bool wrap = wrapAlways
                    || (!wrapNever && options.WrapEmptyStrings && cell.IsText && value.Length == 0);
                AppendValue(sb, value, wrap, wrapNever);
            }
            if (row < rowCount - 1)
            {
                sb.Append(LineBreak);
            }
            output.Write(sb.ToString());
            sb.Clear();
        }
    }

    /// <summary>
    /// Unless wrapping is off, a value that holds the separator, a line break or a double quote is
    /// wrapped in double quotes, and its inner double quotes are doubled.
    /// </summary>
    private void AppendValue(StringBuilder sb, string value, bool wrap, bool wrapNever)
    {
        if (!wrap && !wrapNever)
        {
            // A value whose end starts a multi-character separator ("a|" before "||") reads as holding it too.
            wrap = (options.Separator.Length > 0 && (value + options.Separator).IndexOf(options.Separator, StringComparison.Ordinal) < value.Length) || value.IndexOfAny(new[] { '\r', '\n', '"' }) >= 0;
        }

        if (wrap)
        {
            sb.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
        }
        else
        {
            sb.Append(value);
        }
    }

    private static Encoding WithoutPreamble(Encoding encoding)
    {
        switch (encoding)
        {
            case UTF8Encoding:
                return new UTF8Encoding(false);
            case UnicodeEncoding unicode:
                return new UnicodeEncoding(unicode.CodePage == 1201, false);
            case UTF32Encoding utf32:
                return new UTF32Encoding(utf32.CodePage == 12001, false);
            default:
                return encoding;
        }
    }
}
