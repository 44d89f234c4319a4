/*
 * Exports an Excel workbook to PDF through Excel automation, optionally limited to named
 * worksheets and a page range. SaveAsPdfCommandOptions resolves the file names, page range and
 * sheet selection from a command definition, parameters and a dataset, and a null PagesRange or
 * SelectedSheets stands for everything. Run writes the PDF to a temporary path supplied by
 * FileSystemUtil.ExportThroughTempFile. It opens the source workbook, hides unselected sheets and
 * calls ExportAsFixedFormat on that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Excel.Command
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// A save as PDF command.
	/// </summary>
	public class SaveAsPdfCommand
	{
		#region Instances

		readonly SaveAsPdfCommandOptions _options;

		/// <summary>
		/// Initializes a new instance of the <see cref="SaveAsPdfCommand" /> class.
		/// </summary>
		public SaveAsPdfCommand( SaveAsPdfCommandOptions options)
		{
			_options = options;
		}

		#endregion

		#region Operations
		
		/// <summary>
		/// Runs this command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public void Run(CancellationToken cancellationToken)
		{
			FileSystemUtil.ExportThroughTempFile(_options.PdfFileName, _options.FileExistsOption, cancellationToken, pdfTempFileName =>
			{
				Helpers.OpenWorkbookAndRun(_options.FileName, false, cancellationToken, (Excel.Application app, Excel.Workbook xWorkbook, Excel.Sheets xSheets) =>
					{
						if (!_options.AllSheets)
						{
							var successfullySelectedWorksheets = new List<string>();

							var sheets = xWorkbook.Sheets;

							// sheets.Count is one-based
							for (var i = 1; i <= sheets.Count; i++)
							{
								cancellationToken.ThrowIfCancellationRequested();

								object worksheet = sheets[i];
								// A matched sheet is recorded and any other sheet is hidden,
								// except the last sheet when nothing has matched yet, so at least
								// one sheet stays visible. With sheets A, B, C and selection {C},
								// A and B are hidden. With selection {X}, A and B are hidden, C
								// stays visible, and the check below then fails with X not found.
								if (_options.SelectedSheets.Contains(((dynamic)worksheet).Name))
								{
									successfullySelectedWorksheets.Add(((dynamic)worksheet).Name);
								}
								else if (successfullySelectedWorksheets.Count > 0 || i < sheets.Count)
								{
									((dynamic)worksheet).Visible = 0;
								}

								Helpers.ReleaseComObject(ref worksheet);
							}
							
							Helpers.ReleaseComObject(ref sheets);

							// The message lists each selected name that no sheet matched.
							if (successfullySelectedWorksheets.Count == 0 || successfullySelectedWorksheets.Count < _options.SelectedSheets.Count)
							{
								throw new Exception(MessagesUtil.ItemNames(_options.SelectedSheets
									.Except(successfullySelectedWorksheets)
									.ToArray(), "Sheet", "Sheets") + " not found");
							}
						}

						object fromPage;
						object toPage;

						if (!_options.AllPages)
						{
							var pagesRange = _options.PagesRange.Value;
							(fromPage, toPage) = (pagesRange.FromPage, pagesRange.ToPage);
						}
						else
						{
							(fromPage, toPage) = ( System.Type.Missing, System.Type.Missing);
						}

						// The arguments set standard quality, leave out document properties and
						// keep print areas, then give the page bounds. Type.Missing bounds export
						// all pages.
						xWorkbook.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF,
							pdfTempFileName, Excel.XlFixedFormatQuality.xlQualityStandard,
							false, false, fromPage, toPage, System.Type.Missing, System.Type.Missing);
					}
				);
			});
		}
		#endregion
	}

	public struct SaveAsPdfCommandOptions
	{
		public string FileName;
		public string PdfFileName;
		public FileExistsOptionWithRename FileExistsOption;

		// Pages to export. Null means all pages
		public (int FromPage, int ToPage)? PagesRange;

		// Sheets to export. Null means all sheets
		public ICollection<string>? SelectedSheets;

		public SaveAsPdfCommandOptions(string fileName, ExcelCommandSavePdf command, Project project, ParameterCollection parameters, MetaDataset metaDataset)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			if (command == null) throw new ArgumentNullException(nameof(command));
			if (project == null) throw new ArgumentNullException(nameof(project));
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			if (metaDataset == null) throw new ArgumentNullException(nameof(metaDataset));
			
			FileName = fileName;
			PdfFileName = command.PdfFileName
				.GetTypifiedPathValue(project, parameters, true, metaDataset);
			FileExistsOption = command.FileExistsOption;

			if (command.SaveAllPages)
			{
				PagesRange = null;
			}
			else
			{
				// If GetIntValue returns null, reading Value throws, so both bounds must resolve
				// whenever not all pages are saved.
				var fromPageValue = command.FromPage.GetIntValue(parameters, metaDataset)!.Value;
				var toPageValue = command.ToPage.GetIntValue(parameters, metaDataset)!.Value;
				PagesRange = (fromPageValue, toPageValue);
			}

			SelectedSheets = command.SaveAllWorksheets ? null : command.WorksheetNames;
		}

		public bool AllPages => PagesRange == null;
		public bool AllSheets => SelectedSheets == null;
	}
}
