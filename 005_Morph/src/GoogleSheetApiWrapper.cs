/*
 * Helpers over Google Sheets API model objects: picking a fresh sheet id, testing a value range
 * for content, and turning a named range into an A1 reference on its sheet, which a caller first
 * locates with FindSheetForNamedRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.Sheets.v4.Data;
using Microsoft.FSharp.Core;
using static Google.Apis.Sheets.v4.SpreadsheetsResource.ValuesResource;
 
 
static class SheetsHelpers
{
	// Returns the new unique sheet id for the spread sheet
	public static int GenerateUniqueSheetId(Spreadsheet spreadSheet)
	{
		if (spreadSheet == null) throw new ArgumentNullException(nameof(spreadSheet));
		// Reads every existing id through .Value, so a sheet without an id throws here; candidates
		// are drawn from 1 to int.MaxValue - 1 and redrawn until unused.
		int[] sheetIds = spreadSheet.Sheets.Select(p => p.Properties.SheetId.Value).ToArray();
		Random random = new();
		int newSheetId;
		do
		{
			newSheetId = random.Next(1, int.MaxValue);
		} while (Array.IndexOf(sheetIds, newSheetId) > -1);
		return newSheetId;
	}
	public static bool IsValueRangeEmpty(ValueRange range)
	{
		// A null Values list and a list with zero rows both count as empty.
		return range == null ? throw new ArgumentNullException(nameof(range)) : (range.Values == null || range.Values.Count == 0);
	}
	public static bool HasCompleteBounds(GridRange gridRange)
	{
		return gridRange.StartRowIndex != null
&&  gridRange.StartColumnIndex != null
&&  gridRange.EndRowIndex != null
&&  gridRange.EndColumnIndex != null;
	}
	public static Sheet FindSheetForNamedRange(NamedRange namedRange, IList<Sheet> sheets)
	{
		GridRange src = namedRange.Range;
		// A range without a sheet id is matched to the sheet whose id is 0.
		Sheet? sheet = src.SheetId == null
? sheets.FirstOrDefault(f => f.Properties.SheetId == 0)
: sheets.FirstOrDefault(f => f.Properties.SheetId == src.SheetId);
		if (sheet == null) throw new Exception($"Invalid sheet identifier for a named Range {namedRange.Name} not found in the spreadsheet.");
		return sheet;
	}
	public static string BuildA1Range(NamedRange namedRange, string sheetTitle)
	{
		if (namedRange == null) throw new ArgumentNullException(nameof(namedRange));
		if (string.IsNullOrEmpty(sheetTitle)) throw new ArgumentException(nameof(sheetTitle));
		GridRange g = namedRange.Range;
		if (!HasCompleteBounds(g))
		{
			throw new Exception($"Invalid NamedRange {namedRange.Name} selection without coordinates");
		}
		// Grid end indices are exclusive, so one is subtracted to name the last included cell:
		// rows 0 to 3 exclusive give a start row of 0 and an end row of 2.
		return $"{sheetTitle}!{SheetHelper.CellReference((int)g.StartRowIndex, (int)g.StartColumnIndex)}:{SheetHelper.CellReference((int)g.EndRowIndex - 1, (int)g.EndColumnIndex - 1)}";
	}
}
