/*
 * Visibility of a sheet, with explicit values zero to two: visible, hidden and very hidden.
 */
namespace Morph.DataDrivers.Excel.Import.Model;

public enum SheetState
{
    Visible = 0,
    Hidden = 1,
    VeryHidden = 2
}
