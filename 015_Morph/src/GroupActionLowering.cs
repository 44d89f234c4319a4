using Morph.Engine;
using Morph.Engine.Types;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSContracts = Morph.FSContracts;
using ColumnFormat = Morph.FSContracts.ColumnFormat;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using FSField = Morph.FSContracts.Field;
using FSColumnBase = Morph.FSContracts.ColumnBase;


using System;

/// <summary>
/// Lowers a GroupAction into a new or replaced column of the dataset.
/// Processing of the action happens in the 'ApplyGroupAction' method.
/// </summary>
internal static class GroupActionLowering
{
    /// <summary>
    /// Curried so the same resolver works for every branch: the outer call takes the computed
    /// column, and the inner call takes the current field array and returns the updated array.
    /// </summary>
    internal static FSharpFunc<FSColumnBase, FSharpFunc<FSField[], FSField[]>> CreateColumnResolver(GroupAction group, AddReplaceColumn addReplace, FSField fieldInvolved, string columnName)
    {
        //either append a new column to the fields
        //  or
        //replace the content of the existing column with the same name
        return FuncConvert.FromFunc<FSColumnBase, FSharpFunc<FSField[], FSField[]>>(columnBase =>
        {

            ColumnFormat? DefaultFormat = null;
            int? DefaultWidth = null;

            if (addReplace.IsNewColumn)//this is a new column
            {
                //create a new field based on the existing data
                var newField = group.NewField(columnName,
                                           columnBase,
                                           null,
                                           DefaultWidth,
                                           DefaultFormat
                                           );

                return FuncConvert.FromFunc<FSField[], FSField[]>(preFields => DatasetModule.AppendField(newField, preFields));
            }
            else //not a new column, replace the content of an existing column
            {
                // The replaced field is built with the lookup field's MetaColumn, so the
                // replacement keeps that column's metadata.
                var oldField = group.InvolvedField(columnName, columnBase, fieldInvolved.MetaColumn);

                return FuncConvert.FromFunc<FSField[], FSField[]>(preFields => DatasetModule.ReplaceField(oldField, preFields));
            }
        });
    }



    /// <summary>
    /// Add or replace a column based on the results of the group function.
    /// Cells of the lookup column that match the selected values (or, inverted, that don't match them)
    /// get the group value; all other cells keep their original value.
    /// </summary>
    internal static ActionResult ApplyGroupAction(EvaluationContext eContext, GroupAction action)
    {
        var (dataset, arrayOfFields, rowsCount) = action.Properties;

        var addRepl = action.AddReplaceColumn;

        var columnName = addRepl.ColumnName;

        var (groupValue, fieldsInvolved) = ExpressionCompiler.ParseFormula(action, dataset, eContext.Model, action.GroupValue);

        var fieldInvolved = dataset.GetField(action.LookupColumnName);

        // The local flag is the negation of the action's flag; when it is true, cells found in the
        // selected values get the group value, and otherwise cells outside them do.
        var groupAllButSelected = !action.GroupAllButSelected;

        var selectedValuesFile = action.Values;

        var cancellationToken = eContext.CancellationToken;

        //if the columns has no any records (header only), let's create then an 'empty' column
        FSField[] fieldsUpdated = null;

        // With no rows, the selected values and the formula are never looked at; the shared empty
        // constant column is used for both add and replace.
        if (rowsCount == 0)
        {
            fieldsUpdated = GroupActionLowering.CreateColumnResolver(action, addRepl, fieldInvolved, columnName).Invoke(FSContracts.ConstantColumn.empty).Invoke(arrayOfFields);
        }
        //if the group action has selected values
        else if (selectedValuesFile.Count > 0)
        {
            //transform the selected values into a hashtable
            var hashtableResult = new System.Collections.Generic.Dictionary<FSContracts.Cell, int>(selectedValuesFile.Count, FSContracts.CellEqualityComparer.Instance);
            foreach (var cell in selectedValuesFile)
            {
                // Dictionary.Add throws ArgumentException if two selected cells compare equal
                // under CellEqualityComparer, so the value list must hold no duplicates under that
                // comparer.
                hashtableResult.Add(cell, 0);
                cancellationToken.ThrowIfCancellationRequested();
            }

            //the for loop is getting the value from the right cell
            FSharpFunc<int, FSContracts.Cell> getFromCellOrGroupBy = FuncConvert.FromFunc<int, FSContracts.Cell>(index =>
            {
                // Checked once per row, so a cancellation stops the parallel build part-way
                // instead of after all rows.
                cancellationToken.ThrowIfCancellationRequested();
                var currentCell = fieldInvolved[index];

                // A true flag keeps the lookup result as is, and a false flag inverts it. For
                // example, with selected values {A}, a row holding A gets the group value when the
                // flag is true and keeps A when it is false.
                Func<bool, bool> groupAllButSelectedFunc = groupAllButSelected ? v => v : (v => !v);

                return groupAllButSelectedFunc(hashtableResult.ContainsKey(currentCell)) ?
                    groupValue.Execute.Invoke(index, dataset) : //if the value is included int the hashtable, group with the groupvalue.
                    currentCell;
            });

            //using a parallel - but caution here - the formula can be called in parallel!
            var newUncompressedColumns = new FSContracts.UncompressedColumn(ArrayModule.Parallel.Initialize(rowsCount, getFromCellOrGroupBy));
            fieldsUpdated = GroupActionLowering.CreateColumnResolver(action, addRepl, fieldInvolved, columnName).Invoke(newUncompressedColumns).Invoke(arrayOfFields);
        }
        else //no values are selected, so no need to look up any cells. size equals to rowsCount
        {
            // With nothing selected and the flag true, no cell can match, so every cell keeps its
            // original value and the result is a copy of the lookup column.
            if (groupAllButSelected)
            {
                fieldsUpdated = GroupActionLowering.CreateColumnResolver(action, addRepl, fieldInvolved, columnName).Invoke(new FSContracts.UncompressedColumn(ArrayModule.Parallel.Initialize(rowsCount, FuncConvert.FromFunc<int, FSContracts.Cell>(index => fieldInvolved[index])))).Invoke(arrayOfFields);
            }
            else //every cell gets the group value
            {
                // A constant formula is evaluated once, at row 0, and that one cell is shared by
                // all rowsCount rows. A formula that is not constant is evaluated for each row, in
                // parallel.
                if (groupValue.MetaInfo.IsConstant) //when action is arithmetic and handled by datadriver, group value won't be constant.
                {
                    fieldsUpdated = GroupActionLowering.CreateColumnResolver(action, addRepl, fieldInvolved, columnName).Invoke(new FSContracts.ConstantColumn(rowsCount, groupValue.Execute.Invoke(0, dataset))).Invoke(arrayOfFields);
                }
                else
                {
                    fieldsUpdated = GroupActionLowering.CreateColumnResolver(action, addRepl, fieldInvolved, columnName).Invoke(new FSContracts.UncompressedColumn(ArrayModule.Parallel.Initialize(rowsCount, FuncConvert.FromFunc<int, FSContracts.Cell>(index => groupValue.Execute.Invoke(index, dataset))))).Invoke(arrayOfFields);
                }
            }
        }

        return new ActionResult(fieldsUpdated, fieldsInvolved, System.Array.Empty<Morph.CSContracts.Errors.Warning>(), null);
    }
}
