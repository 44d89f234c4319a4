using System;
using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Excel.Command
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// A rename sheet command.
	/// </summary>
	public class RenameSheetCommand
	{
		#region Instances

		readonly string _fileName;
		readonly string _oldSheetName;
		readonly string _newSheetName;

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameSheetCommand" /> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="oldSheetName">Name of the old sheet.</param>
		/// <param name="newSheetName">Name of the new sheet.</param>
		/// <exception cref="ArgumentNullException">Argument is null<exception cref="ArgumentException">Argument is empty.</exception></exception>
		public RenameSheetCommand(string fileName, string oldSheetName, string newSheetName)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			oldSheetName.EnsureNonEmptyStringArgument(nameof(oldSheetName));
			newSheetName.EnsureNonEmptyStringArgument(nameof(newSheetName));

			ExportExcelAction.CheckWorksheetName(newSheetName);

			_fileName = fileName;
			_oldSheetName = oldSheetName;
			_newSheetName = newSheetName;
		}

		#endregion
		
		#region Operations

		/// <summary>
		/// Runs this command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public void Run(CancellationToken cancellationToken)
		{
			Helpers.RunOnWritableWorkbook(_fileName, cancellationToken, ActionCore);
		}

		void ActionCore(Excel.Application app, Excel.Workbook xWorkbook, Excel.Sheets sheets)
		{
			// The Sheets collection is fetched here and released below, so it has its own
			// reference and never disturbs the sheets argument.
			var xWorksheets = xWorkbook.Sheets;
			object xWorksheet = null;
			try
			{
				// Lookup is by the old name; the assignment is late-bound because the result may
				// be any sheet type.
				xWorksheet = Helpers.FindSheetByName(xWorksheets, _oldSheetName);
				((dynamic)xWorksheet).Name = _newSheetName;
			}
			finally
			{
				// The sheet is released before its collection, and both are released even when the
				// lookup or rename throws.
				Helpers.ReleaseComObject(ref xWorksheet);
				Helpers.ReleaseComObject(ref xWorksheets);
			}
		}

		#endregion
	}
}
