/*
 * Turns a dataset's columns into rows. Every column not named in the action's except list becomes
 * a block of rows, tagged by a label column holding its name and a data column holding its cells,
 * while the excepted columns are repeated alongside. Run splits the fields into these two sets,
 * picks the two new column names and makes them unique. It then calls UnpivotRows when there are
 * both rows and value columns, or UnpivotEmpty otherwise. The nested FSharpFunc classes are the
 * predicates and mappers passed to the F# array and sequence functions.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static class Unpivot {
        /// <summary>
        /// Output is value-column-major: all rows of the first value field, then all rows of the
        /// second, and so on. The group columns, labels and data use this same order, so each
        /// output row lines up across them.
        /// </summary>
        internal static Field[] UnpivotRows(UnpivotAction action, string labelsName, string dataName, Field[] valueFields, Field[] groupFields, int valueCount, int rowCount, Unit unit) {
            // For 3 rows and 2 value fields the result has 6 rows.
            int newLength = rowCount * valueCount;
            // Each group column is repeated valueCount times end to end; with 3 rows, output row 4
            // holds the group values of input row 1 (4 mod 3).
            Field[] repeatedGroups = ArrayModule.Parallel.Map<Field, Field>(new RepeatField(valueCount, newLength), groupFields);
            // The vocabulary has one slot per value field plus slot 0, which LabelCell fills with
            // Nothing.
            Cell[] labels = new Cell[valueFields.Length + 1];
            for (int i = 0; i < labels.Length; i++) {
                labels[i] = LabelCell(valueFields, i);
            }
            // LabelIndex maps an output position to vocabulary slot 1 + position / rowCount; with
            // rowCount 3, positions 0-2 get slot 1 (the first value field's name) and positions
            // 3-5 get slot 2.
            CompressedBitArray labelVector = ColumnVector.init(true, labels.Length - 1, newLength, new LabelIndex(rowCount));
            Field labelsField = action.NewField(labelsName, new CompressedColumn(labels, labelVector, false, true), null, null, null);
            Cell[] data = ArrayModule.Create<Cell>(newLength, Cell.Nothing);
            // Value field i goes into the block starting at i * rowCount, which matches the label
            // slot LabelIndex picks for that block.
            for (int i = 0; i < valueCount; i++) {
                Field field = valueFields[i];
                for (int row = 0; row < rowCount; row++) {
                    data[i * rowCount + row] = field[row];
                }
            }
            Field dataField = action.NewField(dataName, new UncompressedColumn(data), null, null, null);
            // Result columns are the repeated group columns in dataset order, then labels, then
            // data.
            return ArrayModule.Append<Field>(repeatedGroups, new Field[]{labelsField, dataField});
        }
        /// <summary>
        /// Handles the cases UnpivotRows skips: no value fields, no rows, or both.
        /// </summary>
        internal static Field[] UnpivotEmpty(UnpivotAction action, string labelsName, string dataName, Field[] valueFields, Field[] groupFields, int rowCount, Unit unit) {
            // Rows but no value fields: group columns are kept as they are, and the label and data
            // columns are empty fields with the same row count.
            if (rowCount > 0) {
                string[] names = new string[]{labelsName, dataName};
                Field[] emptyFields = new Field[names.Length];
                for (int i = 0; i < emptyFields.Length; i++) {
                    emptyFields[i] = action.NewEmptyField(names[i], rowCount);
                }
                return ArrayModule.Append<Field>(groupFields, emptyFields);
            }
            // No input rows: the output gets one row per value field, with the label holding that
            // field's name, so value fields A and B give two rows labelled A and B. If there are
            // no value fields either, every column has length 0.
            int length = valueFields.Length;
            ColumnBuilder builder = new ColumnBuilder(length);
            for (int i = 0; i < valueFields.Length; i++) {
                builder.Add(Cell.NewText(valueFields[i].Name));
            }
            Field labelsField = action.NewField(labelsName, builder.ToColumn(), null, null, null);
            Field dataField = action.NewEmptyField(dataName, length);
            if (groupFields == null) {
                throw new ArgumentNullException(EncodedStrings.Get(-1604468466));
            }
            // Group columns keep their names and metadata but hold only Nothing, since there are
            // no input values to repeat.
            Field[] emptyGroups = new Field[groupFields.Length];
            for (int i = 0; i < emptyGroups.Length; i++) {
                emptyGroups[i] = EmptyColumn(length, groupFields[i]);
            }
            return ArrayModule.Append<Field>(emptyGroups, new Field[]{labelsField, dataField});
        }
        /// <summary>
        /// Slot 0 is Nothing and slot i is the name of fields[i - 1], so index must lie in
        /// 0..fields.Length.
        /// </summary>
        internal static Cell LabelCell(Field[] fields, int index) {
            switch (index) {
            case 0:
                return Cell.Nothing;
            default:
                return Cell.NewText(fields[index - 1].Name);
            }
        }
        /// <summary>
        /// Gives a constant Nothing column of the given length, taking the name and MetaColumn from
        /// field.
        /// </summary>
        internal static Field EmptyColumn(int length, Field field) {
            return new Field(field.Name, new ConstantColumn(length, Cell.Nothing), field.MetaColumn);
        }
        internal static Field[] Run(UnpivotAction action)
        {
            Dataset dataset = action.FirstInput.Dataset;
            StringCollection groupColumnNames = action.ExceptColumnNames;
            string requestedLabelsName;
            // An empty or null label name falls back to a built-in default.
            if (string.IsNullOrEmpty(action.LabelsColumnName)) {
                requestedLabelsName = EncodedStrings.Get(-1604493446);
            } else {
                requestedLabelsName = action.LabelsColumnName;
            }
            // The label name is made unique against the group column names, because those columns
            // stay in the output.
            string labelsName = MorphUtil.SanitizeColumnName(requestedLabelsName, groupColumnNames);
            string requestedDataName;
            if (string.IsNullOrEmpty(action.DataColumnName)) {
                requestedDataName = EncodedStrings.Get(-1604493553);
            } else {
                requestedDataName = action.DataColumnName;
            }
            // The data name must also differ from the chosen label name, so labelsName is added to
            // the names it is checked against.
            string dataName = MorphUtil.SanitizeColumnName(requestedDataName, SeqModule.Append<string>(groupColumnNames, new string[]{labelsName}));
            // IsValueField and IsGroupField are exact complements, so each dataset field lands in
            // exactly one array, in dataset order.
            Field[] valueFields = ArrayModule.Filter<Field>(new IsValueField(groupColumnNames), dataset.Fields);
            Field[] groupFields = ArrayModule.Filter<Field>(new IsGroupField(groupColumnNames), dataset.Fields);
            int valueCount = valueFields.Length;
            int rowCount = dataset.Length;
            // Both counts must be positive for the row layout; a zero in either sends the work to
            // UnpivotEmpty.
            if (valueCount > 0 && rowCount > 0) {
                return UnpivotRows(action, labelsName, dataName, valueFields, groupFields, valueCount, rowCount, null);
            }
            return UnpivotEmpty(action, labelsName, dataName, valueFields, groupFields, rowCount, null);
        }
        [Serializable]
        internal sealed class IsGroupField : FSharpFunc<Field, bool> {
            public StringCollection groupColumnNames;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsGroupField(StringCollection groupColumnNames) {
                this.groupColumnNames = groupColumnNames;
            }
            /// <summary>
            /// True when any excepted name equals this field's name.
            /// </summary>
            public override bool Invoke(Field field) {
                return SeqModule.Exists<string>(new MatchesGroupName(field), groupColumnNames);
            }
        }
        [Serializable]
        internal sealed class MatchesGroupName : FSharpFunc<string, bool> {
            public Field f;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MatchesGroupName(Field field) {
                f = field;
            }
            public override bool Invoke(string name) {
                // string.Equals compares ordinally and case-sensitively, so names differing only
                // in case do not match.
                return string.Equals(name, f.Name);
            }
        }
        [Serializable]
        internal sealed class RepeatField : FSharpFunc<Field, Field> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int count;
            public int newLen;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RepeatField(int count, int newLen) {
                this.count = count;
                this.newLen = newLen;
            }
            /// <summary>
            /// Stretches a group column to newLen by repeating its contents count times. Only
            /// constant and compressed columns are handled.
            /// </summary>
            public override Field Invoke(Field field) {
                ColumnBase column = field.Column;
                ConstantColumn constant = column as ConstantColumn;
                if (constant != null) {
                    // A constant column only needs its length stretched to newLen. The field's
                    // MetaColumn is carried onto this result.
                    return new Field(field.Name, new ConstantColumn(newLen, constant.Constant), field.MetaColumn);
                }
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null) {
                    // The builder is sized for the full output length and reuses the source's
                    // vocabulary, so the index vector is copied without remapping.
                    CompressedBitProtoArray builder = new CompressedBitProtoArray(newLen, compressed.Vocabulary.Length - 1);
                    // Appends the whole source vector once per value field, giving the same
                    // end-to-end repetition as the labels and data.
                    for (int i = 0; i < count; i++) {
                        ColumnVectorBuilder.addVector(compressed.Vector, builder);
                    }
                    CompressedColumn repeated = new CompressedColumn(compressed.Vocabulary, builder.ToColumnVector(), compressed.HasNothing, compressed.IsVocabularyExact);
                    return new Field(field.Name, repeated, field.MetaColumn);
                }
                // Any other column kind ends in a system failure.
                return Helper.systemfail<Field>(EncodedStrings.Get(-1604463892));
            }
        }
        [Serializable]
        internal sealed class IsValueField : FSharpFunc<Field, bool> {
            public StringCollection groupColumnNames;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsValueField(StringCollection groupColumnNames) {
                this.groupColumnNames = groupColumnNames;
            }
            public override bool Invoke(Field field) {
                // Negation of the group test: a field is a value field when no excepted name
                // matches it.
                return !SeqModule.Exists<string>(new MatchesValueName(field), groupColumnNames);
            }
        }
        [Serializable]
        internal sealed class MatchesValueName : FSharpFunc<string, bool> {
            public Field f;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MatchesValueName(Field field) {
                f = field;
            }
            public override bool Invoke(string name) {
                return string.Equals(name, f.Name);
            }
        }
        [Serializable]
        internal sealed class LabelIndex : FSharpFunc<int, int> {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int oldLen;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal LabelIndex(int oldLen) {
                this.oldLen = oldLen;
            }
            public override int Invoke(int index) {
                // Integer division: with oldLen 4, index 7 gives 1 + 1 = 2.
                return 1 + index / oldLen;
            }
        }
    }
}
