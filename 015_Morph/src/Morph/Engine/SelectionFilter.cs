/*
 * Filters a dataset's rows by whether the cells of one named column belong to a value set, either
 * keeping or removing those values. eval resolves the inputs and calls evaluateDefault, which
 * turns the set into a keep or remove condition over cells. evalField then picks a strategy by
 * column kind. A constant column is decided with a single test. A compressed column with fewer
 * distinct values than rows tests only its vocabulary and maps the hits back to row indices. Any
 * other compressed column is tested row by row. Afterwards the column is looked up in the filtered
 * result and reported to the action.
 */
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Threading;
using System;

namespace Morph.Engine
{
    public static partial class SelectionFilter
    {
        internal static Field[] evalField(CancellationToken token, Field[] data, 
            FSharpFunc<Cell, bool> condition, Field field)
        {
            var c = field.Column as ConstantColumn;
            if (c != null)
            {
                // Every row of a constant column holds the same cell, so one condition call
                // decides for all rows. Either the data is returned unchanged or it goes through
                // DatasetModule.trim.
                if (condition.Invoke(c.Constant)) return data;
                else return DatasetModule.trim(data);
            }

            var column = field.Column as CompressedColumn;
            // The shortcut applies only when distinct values are fewer than rows. For example,
            // 1,000,000 rows with 12 distinct values need 12 condition calls instead of a million.
            if (column != null && column.Vocabulary.Length < column.Length)
            {
                // only evaluate the vocabulary entries, not all cells
                var selectedVocabularyCells = ArrayModule.Parallel.Map(condition, column.Vocabulary);
                // creates a selection vector based on the IsIndexedCell vector and the index sequence
                var selectionVector = new System.Collections.Generic.List<int>();
                // VocabularySelector receives row and vocabulary index pairs from the column
                // vector. It appends the row index to selectionVector whenever that row's
                // vocabulary entry passed the condition.
                ColumnVector.iteri(new VocabularySelector(selectedVocabularyCells, selectionVector), column.Vector);
                return (DatasetModule.SelectRows(selectionVector.ToArray(), token, data));
            }

            // Reached when the vocabulary is at least as long as the column, so each cell is
            // tested through RowCondition.
            if (field.Column is CompressedColumn)
            {
                return (DatasetModule.Filter(new RowCondition(condition, field), token, data));
            }

            // Any column that is neither constant nor compressed is rejected here.
            return (Helper.systemfail<Field[]>("Column type not supported."));
        }

        internal static Field[] evaluateDefault(string columnName, CellSet values, 
            bool removeValues, CancellationToken token, Dataset dataset)
        {
            var data = dataset.Fields;
            var field = DatasetModule.TrySelectField(columnName, data);
            // An empty value set returns the data untouched in both keep and remove mode, instead
            // of keeping nothing.
            if (values.Count > 0)
            {
                FSharpFunc<Cell, bool> condition;
                if (removeValues) condition = new RemoveValuesCondition(values);
                else condition = new KeepValuesCondition(values);
                return (evalField(token, data, condition, field));
            }
            else
            {
                return (data);
            }
        }

        internal static Field[] eval(EvaluationContext context, SelectionFilterAction action)
        {
            var columnName = action.ColumnName;
            var values = action.Values;
            var removeSelectedValues = action.RemoveSelectedValues;
            var firstInput = action.FirstInput;
            var token = context.CancellationToken;
            var resultData = evaluateDefault(columnName, values, removeSelectedValues, token, firstInput.Dataset);
            // The field is looked up again in the filtered result, so the field reported to the
            // action is the filtered one, not the input column.
            var involvedField = DatasetModule.SelectField(action.ColumnName, resultData);
            action.InvolvedField(involvedField);
            return (resultData);
        }

        [Serializable]
        internal sealed class RemoveValuesCondition : FSharpFunc<Cell, bool>
        {
            public CellSet values;

            internal RemoveValuesCondition(CellSet values)
            {
                this.values = values;
            }

            public override bool Invoke(Cell cell)
            {
                // Remove mode: a cell passes when it is not in the set.
                return !values.Contains(cell);
            }
        }

        [Serializable]
        internal sealed class KeepValuesCondition : FSharpFunc<Cell, bool>
        {
            public CellSet values;

            internal KeepValuesCondition(CellSet values)
            {
                this.values = values;
            }

            public override bool Invoke(Cell cell)
            {
                return values.Contains(cell);
            }
        }

        [Serializable]
        internal sealed class VocabularySelector : OptimizedClosures.FSharpFunc<int, int, Unit>
        {
            /// <summary>
            /// selectedVocabularyCells holds the condition's result per vocabulary position.
            /// selectionVector is the list created in evalField and filled in place here.
            /// </summary>
            public bool[] selectedVocabularyCells;
            public System.Collections.Generic.List<int> selectionVector;

            internal VocabularySelector(bool[] selectedVocabularyCells, System.Collections.Generic.List<int> selectionVector)
            {
                this.selectedVocabularyCells = selectedVocabularyCells;
                this.selectionVector = selectionVector;
            }

            public override Unit Invoke(int cellIndex, int vocIndex)
            {
                if (selectedVocabularyCells[vocIndex])
                {
                    selectionVector.Add(cellIndex);
                }
                // F# represents the unit value as null.
                return null;
            }
        }

        [Serializable]
        internal sealed class RowCondition : FSharpFunc<int, bool>
        {
            public FSharpFunc<Cell, bool> cellCondition;
            public Field field;

            internal RowCondition(FSharpFunc<Cell, bool> cellCondition, Field field)
            {
                this.cellCondition = cellCondition;
                this.field = field;
            }

            public override bool Invoke(int rowIndex)
            {
                // Applies the cell condition to this field's cell at the given row, one call per
                // row.
                return cellCondition.Invoke(field[rowIndex]);
            }
        }
    }
}
