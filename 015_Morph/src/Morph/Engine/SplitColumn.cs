/*
 * Computes the output fields of delimited and fixed-width text split actions. Each Evaluate first
 * collects the names of the columns the split produces, adding the remaining-symbols column when
 * the action keeps leftovers. It then runs the matching split driver over the first input's
 * dataset to get intermediate fields. Each of these goes through ToOutputField, which rebuilds
 * fields named in that set with the action's NewField and returns every other field as it is. A
 * null field array from a driver raises ArgumentNullException.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Text;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static class SplitColumn
    {
        /// <summary>
        /// Matching uses the set's default comparer, so it is exact and case-sensitive: with set
        /// {"A","B"}, field "A" is rebuilt on the same column, while "a" or "C" comes back as the
        /// same object.
        /// </summary>
        internal static Field ToOutputField(
          SplitDelimitedTextAction action,
          HashSet<string> outputNames,
          Field field)
        {
            string name = field.Name;
            // Both optional values stay empty, so the rebuilt field carries no snapshot position
            // and no column format.
            int? snapShotPosition = new int?();
            ColumnFormat? format = new ColumnFormat?();
            if (outputNames.Contains(name))
                return action.NewField(name, field.Column, null, snapShotPosition, format);
            else
                return field;
        }

        internal static Field[] Evaluate(EvaluationContext context, SplitDelimitedTextAction action)
        {
            // Getting the output field names
            HashSet<string> set = new HashSet<string>(action.SplitColumnNames);
            // Without this flag, a field carrying the remaining-symbols name would not be in the
            // set and would pass through unchanged.
            if (action.PutRemainingSymbolsIntoColumn)
                set.Add(action.RemainingSymbolsColumnName);

            // Getting the intermediate fields
            DelimitedTextSplitDriverOptions textSplitDriverOptions = new DelimitedTextSplitDriverOptions(action);
            DelimitedTextSplitDriver textSplitDriver = new DelimitedTextSplitDriver(
              ((action).FirstInput).Dataset,
              textSplitDriverOptions,
              context.CancellationToken);
            // Loading the split dataset here yields the intermediate fields; their names are what
            // the set is checked against.
            Field[] intermediateFields = textSplitDriver.LoadDataset().Fields;

            if (intermediateFields == null) throw new System.ArgumentNullException(fp.cja(-1604468466));

            // Constructing new fields from intermediate fields
            Field[] fieldsInternal = new Field[intermediateFields.Length];
            // The output keeps the drivers' length and field order, replacing matched entries one
            // by one.
            for (int index = 0; index < fieldsInternal.Length; ++index)
                fieldsInternal[index] = SplitColumn.ToOutputField(action, set, intermediateFields[index]);
            return fieldsInternal;
        }

        internal static Field ToOutputField(
              SplitFixedWidthTextAction action,
              HashSet<string> outputNames,
              Field field)
        {
            string name = field.Name;
            int? snapShotPosition = new int?();
            ColumnFormat? format = new ColumnFormat?();
            if (outputNames.Contains(name))
                return action.NewField(name, field.Column, null, snapShotPosition, format);
            else
                return field;
        }

        /// <summary>
        /// Splits a single column into multiple columns based on fixed widths.
        /// </summary>
        internal static Field[] Evaluate(EvaluationContext context, SplitFixedWidthTextAction action)
        {
            Field[] fieldArray;
            // Names come from each FixedWidthColumn's Name; duplicate names collapse into one set
            // entry.
            HashSet<string> hashSet1 = new HashSet<string>(Microsoft.FSharp.Collections.SeqModule.Map<FixedWidthColumn, string>(SplitColumn.FixedWidthColumnName.Instance, action.Columns));
            if (action.PutRemainingSymbolsIntoColumn)
                hashSet1.Add(action.RemainingSymbolsColumnName);
            FixedWidthTextSplitDriverOptions splitDriverOptions = new FixedWidthTextSplitDriverOptions(action);
            // Unlike the delimited driver, this constructor takes the options before the dataset.
            FixedWidthTextSplitDriver widthTextSplitDriver = new FixedWidthTextSplitDriver(splitDriverOptions, ((action).FirstInput).Dataset, context.CancellationToken);
            Field[] fields = widthTextSplitDriver.LoadDataset().Fields;
            if (fields != null)
            {
                fieldArray = fields;
            }
            else
            {
                throw new System.ArgumentNullException(fp.cja(-1604468466));
            }
            // Same per-field rebuild as the delimited case, but with the fixed-width action's
            // NewField.
            Field[] fieldsInternal = new Field[fieldArray.Length];
            for (int index = 0; index < fieldsInternal.Length; ++index)
                fieldsInternal[index] = SplitColumn.ToOutputField(action, hashSet1, fieldArray[index]);
            return fieldsInternal;
        }

        [System.Serializable]
        internal sealed class FixedWidthColumnName : FSharpFunc<FixedWidthColumn, string>
        {
            [DebuggerNonUserCode]
            internal FixedWidthColumnName()
            {
            }

            internal static readonly SplitColumn.FixedWidthColumnName Instance = new SplitColumn.FixedWidthColumnName();

            public override string Invoke(FixedWidthColumn column)
            {
                return column.Name;
            }
        }
    }
}
