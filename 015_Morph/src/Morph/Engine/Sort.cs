/*
 * Turns a sort action into its resulting field array. Evaluate maps each sort column to a name and
 * order pair with ColumnSortOrderSelector and sorts the action's input fields through
 * Sorting.Execute. It then maps the same columns to bare names with ColumnNameSelector and hands
 * them, with the sorted fields, to the action's InvolvedFields, whose result it returns.
 * ToSortOrder converts the contract's sort order enum into the sorting library's own enum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.FSContracts.SortTypes;

namespace Morph.Engine
{
    internal static class Sort
    {
        /// <summary>
        /// Only Ascending and Descending are mapped; any other value, such as an undefined integer
        /// cast to the enum, goes to systemfail, whose result stands in as the return value.
        /// </summary>
        internal static Morph.FSContracts.SortTypes.SortOrder ToSortOrder(Morph.CSContracts.SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case Morph.CSContracts.SortOrder.Ascending:
                    return Morph.FSContracts.SortTypes.SortOrder.Asc;
                case Morph.CSContracts.SortOrder.Descending:
                    return Morph.FSContracts.SortTypes.SortOrder.Desc;
                default:
                    return Morph.FSContracts.Helper.systemfail<Morph.FSContracts.SortTypes.SortOrder>(fp.cja(-1604496379));
            }
        }

        internal static Field[] Evaluate(
          EvaluationContext context,
          SortAction action)
        {
            // Only Item2 of the action's properties, the field array, is read here; the dataset
            // and the integer are ignored.
            System.Tuple<Dataset, Field[], int> props = action.Properties;
            Field[] fieldArray1 = props.Item2;
            CancellationToken cancellationToken = context.CancellationToken;
            SortColumnCollection sortColumns1 = action.SortColumns;
            // SeqModule.Map is lazy, so ToSortOrder runs, and can fail, only when Sorting.Execute
            // enumerates these pairs, in the collection's column order.
            IEnumerable<Tuple<string, Morph.FSContracts.SortTypes.SortOrder>> tuples = Microsoft.FSharp.Collections.SeqModule.Map<SortColumn, Tuple<string, Morph.FSContracts.SortTypes.SortOrder>>(Sort.ColumnSortOrderSelector.Instance, sortColumns1);
            Field[] fieldArray2 = Sorting.Execute(cancellationToken, tuples, fieldArray1);
            ActionBase actionBase = action;
            SortColumnCollection sortColumns2 = action.SortColumns;
            // The same column collection is mapped a second time, now to names only, for
            // InvolvedFields.
            IEnumerable<string> strings = Microsoft.FSharp.Collections.SeqModule.Map<SortColumn, string>(Sort.ColumnNameSelector.Instance, sortColumns2);
            return actionBase.InvolvedFields(strings, fieldArray2);
        }

        [System.Serializable]
        internal sealed class ColumnNameSelector : FSharpFunc<SortColumn, string>
        {
            [DebuggerNonUserCode]
            internal ColumnNameSelector()
            {
            }

            /// <summary>
            /// The selector holds no fields, so one shared instance serves every call.
            /// </summary>
            internal static readonly Sort.ColumnNameSelector Instance = new Sort.ColumnNameSelector();

            public override string Invoke(SortColumn column)
            {
                return column.ColumnName;
            }
        }

        [System.Serializable]
        internal sealed class ColumnSortOrderSelector : FSharpFunc<SortColumn, Tuple<string, Morph.FSContracts.SortTypes.SortOrder>>
        {
            [DebuggerNonUserCode]
            internal ColumnSortOrderSelector()
            {
            }

            internal static readonly Sort.ColumnSortOrderSelector Instance = new Sort.ColumnSortOrderSelector();

            public override Tuple<string, Morph.FSContracts.SortTypes.SortOrder> Invoke(
              SortColumn column)
            {
                // Each column becomes a (name, converted order) pair, for example a descending
                // column "Price" becomes ("Price", Desc).
                return new Tuple<string, Morph.FSContracts.SortTypes.SortOrder>(column.ColumnName, Sort.ToSortOrder(column.SortOrder));
            }
        }
    }
}
