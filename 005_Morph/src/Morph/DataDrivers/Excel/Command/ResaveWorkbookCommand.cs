using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Excel.Command
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// A resave workbook command.
	/// </summary>
	public class ResaveWorkbookCommand
	{
		#region Instances

		readonly string _fileName;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResaveWorkbookCommand" /> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public ResaveWorkbookCommand(string fileName)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			_fileName = fileName;
		}

		#endregion
		
		#region Operations

		/// <summary>
		/// Runs the command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public void Run(CancellationToken cancellationToken)
		{
			// Opening and saving with no edits rewrites the file in the format the application
			// writes for it.
			Helpers.RunOnWritableWorkbook(_fileName, cancellationToken, (Excel.Application app, Excel.Workbook xWorkbook, Excel.Sheets sheets) => xWorkbook.Save());
		}

		#endregion
	}
}
