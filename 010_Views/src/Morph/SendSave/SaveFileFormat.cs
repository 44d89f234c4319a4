/*
 * Five save formats; each Description holds a label naming its file extension. Text, the
 * comma-separated format, is zero and so the default.
 */
using System.Windows.Markup;

namespace Morph.SendSave
{
	enum SaveFileFormat
	{
		[System.ComponentModel.Description("Text file (.csv)")]
		Text,

		[System.ComponentModel.Description("Excel spreadsheet (.xlsx)")]
		Excel,

		[System.ComponentModel.Description("TordaNix dataset (.dset)")]
		Dset,

		[System.ComponentModel.Description("Tableau Extract (.hyper)")]
		Hyper,

		[System.ComponentModel.Description("Qlik QVD (.qvd)")]
		Qvd
	}
}
