using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Common.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.Excel.Command
{
	/// <summary>
	/// A metadata command.
	/// </summary>
	public class MetadataCommand
	{
		#region Instances

		readonly string _fileName;
		readonly ExcelCommandListSheetsRangesMode _mode;
		readonly bool _addPositionColumn;

		/// <summary>
		/// Initializes a new instance of the <see cref="MetadataCommand" /> class.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="mode">The mode.</param>
		/// <param name="addPositionColumn">if set to <c>true</c>, then position is included to output</param>
		/// <exception cref="ArgumentNullException">
		/// fileName
		/// </exception>
		public MetadataCommand(string fileName, ExcelCommandListSheetsRangesMode mode, bool addPositionColumn)
		{
			fileName.EnsureNonEmptyStringArgument(nameof(fileName));
			_fileName = fileName;
			_mode = mode;
			// Position is kept only when a single kind of entry is listed; in Both mode the flag
			// is ignored and no Position column is produced.
			_addPositionColumn = (mode == ExcelCommandListSheetsRangesMode.Sheets ||
				mode == ExcelCommandListSheetsRangesMode.NamedRanges) && addPositionColumn;
		}

		#endregion

		#region Operations

		/// <summary>
		/// Names the first output column after the entry kind, so the caller sees WorksheetName,
		/// RangeName or Name.
		/// </summary>
		static string GetFieldName(ExcelCommandListSheetsRangesMode mode)
		{
			switch (mode)
			{
				case ExcelCommandListSheetsRangesMode.Sheets:
					return "WorksheetName";

				case ExcelCommandListSheetsRangesMode.NamedRanges:
					return "RangeName";

				case ExcelCommandListSheetsRangesMode.SheetsAndNamedRanges:
					return nameof(IWorkbookEntry.Name);

				default:
					throw new UnsupportedEnumValueException(mode);
			}
		}

		[SupportedOSPlatform("windows")]
		List<IWorkbookEntry> GetEntries(CancellationToken cancellationToken)
		{
			var includeHidden = true;
			// Only the legacy .xls extension goes through COM automation; every other extension is
			// read by the driver. The comparison ignores case, so ".XLS" also takes the COM
			// path.
			if (string.Equals(Path.GetExtension(_fileName), Constants.XLS_FILE_EXTENSION_DOT,
				StringComparison.OrdinalIgnoreCase))
			{
				return Helpers.GetWorkbookEntriesFromCom(_fileName, _mode, false, includeHidden,
					cancellationToken);
			}

			return Helpers.GetWorkbookEntriesFromDriver(_fileName, _mode, includeHidden, cancellationToken);
		}

		/// <summary>
		/// Runs the command.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public Field[] Run(CancellationToken cancellationToken)
		{
			// Entries are sorted by name, so output rows follow name order, not workbook order.
			var entries = GetEntries(cancellationToken)
				.OrderBy(a => a.Name).ToList();

			var cbName = new ColumnBuilder(entries.Count);
			var cbIsHidden = new ColumnBuilder(entries.Count);
			var cbPosition = _addPositionColumn
				? new ColumnBuilder(entries.Count)
				: null;

			foreach (var entry in entries)
			{
				cbName.Add(Cell.NewText(entry.Name));
				cbIsHidden.Add(Cell.NewBoolean(entry.IsHidden));
				if (_addPositionColumn)
				{
					// An entry without a position gets an empty cell, so every column keeps the
					// same row count.
					var cell = entry.Position.HasValue
						? Cell.NewNumber(entry.Position.Value)
						: Cell.Nothing;
					cbPosition.Add(cell);
				}
			}

			var fieldName = new Field(GetFieldName(_mode), cbName.ToColumn());
			var fieldIsHidden = new Field(nameof(IWorkbookEntry.IsHidden), cbIsHidden.ToColumn());
			var fieldPosition = _addPositionColumn
				? new Field(nameof(IWorkbookEntry.Position), cbPosition.ToColumn())
				: null;

			// Two fields, or three when Position is on; fieldPosition is null only when it is left
			// out.
			return !_addPositionColumn
				? new[] {fieldName, fieldIsHidden}
				: new[] {fieldName, fieldIsHidden, fieldPosition};
		}

		#endregion
	}
}
