/*
 * Adapts a sheet's name and hidden flag to the workbook entry interface, rejecting an empty name
 * through StringUtil before any field is set.
 */
using Morph.CSContracts.Util;
using WkbkMdl = Morph.DataDrivers.Excel.Common.Model;
/// <summary>
/// Named range entry of a workbook; the name must be non-empty.
/// </summary>
internal sealed class NamedRangeEntry : WkbkMdl.IWorkbookEntry
{
    private readonly string _sheetName;
    private readonly int? _sheetPosition;
    private readonly bool _sheetIsHidden;
    public NamedRangeEntry(string sheetName, bool sheetIsHidden)
    {
        StringUtil.EnsureNonEmptyStringArgument(sheetName, nameof(sheetName));
        _sheetName = sheetName;
        _sheetIsHidden = sheetIsHidden;
    }
    public string Name => _sheetName;
    public int? Position => _sheetPosition;
    public bool IsHidden => _sheetIsHidden;
}
