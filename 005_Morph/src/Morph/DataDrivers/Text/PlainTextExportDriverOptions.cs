/*
 * Copies an ExportPlainTextAction into the flat settings that PlainTextExportDriver reads. The
 * action's encoding and BOM choice are folded into one Encoding object. The export mode is reduced
 * to a single append flag.
 */
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Text;

public struct PlainTextExportDriverOptions
{
	public string ColumnName;

	public Encoding Encoding;

	public bool DontWriteBom;

	public char DecimalSeparator;

	public bool AppendExistingFile;

	public bool WriteColumnHeader;

	public bool PreserveFormatting;

	public FileExistsOptionWithRename FileExistsOption;

	public PlainTextExportDriverOptions(ExportPlainTextAction action)
	{
		ColumnName = action.ColumnName;
		Encoding = action.Encoding.ToEncoding(action.DontWriteBom);
		DontWriteBom = action.DontWriteBom;
		DecimalSeparator = TextUtil.DecimalSeparatorToChar(action.DecimalSeparator);
		// Any export mode other than Append counts as writing a new file.
		AppendExistingFile = action.ExportMode == ExportPlainTextMode.Append;
		WriteColumnHeader = action.WriteColumnHeader;
		PreserveFormatting = action.PreserveFormatting;
		FileExistsOption = action.FileExistsOption;
	}
}
