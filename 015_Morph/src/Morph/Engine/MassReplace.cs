/*
 * Performs find-and-replace over dataset fields. The search and replacement texts are parsed as
 * decimals where possible, which chooses a matcher (numeric equality, substring or exact
 * comparison) and a replacer (substring rewrite or whole-cell swap). Constant columns are mapped
 * directly and other columns go through FieldModule.map with the context's cancellation token.
 * Either all fields are mapped in parallel, keeping their order, or only the named columns are
 * mapped and merged back into the full list.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Linq;

namespace Morph.Engine
{
    internal static class MassReplace
    {
        internal static Field[] run(EvaluationContext ctx, CSContracts.Actions.MassReplaceAction action)
        {
            (var ds, var allFields, var sourceCount) = action.Properties;
            var token = ctx.CancellationToken;
            string searchString = action.SearchValue;
            (bool isDecimalSearch, decimal number) = tryDecimal(NumberUtil.ParseTextToNumber(action.SearchValue, true));
            (bool isDecimalReplace, decimal numberToReplaceWith) = tryDecimal(NumberUtil.ParseTextToNumber(action.ReplaceValue, true));
            // A null or empty replacement clears matched cells to Cell.Nothing; a numeric one such
            // as "5" becomes a number cell, anything else a text cell.
            Cell replaceCell = string.IsNullOrEmpty(action.ReplaceValue) ? Cell.Nothing :
                    isDecimalReplace ? Cell.NewNumber(numberToReplaceWith) :
                    Cell.NewText(action.ReplaceValue);
            // A numeric search matches only number cells. A text search also matches error cells,
            // comparing against the prefix plus the error text.
            var isMatch = isDecimalSearch ?
                (Func<Cell, bool>)(cell => { return ((cell is Cell.Number n) && n.Item == number); }) :
                action.AllowPartialMatch ? (Func<Cell, bool>)
                        (cell => { return (((cell is Cell.Text t) && t.Item.Contains(searchString)) || ((cell is Cell.Error e) && (CellGenerators.GuiCellErrorPrefix + e.Item).Contains(searchString))); }) :
                (Func<Cell, bool>)
                        (cell => { return (((cell is Cell.Text t) && string.Equals(t.Item, searchString)) || ((cell is Cell.Error e) && string.Equals((CellGenerators.GuiCellErrorPrefix + e.Item), searchString))); });
            // Substring rewriting applies only when neither value is numeric: searching "ab" with
            // "x" turns "cabd" into "cxd", and matched error cells stay unchanged.
            var replace = action.ReplaceMatchingPart && !isDecimalSearch && !isDecimalReplace ?
                (Func<Cell, Cell>)((cell) =>
                {
                    if (cell is Cell.Text t)
                        return Cell.NewText(t.Item.Replace(searchString, action.ReplaceValue));
                    return cell;
                }) :
                (Func<Cell, Cell>)((_) => { return replaceCell; });
            var map = (Func<Field, Field>)(field =>
            {
                Tuple<string, ColumnBase, MetaColumn> t;
                // A constant column is tested and replaced once, through its single value, rather
                // than per row.
                if (field.Column is FSContracts.ConstantColumn cc)
                    t = Tuple.Create(field.Name, (ColumnBase)new FSContracts.ConstantColumn(field.Length, isMatch(cc.Constant) ? replace(cc.Constant) : cc.Constant), field.MetaColumn);
                else
                {
                    var result = FieldModule.map(token, true, FSharpFunc<Cell, Cell>.FromConverter(cell => isMatch(cell) ? replace(cell) : cell), field);
                    t = Tuple.Create(field.Name, (ColumnBase)result.Column, field.MetaColumn);
                }
                return action.InvolvedField(t.Item1, t.Item2, t.Item3);
            });
            if (action.ReplaceInAllColumns)
                return allFields.AsParallel().AsOrdered().Select(map).ToArray();

            var mappedFields = DatasetModule.SelectFields(action.ColumnNames, allFields).AsParallel().AsOrdered().Select(map);
            return DatasetModule.ReplaceFieldsIn(allFields, mappedFields);
        }

        /// <summary>
        /// Yields a false flag and zero when parsing gave null.
        /// </summary>
        internal static Tuple<bool, decimal> tryDecimal(decimal? value)
        {
            if (value != null)
            {
                decimal v = value.GetValueOrDefault();
                return new Tuple<bool, decimal>(true, v);
            }
            return new Tuple<bool, decimal>(false, (decimal)0);
        }
    }
}
