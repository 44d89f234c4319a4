/*
 * Keeps or removes dataset rows according to the kinds of values their cells hold in chosen
 * columns. fromFilter picks either every field or only the named ones, then hands
 * DatasetModule.Filter a per-row predicate built from evaluateCondition. evaluateCondition checks
 * each enabled type flag, and anyCellMatches scans the selected columns of one row for a cell of
 * that type. The selected fields and their width are fixed once per call and captured by the
 * predicate.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static class TypeFilter
    {
        /// <summary>
        /// A row matches when any enabled flag finds its type in any selected column; e.g. with
        /// FilterText and FilterEmpty on, a row holding a number and an empty cell matches through
        /// the empty check. Disabled flags short-circuit and skip their scan.
        /// </summary>
        internal static bool evaluateCondition(FilterByTypeAction a, Field[] selectedFields, int width, int index)
        {
            var textMatch = a.FilterText && anyCellMatches(selectedFields, width, index, cell => cell.Tag == Cell.Tags.Text);
            var numberMatch = a.FilterNumber && anyCellMatches(selectedFields, width, index, cell => cell.Tag == Cell.Tags.Number);
            var booleanMatch = a.FilterBoolean && anyCellMatches(selectedFields, width, index, cell => cell.Tag == Cell.Tags.Boolean);
            var errorMatch = a.FilterError && anyCellMatches(selectedFields, width, index, cell => cell.Tag == Cell.Tags.Error);
            var emptyMatch = a.FilterEmpty && anyCellMatches(selectedFields, width, index, cell => cell.Tag == Cell.Tags.Empty);
            return textMatch || numberMatch || booleanMatch || errorMatch || emptyMatch;
        }

        /// <summary>
        /// Stops at the first matching cell; with width 0 the loop never runs and the result is
        /// false.
        /// </summary>
        internal static bool anyCellMatches(Field[] selectedFields, int width, int index, Func<Cell, bool> predicate)
        {
            var column = 0;
            var anyMatch = false;
            while (column < width && !anyMatch)
            {
                anyMatch = predicate(selectedFields[column][index]);
                column = column + 1;
            }
            return anyMatch;
        }

        internal static Field[] fromFilter(EvaluationContext evaluationContext, FilterByTypeAction a)
        {
            var fields = a.Properties.Item2;
            var cancellationToken = evaluationContext.CancellationToken;
            Field[] selectedFields;
            if (a.FilterAllColumns)
            {
                selectedFields = fields;
            }
            else
            {
                // Only the named columns are checked, but the filter below still applies to every
                // field.
                selectedFields = a.InvolvedFields(DatasetModule.SelectFields(a.ColumnNames, fields));
            }
            var width = selectedFields.Length;
            if (a.RemoveSelectedValues)
            {
                // Negating the predicate drops matching rows instead of keeping them.
                return DatasetModule.Filter(FSharpFunc<int, bool>.FromConverter(index => !evaluateCondition(a, selectedFields, width, index)), cancellationToken, fields);
            }
            return DatasetModule.Filter(FSharpFunc<int, bool>.FromConverter(index => evaluateCondition(a, selectedFields, width, index)), cancellationToken, fields);
        }
    }
}
