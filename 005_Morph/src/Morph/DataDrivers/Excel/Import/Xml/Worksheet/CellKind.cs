namespace Morph.DataDrivers.Excel.Import.Xml.Worksheet;

/// <summary>
/// What a queued cell command of the worksheet reader holds: a cell of one of the value kinds the
/// sheet's type attribute names, a run of empty rows, or the end of a row.
/// </summary>
public enum CellKind
{
  Number2,
  SharedString,
  InlineString,
  FormulaString,
  Boolean2,
  Error2,
  EmptyRows,
  RowEnd,
}
