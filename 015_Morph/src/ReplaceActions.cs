/// <summary>
/// Rewrites one column of a dataset by swapping each cell that is a key of the action's
/// calculated-value map for its mapped value, leaving other cells and fields as they were. When the
/// missing-value option is Fail, ReplaceCancellationTracker first marks every map key true in a
/// shared dictionary, and ReplaceValueMapper sets a key's mark to false when it replaces a cell.
/// ReplaceMissingValueReporter then fails on a key still marked, building the message through the
/// ColumnNameFormatter pair. The seeding must come before the mapping and the report after it,
/// because all three share that one dictionary.
/// </summary>
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class ReplaceActions
{
    [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[]{1, 1})]
    internal static global::Morph.FSContracts.Field[] ReplaceFields(global::Morph.Engine.EvaluationContext ctx, global::Morph.CSContracts.Actions.ReplaceAction action)
    {
        // action.Properties is a tuple whose second item holds the dataset's fields. They are used
        // both to find the target column and as the array the result is written back into.
        var properties = action.Properties;
        var fields = properties.Item2;
        var ct = ctx.CancellationToken;
        var @m = action.CalculatedValues;
        // The present map is only filled when the option is Fail. Otherwise it stays empty
        // and neither reporting pass has anything to visit.
        var raiseError = action.MissingValueOption == global::Morph.CSContracts.ReplaceMissingValueOption.Fail;
        // Keys are compared with CellEqualityComparer.Instance. A value of true means that key of
        // @m has not yet matched any cell in the column.
        var present = new global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, bool>(global::Morph.FSContracts.CellEqualityComparer.Instance);
        if(raiseError)
        {
            // Seeding has to happen before mapping, because the mapper only overwrites entries
            // with false and never adds a true one. Without this pass the reporter would have
            // nothing to flag.
            global::Microsoft.FSharp.Collections.SeqModule.Iterate<global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>>(new ReplaceCancellationTracker(ct, present), @m);
        }

        // raiseError doubles as UseMissingValues, so the mapper records matches only when the Fail
        // option asks for them.
        var mapper = new ReplaceValueMapper(@m, raiseError, present);
        var selected = global::Morph.DataServices.DatasetModule.TrySelectField(action.ColumnName, fields);
        // Every cell of the selected column goes through mapper under ct. With @m = {a→x, b→y} and
        // cells [a, c], the column becomes [x, c] and present ends as {a: false, b: true}.
        var field = global::Morph.DataServices.FieldModule.map(ct, true, mapper, selected);
        if(raiseError)
        {
            // Runs only after mapping, when each flag reflects a real match. In the example above
            // it fails on key b, which no cell held.
            global::Microsoft.FSharp.Collections.SeqModule.Iterate<global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, bool>>(new ReplaceMissingValueReporter(action), present);
        }

        // The new field keeps the original column name and MetaColumn but takes the mapped data.
        // InvolvedField is applied to it before ReplaceField puts it in place of the old field.
        return global::Morph.DataServices.DatasetModule.ReplaceField(action.InvolvedField(new global::Morph.FSContracts.Field(action.ColumnName, field.Column, selected.MetaColumn)), fields);
    }

    [global::System.Serializable]
    internal sealed class ReplaceValueMapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>
    {
        public global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell> CalculatedValues;

        public bool UseMissingValues;

        public global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, bool> MissingCells;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ReplaceValueMapper(global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell> calculatedValues, bool useMissingValues, global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, bool> missingCells)
        {
            this.CalculatedValues = calculatedValues;
            this.UseMissingValues = useMissingValues;
            this.MissingCells = missingCells;
        }

        public override global::Morph.FSContracts.Cell Invoke(global::Morph.FSContracts.Cell cell)
        {
            global::Morph.FSContracts.Cell replacement;
            // A cell that is not a key of CalculatedValues is returned as it is, so values outside
            // the map pass through and never count as a match.
            if(!CalculatedValues.TryGetValue(cell, out replacement))
            {
                return cell;
            }

            if(UseMissingValues)
            {
                // Overwrites the seeded true. Later cells with the same value simply write false
                // again.
                MissingCells[cell] = false;
            }

            return replacement;
        }
    }

    [global::System.Serializable]
    internal sealed class ReplaceMissingValueReporter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, bool>, global::Microsoft.FSharp.Core.Unit>
    {
        public global::Morph.CSContracts.Actions.ReplaceAction Action;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ReplaceMissingValueReporter(global::Morph.CSContracts.Actions.ReplaceAction action)
        {
            this.Action = action;
        }

        public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, bool> entry)
        {
            // Only keys that no cell matched are reported; entries the mapper set to false are
            // skipped.
            if(entry.Value)
            {
                // The looked-up format takes two strings, and once both are supplied it throws an
                // exception with the formatted text. The first unmatched key the loop reaches
                // therefore ends the whole replace.
                var fail = global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>, global::Microsoft.FSharp.Core.Unit, string, global::Microsoft.FSharp.Core.Unit, global::System.Tuple<string, string>>(global::StringLookup.LookupString(-1667739642)));
                // Supplies the cell's Content first and the formatted column name second, applying
                // them one at a time through ColumnNameFormatter.
                return global::Microsoft.FSharp.Core.FSharpFunc<string, string>.InvokeFast<global::Microsoft.FSharp.Core.Unit>(new ColumnNameFormatter(fail), entry.Key.Content, global::Morph.CSContracts.Util.ContractsUtil.ColumnName(Action.ColumnName));
            }

            return null;
        }
    }

    [global::System.Serializable]
    internal sealed class ReplaceCancellationTracker : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell>, global::Microsoft.FSharp.Core.Unit>
    {
        public global::System.Threading.CancellationToken Token;

        public global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, bool> MissingCells;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ReplaceCancellationTracker(global::System.Threading.CancellationToken token, global::System.Collections.Generic.Dictionary<global::Morph.FSContracts.Cell, bool> missingCells)
        {
            this.Token = token;
            this.MissingCells = missingCells;
        }

        public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Collections.Generic.KeyValuePair<global::Morph.FSContracts.Cell, global::Morph.FSContracts.Cell> entry)
        {
            // Checks for cancellation before each key is seeded, so a large map can be stopped
            // part-way.
            Token.ThrowIfCancellationRequested();
            MissingCells.Add(entry.Key, true);
            return null;
        }
    }

    /// <summary>
    /// Invoke applies the cell content to the wrapped curried formatter and wraps the partly
    /// applied result in ColumnNameFormatterInner, which takes the column name.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ColumnNameFormatter : global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>>
    {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> Formatter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ColumnNameFormatter(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>> formatter)
        {
            this.Formatter = formatter;
        }

        public override global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Invoke(string content)
        {
            var inner = Formatter.Invoke(content);
            return new ColumnNameFormatterInner(inner);
        }
    }

    [global::System.Serializable]
    internal sealed class ColumnNameFormatterInner : global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit>
    {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> Formatter;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ColumnNameFormatterInner(global::Microsoft.FSharp.Core.FSharpFunc<string, global::Microsoft.FSharp.Core.Unit> formatter)
        {
            this.Formatter = formatter;
        }

        /// <summary>
        /// Supplying the column name completes the format. With the failing formatter built in
        /// ReplaceMissingValueReporter, this is where the exception is thrown.
        /// </summary>
        public override global::Microsoft.FSharp.Core.Unit Invoke(string columnName)
        {
            return Formatter.Invoke(columnName);
        }
    }
}
