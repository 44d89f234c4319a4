#pragma warning disable CS0162, CS0219, CS0414, CS1998
using System;

using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Common.Model;
using Morph.DataDrivers.Excel.Import.Model;

internal sealed class WorksheetEntry : IWorkbookEntry
{
    /// <summary>
    /// Constructor for Workbook Entry
    /// </summary>
    /// <param name="sheetName">Sheet name (not empty)</param>
    /// <param name="position">Position of the sheet in the ordered list of workbook entries (must be positive number)</param>
    /// <param name="state">State of the sheet.</param>
    public WorksheetEntry(string sheetName, int position, SheetState state)
    {
        StringUtil.EnsureNonEmptyStringArgument(sheetName
            , "Workbook Entry Name");
        if (position <= 0)
        {
            throw new ArgumentException("Specified workbook entry Position must be a positive number (Index 1 based)"
                , "Position");
        }

        name = sheetName;
        this.position = position;
        this.state = state;
    }

    /// <summary>
    /// Sheet name.
    /// </summary>
    public string Name { get { return name; } }

    /// <summary>
    /// Order number of the sheet in sheet order (1-based indexing)
    /// </summary>
    public int? Position { get { return position; } }

    /// <summary>
    /// Sheet visibility flag.
    /// </summary>
    public SheetState GetState()
    {
        return state;
    }

    /// <summary>
    /// True if the sheet is hidden (not visible in Excel)
    /// </summary>
    public bool IsHidden
    {
        get
        {
            // Any state other than Visible counts as hidden.
            return GetState() !=
                SheetState.Visible;
        }
    }

    private readonly string name;
    private readonly int? position;
    private readonly SheetState state;
}
