using Morph.CSContracts.Util;
using WkbkMdl = Morph.DataDrivers.Excel.Common.Model;
/// <summary>
/// Sheet entry for a workbook; the name must be non-empty.
/// </summary>
internal sealed class WorkbookSheetEntry : WkbkMdl.IWorkbookEntry
{
    private readonly string _sheetName;
    private readonly int? _sheetPosition;
    private readonly bool _sheetIsHidden;
    public WorkbookSheetEntry(string sheetName, bool sheetIsHidden)
    {
        StringUtil.EnsureNonEmptyStringArgument(sheetName, nameof(sheetName));
        _sheetName = sheetName;
        _sheetIsHidden = sheetIsHidden;
    }
    public string Name => _sheetName;
    /// <summary>
    /// Never assigned here, so always null.
    /// </summary>
    public int? Position => _sheetPosition;
    public bool IsHidden => _sheetIsHidden;
}
