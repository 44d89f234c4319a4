/*
 * Writes one column of a dataset to a text file, one cell per line. The constructor resolves the
 * column and the format to use. RunExport either appends to an existing file or writes a new one
 * through a temporary file, and both paths go through writeToFile.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public class PlainTextExportDriver
{
	private string fileName;

	private PlainTextExportDriverOptions options;

	private Field source_column_field;

	private ColumnFormat source_column_format;

	public PlainTextExportDriver(string fileName, Dataset dataset, PlainTextExportDriverOptions options)
	{
		if (string.IsNullOrWhiteSpace(fileName))
		{
			throw new Exception("File name undefined");
		}
		if (dataset == null)
		{
			throw new ArgumentNullException("dataset");
		}
		this.fileName = fileName;
		this.options = options;
		source_column_field = dataset.GetField(this.options.ColumnName);
		// With PreserveFormatting the column's own format is used; otherwise the default format is
		// used.
		source_column_format = (options.PreserveFormatting ? source_column_field.MetaColumn.Format : default(ColumnFormat));
	}

	public void RunExport(CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// Appending happens only when the file already exists; otherwise a new file is written.
		if (options.AppendExistingFile && File.Exists(fileName))
		{
			exportDatasetToExistingFile(cancellationToken);
		}
		else
		{
			exportDataset(cancellationToken);
		}
	}

	private void exportDataset(CancellationToken t)
	{
		t.ThrowIfCancellationRequested();
		// In append mode this path is reached only when the file is missing, so Overwrite is
		// passed instead of the configured option.
		FileExistsOptionWithRename fileExistsOption = (options.AppendExistingFile ? FileExistsOptionWithRename.Overwrite : options.FileExistsOption);
		FileSystemUtil.ExportThroughTempFile(fileName, fileExistsOption, t, delegate(string f)
		{
			using StreamWriter output = new StreamWriter(f, append: false, options.Encoding);
			writeToFile(output, options.WriteColumnHeader, t);
		});
	}

	private void exportDatasetToExistingFile(CancellationToken t)
	{
		t.ThrowIfCancellationRequested();
		FileSystemUtil.CheckFile(fileName, canRead: true);
		bool flag = FileSystemUtil.IsFileEmpty(fileName, options.Encoding);
		// The line-break check runs only on a non-empty file.
		bool flag2 = !flag && FileSystemUtil.IsFileEndsWidthLineBreak(fileName, options.Encoding);
		using StreamWriter streamWriter = new StreamWriter(fileName, append: true, options.Encoding);
		// Adds a newline when existing content lacks a trailing line break, so the first cell
		// starts on its own line.
		if (!flag2 && !flag)
		{
			streamWriter.Write('\n');
		}
		// When appending, the header is written only into an empty file.
		writeToFile(streamWriter, options.WriteColumnHeader && flag, t);
	}

	private void writeToFile(StreamWriter output, bool writeHeader, CancellationToken t)
	{
		t.ThrowIfCancellationRequested();
		// Numbers use the configured decimal separator and a space as the thousand separator.
		System.Globalization.CultureInfo cultureInfo = TextUtil.CreateCultureInfo(options.DecimalSeparator, ThousandSeparator.Space);
		Field field = source_column_field;
		ColumnFormat format = source_column_format;
		if (writeHeader)
		{
			output.WriteLine(source_column_field.Name);
		}
		for (int i = 0; i < field.Length; i++)
		{
			t.ThrowIfCancellationRequested();
			string cellText = field[i].GetCellText(format, cultureInfo);
			output.WriteLine(cellText);
		}
	}
}
