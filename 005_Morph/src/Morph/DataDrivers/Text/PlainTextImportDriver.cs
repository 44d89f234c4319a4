/*
 * Reads a text file into a dataset with one column. In one mode the whole file becomes a single
 * value; in the other, each line becomes one row. The file is checked when the driver is
 * constructed, and the encoding and column name come from the options.
 */
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataServices.Aux.Containers;
using Morph.DataServices.Aux.Text;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text;

public class PlainTextImportDriver
{
	private readonly string fileName;

	private readonly PlainTextImportDriverOptions options;

	public string FileName => fileName;

	public PlainTextImportDriverOptions Options => options;

	public PlainTextImportDriver(string fileName, PlainTextImportDriverOptions options)
	{
		// The file is checked as readable up front, so a bad path fails at construction, not at
		// load.
		FileSystemUtil.CheckFile(fileName, canRead: true);
		this.fileName = fileName;
		this.options = options;
	}

	public ImportResult LoadDataset(CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ProtoColumn protoColumn = new ProtoColumn(Options.ColumnName);
		using (LineReader lineReader = LineReader.OpenFile(FileName, Options.Encoding, cancellationToken))
		{
			switch (Options.Mode)
			{
			case ImportPlainTextMode.LoadSingleValueFromFile:
			{
				string value = lineReader.ReadText(0, true);
				protoColumn.Add(value);
				break;
			}
			case ImportPlainTextMode.Rows:
			{
				string text;
				// Reads until ReadLine returns null, so every line of the file becomes one row.
				while ((text = lineReader.ReadLine(0)) != null)
				{
					protoColumn.Add(text);
				}
				break;
			}
			default:
				// Any mode other than the two handled ones is rejected.
				throw new UnsupportedEnumValueException(Options.Mode);
			}
		}
		// hasMoreRowsInSourceFile is false because the whole file has been read.
		return new ImportResult(new Field[1] { protoColumn.ToField() }, hasMoreRowsInSourceFile: false);
	}
}
