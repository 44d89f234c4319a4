/*
 * Two groups of helpers built on F# function objects. TypeIndexLookup finds the registered (index,
 * type) pairs that a value is an instance of and returns the index of the most derived one.
 * FieldFiltering keeps or drops dataset rows by whether a named column's cell is in a cell set.
 * ApplySelectionFilter unpacks the action, SelectFieldRows builds the membership predicate, and
 * FilterFieldByPredicate runs it. It tests a constant once, tests every row, or tests each
 * vocabulary entry of a compressed column once and maps the results back to rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal static class TypeIndexLookup {

    /// <summary>
    /// Returns None when no registered type is assignable from the value's runtime type. It also
    /// returns None when the assignable types have no single most derived member, such as two
    /// unrelated interfaces. Example: given (0, Object), (1, Exception), (2, ArgumentException) and
    /// an ArgumentNullException value, all three pass the first filter. Only ArgumentException has
    /// every candidate equal to itself or a base of it, so 2 is returned. A null value throws at
    /// GetType.
    /// </summary>
    internal static Microsoft.FSharp.Core.FSharpOption<int> FindTypeIndex(object value, Tuple<int, System.Type>[] registeredTypes) {
        System.Type valueType = value.GetType();
        Tuple<int, System.Type>[] assignable = Microsoft.FSharp.Collections.ArrayModule.Filter<Tuple<int, System.Type>>(new TypeIndexLookup.TypeAssignableTo(valueType), registeredTypes);
        // The second filter keeps entries whose type is at least as derived as every assignable
        // entry. Duplicate types all survive it, and TryHead takes the first in array order.
        Microsoft.FSharp.Core.FSharpOption<Tuple<int, System.Type>> mostSpecific = Microsoft.FSharp.Collections.ArrayModule.TryHead<Tuple<int, System.Type>>(Microsoft.FSharp.Collections.ArrayModule.Filter<Tuple<int, System.Type>>(new TypeIndexLookup.AllCompatibleTypes(assignable), assignable));
        if ((object)mostSpecific == null) {
            return null;
        }
        Tuple<int, System.Type> entry = mostSpecific.Value;
        return Microsoft.FSharp.Core.FSharpOption<int>.Some(entry.Item1);
    }

    /// <summary>
    /// Keeps an entry when every candidate's type equals the entry's type or is assignable from it.
    /// </summary>
    [Serializable]
    internal sealed class AllCompatibleTypes : Microsoft.FSharp.Core.FSharpFunc<Tuple<int, System.Type>, bool> {
        public Tuple<int, System.Type>[] Candidates;

        [System.Diagnostics.DebuggerNonUserCode]
        internal AllCompatibleTypes(Tuple<int, System.Type>[] candidates) {
            this.Candidates = candidates;
        }

        public override bool Invoke(Tuple<int, System.Type> entry) {
            System.Type type = entry.Item2;
            return Microsoft.FSharp.Collections.ArrayModule.ForAll<Tuple<int, System.Type>>(new TypeIndexLookup.TypeMatchesOrDerives(type), this.Candidates);
        }
    }

    /// <summary>
    /// True when the value's type is the entry's type or derives from or implements it.
    /// </summary>
    [Serializable]
    internal sealed class TypeAssignableTo : Microsoft.FSharp.Core.FSharpFunc<Tuple<int, System.Type>, bool> {
        public System.Type TargetType;

        [System.Diagnostics.DebuggerNonUserCode]
        internal TypeAssignableTo(System.Type targetType) {
            this.TargetType = targetType;
        }

        public override bool Invoke(Tuple<int, System.Type> entry) {
            System.Type type = entry.Item2;
            return type.IsAssignableFrom(this.TargetType);
        }
    }

    /// <summary>
    /// Compares one candidate's type against the type fixed at construction. Equality covers the
    /// same-type case before IsAssignableFrom is checked.
    /// </summary>
    [Serializable]
    internal sealed class TypeMatchesOrDerives : Microsoft.FSharp.Core.FSharpFunc<Tuple<int, System.Type>, bool> {
        public System.Type ValueType;

        [System.Diagnostics.DebuggerNonUserCode]
        internal TypeMatchesOrDerives(System.Type valueType) {
            this.ValueType = valueType;
        }

        public override bool Invoke(Tuple<int, System.Type> entry) {
            System.Type type = entry.Item2;
            return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Type>(this.ValueType, type) || type.IsAssignableFrom(this.ValueType);
        }
    }
}


internal static class FieldFiltering {

    /// <summary>
    /// The row matches when its vocabulary index points to an entry the predicate accepted.
    /// </summary>
    internal static void CollectMatchingIndex(bool[] vocabularyMatches, List<int> rowIndexes, int rowIndex, int vocabularyIndex) {
        if (vocabularyMatches[vocabularyIndex]) {
            rowIndexes.Add(rowIndex);
        }
    }

    internal static Morph.FSContracts.Field[] FilterFieldByPredicate(CancellationToken cancellationToken, Morph.FSContracts.Field[] fields, Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> predicate, Morph.FSContracts.Field field) {
        Morph.FSContracts.ColumnBase column = field.Column;
        Morph.FSContracts.ConstantColumn constantColumn = column as Morph.FSContracts.ConstantColumn;
        // A constant column holds one cell for every row, so one predicate call decides for the
        // whole dataset. On a match the fields are returned unchanged, and otherwise they are
        // passed to trim.
        if (constantColumn != null) {
            if (predicate.Invoke(constantColumn.Constant)) {
                return fields;
            }
            return Morph.DataServices.DatasetModule.trim(fields);
        }
        Morph.FSContracts.CompressedColumn compressedColumn = column as Morph.FSContracts.CompressedColumn;
        if (compressedColumn == null) {
            return Morph.FSContracts.Helper.systemfail<Morph.FSContracts.Field[]>(StringLookup.LookupString(-1667707438));
        }
        // When the vocabulary has at least as many entries as the column has rows, the predicate
        // is run per row through Filter instead.
        if (compressedColumn.Vocabulary.Length >= column.Length) {
            return Morph.DataServices.DatasetModule.Filter(new FieldFiltering.FieldValuePredicate(predicate, field), cancellationToken, fields);
        }
        // Array.Parallel.map invokes the predicate concurrently across vocabulary entries.
        bool[] vocabularyMatches = Microsoft.FSharp.Collections.ArrayModule.Parallel.Map<Morph.FSContracts.Cell, bool>(predicate, compressedColumn.Vocabulary);
        List<int> rowIndexes = new List<int>();
        Morph.FSContracts.CompressedBitArray vector = compressedColumn.Vector;
        Morph.DataServices.Aux.Utils.BatchCompressedIntReader reader = new Morph.DataServices.Aux.Utils.BatchCompressedIntReader(vector.Array, vector.BitWidth, vector.Length);
        int[] buffer = reader.Buffer;
        // Example: vocabulary [a, b, c] with only b accepted gives matches [false, true, false]. A
        // vector [1, 0, 1, 2] then collects rows 0 and 2.
        while (reader.CanRead()) {
            // The count is taken before the batch is read, so buffer slot i maps to row batchStart
            // + i.
            int batchStart = reader.CountRead;
            int batchSize = reader.ReadBatch();
            for (int i = 0; i < batchSize; i++) {
                CollectMatchingIndex(vocabularyMatches, rowIndexes, batchStart + i, buffer[i]);
            }
        }
        // Batches are read in order, so the row indexes reach SelectRows in ascending order.
        return Morph.DataServices.DatasetModule.SelectRows(rowIndexes.ToArray(), cancellationToken, fields);
    }

    internal static Morph.FSContracts.Field[] SelectFieldRows(string columnName, Morph.CSContracts.CellSet values, bool removeSelected, CancellationToken cancellationToken, Morph.FSContracts.Dataset dataset) {
        Morph.FSContracts.Field[] fields = dataset.Fields;
        Morph.FSContracts.Field field = Morph.DataServices.DatasetModule.TrySelectField(columnName, fields);
        // An empty value set returns the fields unchanged in both modes, so an empty
        // keep-selection filters nothing out.
        if (values.Count > 0) {
            Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> predicate;
            if (removeSelected) {
                predicate = new FieldFiltering.CellNotInSetPredicate(values);
            } else {
                predicate = new FieldFiltering.CellInSetPredicate(values);
            }
            return FilterFieldByPredicate(cancellationToken, fields, predicate, field);
        }
        return fields;
    }

    internal static Morph.FSContracts.Field[] ApplySelectionFilter(Morph.Engine.EvaluationContext context, Morph.CSContracts.Actions.SelectionFilterAction action) {
        // FirstInput must be a MetaDataset, or the cast throws InvalidCastException.
        Morph.FSContracts.Field[] result = SelectFieldRows(action.ColumnName, action.Values, action.RemoveSelectedValues, context.CancellationToken, ((Morph.CSContracts.MetaDataset)action.FirstInput).Dataset);
        // The involved field is taken from the filtered result, not from the input dataset.
        action.InvolvedField(Morph.DataServices.DatasetModule.SelectField(action.ColumnName, result));
        return result;
    }

    /// <summary>
    /// Keeps cells contained in the set and is used when selected values are kept.
    /// </summary>
    [Serializable]
    internal sealed class CellInSetPredicate : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> {
        public Morph.CSContracts.CellSet Cells;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CellInSetPredicate(Morph.CSContracts.CellSet cells) {
            this.Cells = cells;
        }

        public override bool Invoke(Morph.FSContracts.Cell cell) {
            return this.Cells.Contains(cell);
        }
    }

    /// <summary>
    /// Keeps cells absent from the set and is used when selected values are removed.
    /// </summary>
    [Serializable]
    internal sealed class CellNotInSetPredicate : Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> {
        public Morph.CSContracts.CellSet Cells;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CellNotInSetPredicate(Morph.CSContracts.CellSet cells) {
            this.Cells = cells;
        }

        public override bool Invoke(Morph.FSContracts.Cell cell) {
            return !this.Cells.Contains(cell);
        }
    }

    /// <summary>
    /// Adapts a cell predicate to a row-index predicate by reading the field's cell at that index.
    /// </summary>
    [Serializable]
    internal sealed class FieldValuePredicate : Microsoft.FSharp.Core.FSharpFunc<int, bool> {
        public Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> Predicate;
        public Morph.FSContracts.Field Field;

        [System.Diagnostics.DebuggerNonUserCode]
        internal FieldValuePredicate(Microsoft.FSharp.Core.FSharpFunc<Morph.FSContracts.Cell, bool> predicate, Morph.FSContracts.Field field) {
            this.Predicate = predicate;
            this.Field = field;
        }

        public override bool Invoke(int rowIndex) {
            return this.Predicate.Invoke(this.Field[rowIndex]);
        }
    }
}
