/*
 * Settings for PlainTextImportDriver, built either from an import action or from explicit values.
 * Both constructors call ToEncoding with false.
 */
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.DataDrivers.Text;

public struct PlainTextImportDriverOptions
{
	public Encoding Encoding;

	public string ColumnName;

	public ImportPlainTextMode Mode;

	public PlainTextImportDriverOptions(ImportPlainTextAction action)
	{
		Encoding = action.Encoding.ToEncoding(false);
		ColumnName = action.ColumnName;
		Mode = action.Mode;
	}

	public PlainTextImportDriverOptions(TextEncoding textEncoding, string columnName, ImportPlainTextMode mode)
	{
		Encoding = textEncoding.ToEncoding(false);
		ColumnName = columnName;
		Mode = mode;
	}
}
