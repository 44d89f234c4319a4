/*
 * Holds a single shared FormulaLocation built as (0, 0), created once and hidden from debugger
 * variable windows.
 */
using System.Diagnostics;
internal static class FormulaLocationDefaults {
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static readonly Morph.DataServices.Expressions.FormulaLocation DefaultFormulaLocation = new Morph.DataServices.Expressions.FormulaLocation(0, 0);
  [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int InitOrderStamp;
}
