/*
 * Holds one shared array of default column types, Date, Integer and Text in that order, built once
 * by the static constructor.
 */
using Morph.DataServices;
using System.Diagnostics;

internal static class ColumnTypeList
{
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static readonly ColumnType[] DefaultColumnTypes;

  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  internal static int ColumnTypeCounter;

  static ColumnTypeList()
  {
    ColumnTypeList.DefaultColumnTypes = new ColumnType[] { ColumnType.Date, ColumnType.Integer, ColumnType.Text };
  }
}
