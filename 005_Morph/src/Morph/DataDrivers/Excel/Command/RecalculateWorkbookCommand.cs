using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Excel.Command
{
	using Excel = Microsoft.Office.Interop.Excel;

	/// <summary>
	/// A recalculate workbook command.
	/// </summary>
	public class RecalculateWorkbookCommand
	{
		#region Instances

		readonly string _fileName;
		readonly bool _rebuildingAllRelationships;

		/// <summary>
		/// Initializes a new instance of the <see cref="RecalculateWorkbookCommand" /> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="rebuildingAllRelationships">The rebuilding all relationships.</param>
		public RecalculateWorkbookCommand(string fileName, bool rebuildingAllRelationships)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			_fileName = fileName;
			_rebuildingAllRelationships = rebuildingAllRelationships;
		}

		#endregion
		
		#region Operations

		/// <summary>
		/// Runs the command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public void Run(CancellationToken cancellationToken)
		{
			Helpers.RunOnWritableWorkbook(_fileName, cancellationToken, ActionCore);
		}

		/// <summary>
		/// Data connections are refreshed before the full recalculation, so formulas see the
		/// refreshed data.
		/// </summary>
		void ActionCore(Excel.Application app, Excel.Workbook xWorkbook, Excel.Sheets sheets)
		{
			xWorkbook.RefreshAll();
			app.CalculateUntilAsyncQueriesDone();
			// The rebuild variant also rebuilds the dependency tree; it is slower but covers stale
			// dependencies.
			if (_rebuildingAllRelationships)
			{
				app.CalculateFullRebuild();
			}
			else
			{
				app.CalculateFull();
			}
		}

		#endregion
	}
}
