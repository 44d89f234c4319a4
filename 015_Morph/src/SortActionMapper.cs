using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.FSContracts.SortTypes;
using _MorphEngine = Morph.Engine;

/// <summary>
/// Maps sort actions from the C# contract types onto the F# sorting engine and reports which fields
/// the sort touched.
/// </summary>
internal static class SortActionMapper {
    internal static SortOrder ToFsSortOrder(Morph.CSContracts.SortOrder order) {
        switch (order) {
            case Morph.CSContracts.SortOrder.Ascending: return SortOrder.Asc;
            case Morph.CSContracts.SortOrder.Descending: return SortOrder.Desc;
            // Any order other than Asc or Desc goes to Helper.systemfail, so a new contract value
            // needs a case here before it can be used.
            default: return Helper.systemfail<SortOrder>(StringLookup.LookupString(-1667742569));
        }
    }
    internal static Field[] ExecuteSortAction(_MorphEngine.EvaluationContext context, SortAction action) {
        var properties = action.Properties;
        var fields = properties.Item2;
        var ctoken = context.CancellationToken;
        var sortColumns = action.SortColumns;
        // Each sort column becomes a (name, order) pair, in the same order as SortColumns, so the
        // first column listed is the primary sort key.
        var map = SeqModule.Map<SortColumn, Tuple<string, SortOrder>>(SortColumnToTuple.Instance, sortColumns);
        var arr = Sorting.Execute(ctoken, map, fields);
        var _action_ = action;
        var columns = action.SortColumns;
        FSharpFunc<SortColumn, string> mapping = SortColumnName.Instance;
        // The involved fields come from the column names and the array Sorting.Execute returned,
        // so this runs only after the sort succeeds.
        return _action_.InvolvedFields(SeqModule.Map(mapping, columns), arr);
    }

    [Serializable]
    internal sealed class SortColumnToTuple : FSharpFunc<SortColumn, Tuple<string, SortOrder>> {
        internal static readonly SortColumnToTuple Instance = new SortColumnToTuple();

        public override Tuple<string, SortOrder> Invoke(SortColumn column) {
            return new Tuple<string, SortOrder>(column.ColumnName, SortActionMapper.ToFsSortOrder(column.SortOrder));
        }
    }

    [Serializable]
    internal sealed class SortColumnName : FSharpFunc<SortColumn, string> {
        internal static readonly SortColumnName Instance = new SortColumnName();

        public override string Invoke(SortColumn column) {
            return column.ColumnName;
        }
    }
}
