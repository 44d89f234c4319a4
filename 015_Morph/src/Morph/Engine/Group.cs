using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Errors;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine.Types;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// Contains logic for executing a <see cref="GroupAction"/>. The action replaces the values of a lookup column with a group value.
    /// It does so for rows whose value is among a set of selected values, or for the rest when <see cref="GroupAction.GroupAllButSelected"/> is set.
    /// </summary>
    static class Group
    {
        /// <summary>
        /// Executes a Group action.
        /// Rows whose lookup value is among the selected values get the group value.
        /// With <see cref="GroupAction.GroupAllButSelected"/> set, it is the rows whose lookup value is not among them.
        /// All other rows keep their lookup value.
        /// Without selected values, every row gets the group value when <see cref="GroupAction.GroupAllButSelected"/> is set, and an empty cell otherwise.
        /// The result is either added as a new column or replaces the lookup column.
        /// </summary>
        /// <param name="context">For execution and cancellation</param>
        /// <param name="action"></param>
        /// <returns>
        /// A <see cref="ActionResult"/> with the resulting fields and the warnings of the group expression.
        /// </returns>
        internal static Morph.Engine.Types.ActionResult exec(EvaluationContext context, Morph.CSContracts.Actions.GroupAction action)
        {
            var action_properties = action.Properties;
            var field_count = action_properties.Item3;
            var input = action_properties.Item1;
            var inputFields = action_properties.Item2;
            var addReplaceColumn = action.AddReplaceColumn;
            var columnName = addReplaceColumn.ColumnName;
            var typedGroupExpr = TypifiedExpression.toFormula(action, input, context.Variables, action.GroupValue);
            var warnings = typedGroupExpr.Item2;
            var groupFormula = typedGroupExpr.Item1;
            var lookupField = input.GetField(action.LookupColumnName);
            // This holds the negation of GroupAllButSelected, so true means the selected rows are
            // the ones that get the group value.
            var groupAllButSelected = !action.GroupAllButSelected;
            var groupOn = action.Values;
            var token = context.CancellationToken;

            Func<string, Func<ColumnBase,
                Func<Field[], Field[]>>> applyToColumnBase = columnName_ => column =>
            {
                Func<Field[], Field[]> addField = fields =>
                {
                    var newField = action.NewField(columnName_, column);
                    return ArrayModule.Append(fields, new[] { newField });
                };
                Func<Field[], Field[]> replaceField = fields =>
                {
                    // Replacing reuses the lookup column's MetaColumn, so the new field stands in
                    // for the lookup column.
                    var newField = action.InvolvedField(columnName_, column, lookupField.MetaColumn);
                    return DatasetModule.ReplaceFieldsIn(fields, new[] { newField });
                };
                return addReplaceColumn.IsNewColumn ? addField : replaceField;
            };

            Field[] exec;
            // With zero rows there is nothing to evaluate, so an empty constant column is attached
            // whatever the selection or formula.
            if (field_count == 0)
            {
                exec = applyToColumnBase(columnName)(ConstantColumn.empty)(inputFields);
            }
            else if (groupOn.Count > 0)
            {
                // The dictionary serves only as a lookup set, and its values are never read. Add
                // throws on a duplicate key, so Values must not hold two cells the comparer counts
                // as equal.
                var hashTable = new Dictionary<Cell, int>(groupOn.Count, new CellEqualityComparer());
                foreach (Cell cell in groupOn)
                {
                    hashTable.Add(cell, 0);
                    token.ThrowIfCancellationRequested();
                }
                // When the local flag is true, rows found in the set take the group value.
                // Otherwise the test is inverted and rows not in the set are grouped.
                Func<bool, bool> booleanFun = groupAllButSelected ? new Func<bool, bool>(x => x) : new Func<bool, bool>(x => !x);
                // Rows are computed in parallel, so this delegate only reads the shared set, the
                // lookup field and the formula.
                Converter<int, Cell> func = row =>
                {
                    token.ThrowIfCancellationRequested();
                    var key = lookupField[row];
                    // Rows that are not grouped keep their original lookup cell unchanged.
                    return booleanFun(hashTable.ContainsKey(key)) ? groupFormula.Execute(row, input) : key;
                };
                var uncompressedColumn = new UncompressedColumn(ArrayModule.Parallel.Initialize(field_count, FSharpFunc<int, Cell>.FromConverter(func)));
                exec = applyToColumnBase(columnName)(uncompressedColumn)(inputFields);
            }
            else
            {
                // With no selected values and GroupAllButSelected unset, no row matches, so every
                // cell is left empty.
                if (groupAllButSelected)
                {
                    exec = applyToColumnBase(columnName)(new ConstantColumn(field_count, Cell.Nothing))(inputFields);
                }
                else if (groupFormula.MetaInfo.IsConstant)
                {
                    // A constant formula gives the same cell for every row, so it is evaluated
                    // once at row 0 and stored as a constant column instead of one cell per row.
                    exec = applyToColumnBase(columnName)(new ConstantColumn(field_count, groupFormula.Execute(0, input)))(inputFields);
                }
                else
                {
                    exec = applyToColumnBase(columnName)(new UncompressedColumn(ArrayModule.Parallel.Initialize(field_count, FSharpFunc<int, Cell>.FromConverter(row => groupFormula.Execute(row, input)))))(inputFields);
                }
            }

            return new ActionResult(exec, warnings, new Warning[0], null);
        }
    }
}
