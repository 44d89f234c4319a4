/*
 * Implements two dataset actions. RegExp.Evaluate compiles the action's pattern and picks a
 * fallback function for rows without a usable match. It then either maps each cell of the source
 * column to its first match, giving one output row per input row, or passes the work to
 * ExplodeMatches, which emits one row per extracted value and repeats the other columns' rows to
 * line up. RemoveEmptyColumns.Evaluate filters fields with one of three predicates; each answers
 * from a constant column's single value or a compressed column's vocabulary or packed index vector
 * without expanding cells, and keeps any other column type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class RegExp
    {
        /// <summary>
        /// Builds the new column value by value while recording, for each value added, the source
        /// row it came from. Those row numbers are then used to repeat rows of every existing field
        /// so they stay aligned with the new column. A row with no match still contributes exactly
        /// one value from evalDefault, so rows are never dropped, even when the default is Nothing.
        /// </summary>
        internal static Field[] ExplodeMatches(RegExpAction action, Field[] fields, CancellationToken token, string newColumnName, Field field, Regex regex, FSharpFunc<int, Cell> evalDefault, Unit unit)
        {
            // Left null so NewField receives no explicit position or format for the new column.
            Nullable<int> position = null;
            Nullable<ColumnFormat> format = null;
            ColumnBuilder builder = new ColumnBuilder(newColumnName);
            // Row numbers are consed onto the front, so the list is newest-first and is reversed
            // when converted at the end. Example: row 0 with two matches and row 1 with none gives
            // [1;0;0], which becomes [0;0;1].
            FSharpRef<FSharpList<int>> rowIndices = new FSharpRef<FSharpList<int>>(FSharpList<int>.Empty);
            FSharpRef<int> row = new FSharpRef<int>(0);
            while (row.contents < field.Length)
            {
                token.ThrowIfCancellationRequested();
                Cell cell = field[row.contents];
                // Matches is evaluated fully through Count before the switch, so each match is
                // found once per cell.
                MatchCollection matches = regex.Matches(cell.Content);
                int matchCount = matches.Count;
                if (matchCount > 0)
                {
                    switch (action.CaptureMode)
                    {
                        // One output row per whole-match text. Example: "a1b2" with pattern \d
                        // gives rows "1" and "2", both mapped to the same source row.
                        case RegExpCaptureMode.Keep:
                            for (int matchIndex = 0; matchIndex < matchCount; matchIndex++)
                            {
                                string value = matches[matchIndex].Value;
                                // Matched text is parsed into a typed cell with the invariant
                                // culture and '.' as decimal separator, so "3.5" becomes a number
                                // regardless of the machine's locale.
                                builder.Add(Cell.ParseNew(value, CultureInfo.InvariantCulture, '.'));
                                rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                            }
                            break;
                        // For each match, every capture group from index 1 on that succeeded adds
                        // a row, not only the first one. The default is used when the pattern has
                        // no groups or when no group took part in that match.
                        case RegExpCaptureMode.KeepFirstCapture:
                            for (int matchIndex = 0; matchIndex < matchCount; matchIndex++)
                            {
                                GroupCollection groups = matches[matchIndex].Groups;
                                if (groups.Count > 1)
                                {
                                    bool captured = false;
                                    for (int groupIndex = 1; groupIndex < groups.Count; groupIndex++)
                                    {
                                        if (groups[groupIndex].Success)
                                        {
                                            captured = true;
                                            string value = groups[groupIndex].Value;
                                            builder.Add(Cell.ParseNew(value, CultureInfo.InvariantCulture, '.'));
                                            rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                                        }
                                    }
                                    if (!captured)
                                    {
                                        builder.Add(evalDefault.Invoke(row.contents));
                                        rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                                    }
                                }
                                else
                                {
                                    builder.Add(evalDefault.Invoke(row.contents));
                                    rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                                }
                            }
                            break;
                        // Group 0 is included here, so each match yields its whole text followed
                        // by each successful capture group. Groups that did not take part are
                        // skipped with no default added.
                        case RegExpCaptureMode.Explode:
                            for (int matchIndex = 0; matchIndex < matchCount; matchIndex++)
                            {
                                GroupCollection groups = matches[matchIndex].Groups;
                                for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
                                {
                                    if (groups[groupIndex].Success)
                                    {
                                        string value = groups[groupIndex].Value;
                                        builder.Add(Cell.ParseNew(value, CultureInfo.InvariantCulture, '.'));
                                        rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                                    }
                                }
                            }
                            break;
                        default:
                            Helper.systemfail<Unit>("\u0013fff@?I25");
                            break;
                    }
                }
                else
                {
                    // With no match at all the row still gets one value, which keeps the row count
                    // at least equal to the input's.
                    builder.Add(evalDefault.Invoke(row.contents));
                    rowIndices.contents = FSharpList<int>.Cons(row.contents, rowIndices.contents);
                }
                row.contents = row.contents + 1;
            }
            // builder.ToField is used only to obtain the column; NewField attaches the name and
            // the action's metadata.
            Field newField = ((ActionBase)action).NewField(newColumnName, builder.ToField().Column, null, position, format);
            int[] selectedRows = ListExt.toRevArray<int>(rowIndices.contents);
            // The new field is appended last, after all existing fields have been re-indexed by
            // selectedRows.
            return ArrayModule.Append<Field>(DatasetModule.SelectRows(selectedRows, token, fields), new Field[] { newField });
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static ActionResult Evaluate(EvaluationContext context, RegExpAction action)
        {
            // Item1 is the input dataset used for default formulas; Item2 is its field array,
            // which the result extends.
            Tuple<Dataset, Field[], int> properties = ((ActionBase)action).Properties;
            Dataset input = properties.Item1;
            Field[] fields = properties.Item2;
            CancellationToken token = context.CancellationToken;
            Model model = context.Model;
            List<string> messages = new List<string>();
            string columnName = action.ColumnName;
            // The pattern text may depend on model parameters and the first input's metadata, so
            // it is resolved at evaluation time rather than read as a literal.
            string pattern = action.RegExp.GetTextValue(context.Model.Parameters, (MetaDataset)((ActionBase)action).FirstInput);
            string newColumnName = action.NewColumnName;
            Field field = DatasetModule.TrySelectField(columnName, fields);
            // Compiled trades a slower construction for faster matching, which pays off because
            // the regex runs once per row.
            RegexOptions options = RegexOptions.Compiled;
            if (action.IsCaseInsensitive)
            {
                options = options | RegexOptions.IgnoreCase;
            }
            Regex regex = new Regex(pattern, options);
            // Any messages from turning the default-value expression into a formula are passed
            // back to the caller in the ActionResult.
            Tuple<Formula, string[]> formulaResult = TypifiedExpression.toFormula(action, input, model, action.DefaultValue);
            Formula formulaDefault = formulaResult.Item1;
            messages.AddRange(formulaResult.Item2);

            FSharpFunc<int, Cell> evalDefault;
            // Chooses how a row without a usable match is filled: the original cell, a default
            // value, or Nothing for every other option.
            switch (action.ValueNotFoundOption)
            {
                case NoMatchOption.KeepOriginal:
                    evalDefault = new OriginalValue(field.Column);
                    break;
                case NoMatchOption.UseDefaultValue:
                    // A constant formula is run once, with row 0, and its cell reused for every
                    // row; other formulas are run per row.
                    if (formulaDefault.MetaInfo.IsConstant)
                    {
                        Cell constant = formulaDefault.Execute.Invoke(0, input);
                        evalDefault = new ConstantDefault(constant);
                    }
                    else
                    {
                        evalDefault = new FormulaDefault(input, formulaDefault);
                    }
                    break;
                default:
                    evalDefault = NothingDefault.Instance;
                    break;
            }

            Field[] result;
            switch (action.Mode)
            {
                // One output row per input row: each cell becomes its first match or the fallback,
                // and the existing fields are kept unchanged.
                case RegExpMode.KeepNonMatches:
                    {
                        FSharpFunc<int, FSharpFunc<Cell, Cell>> mapper = new FirstMatchMapper(token, regex, evalDefault);
                        UncompressedColumn column = new UncompressedColumn(FieldModule.mapToArrayI<Cell>(mapper, field));
                        Field newField = new Field(newColumnName, column);
                        result = ArrayModule.Append<Field>(fields, new Field[] { newField });
                    }
                    break;
                case RegExpMode.Explode:
                    result = ExplodeMatches(action, fields, token, newColumnName, field, regex, evalDefault, null);
                    break;
                default:
                    throw new Exception("\u0013fff@?IA3");
            }
            // Warnings are always empty here; only formula messages are reported.
            return new ActionResult(result, messages.ToArray(), new Warning[0], null);
        }

        /// <summary>
        /// Per-row fallback that runs the default-value formula for the given row of the input
        /// dataset.
        /// </summary>
        [Serializable]
        internal sealed class FormulaDefault : FSharpFunc<int, Cell>
        {
            public Dataset input;

            public Formula formulaDefault;

            [System.Diagnostics.DebuggerNonUserCode]
            internal FormulaDefault(Dataset input, Formula formulaDefault)
            {
                this.input = input;
                this.formulaDefault = formulaDefault;
            }

            public override Cell Invoke(int row)
            {
                return this.formulaDefault.Execute.Invoke(row, this.input);
            }
        }

        /// <summary>
        /// Fallback returning the same precomputed cell for every row.
        /// </summary>
        [Serializable]
        internal sealed class ConstantDefault : FSharpFunc<int, Cell>
        {
            public Cell constant;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ConstantDefault(Cell constant)
            {
                this.constant = constant;
            }

            public override Cell Invoke(int row)
            {
                return this.constant;
            }
        }

        /// <summary>
        /// Fallback returning the unchanged source cell at the same row, so a non-matching cell
        /// keeps its original value.
        /// </summary>
        [Serializable]
        internal sealed class OriginalValue : FSharpFunc<int, Cell>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public ColumnBase objectArg;

            [System.Diagnostics.DebuggerNonUserCode]
            internal OriginalValue(ColumnBase objectArg)
            {
                this.objectArg = objectArg;
            }

            public override Cell Invoke(int row)
            {
                return this.objectArg.GetItem(row);
            }
        }

        /// <summary>
        /// Fallback returning Nothing; a single shared Instance is used because it holds no state.
        /// </summary>
        [Serializable]
        internal sealed class NothingDefault : FSharpFunc<int, Cell>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal NothingDefault()
            {
            }

            internal static readonly RegExp.NothingDefault Instance = new RegExp.NothingDefault();

            public override Cell Invoke(int row)
            {
                return Cell.Nothing;
            }
        }

        /// <summary>
        /// Two-argument mapper, row and cell, used by the KeepNonMatches mode. It checks
        /// cancellation per cell, returns the parsed text of the first match, and otherwise defers
        /// to evalDefault with the row number.
        /// </summary>
        [Serializable]
        internal sealed class FirstMatchMapper : OptimizedClosures.FSharpFunc<int, Cell, Cell>
        {
            public CancellationToken token;

            public Regex rgx;

            public FSharpFunc<int, Cell> evalDefault;

            [System.Diagnostics.DebuggerNonUserCode]
            internal FirstMatchMapper(CancellationToken token, Regex rgx, FSharpFunc<int, Cell> evalDefault)
            {
                this.token = token;
                this.rgx = rgx;
                this.evalDefault = evalDefault;
            }

            public override Cell Invoke(int row, Cell v)
            {
                this.token.ThrowIfCancellationRequested();
                Match match = this.rgx.Match(v.Content);
                if (match.Success)
                {
                    string value = match.Value;
                    CultureInfo culture = CultureInfo.InvariantCulture;
                    return Cell.ParseNew(value, culture, '.');
                }
                return this.evalDefault.Invoke(row);
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class RemoveEmptyColumns
    {
        /// <summary>
        /// Reports whether a compressed column holds more than one distinct value. With an exact
        /// vocabulary the answer is its length. Otherwise the first packed index is decoded and the
        /// vector is scanned for any index that differs from it. An empty vector throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static bool HasMoreThanOneValue(CancellationToken token, CompressedColumn column, Unit unit)
        {
            if (column.IsVocabularyExact)
            {
                return column.Vocabulary.Length > 1;
            }
            CompressedBitArray vector = column.Vector;
            ulong index = 0ul;
            if (index >= vector.CountUL)
            {
                throw new IndexOutOfRangeException();
            }
            // Index is 0, so bitPosition, shift and word are all 0 and the value normally comes
            // from words[0] & mask. For example, with bitWidth 3 and words[0] ending in binary
            // 101, first is 5.
            ulong bitPosition = index * vector.BitWidthUL;
            int shift = (int)(bitPosition & 63ul);
            int word = (int)(bitPosition >> 6);
            ulong[] words = vector.Array;
            ulong mask = vector.Mask;
            int bitWidth = vector.BitWidth;
            int bitsInFirstWord = 64 - shift;
            ulong value;
            // A value straddles two 64-bit words when its width exceeds the bits left in the
            // current word; the low part comes from the top of this word and the rest from the
            // bottom of the next.
            if (bitWidth > bitsInFirstWord)
            {
                ulong low = words[word] >> shift;
                int remainingBits = bitWidth - bitsInFirstWord;
                ulong high = words[word + 1] & ((1ul << remainingBits) - 1ul);
                value = low | (high << bitsInFirstWord);
            }
            else
            {
                value = (words[word] >> shift) & mask;
            }
            int first = (int)value;
            return ColumnVector.exists(new RemoveEmptyColumns.DiffersFromFirst(token, first), column.Vector);
        }

        /// <summary>
        /// Shared emptiness test: tag 1 is empty, text is empty when null or whitespace only, and
        /// every other tag counts as non-empty. Cancellation is checked on each call because it
        /// runs once per cell or vocabulary entry.
        /// </summary>
        internal static bool IsNonEmptyCell(CancellationToken token, Cell cell)
        {
            token.ThrowIfCancellationRequested();
            switch (cell.Tag)
            {
                case 1:
                    return false;
                case 3:
                    {
                        Cell.Text text = (Cell.Text)cell;
                        return !string.IsNullOrWhiteSpace(text.Item);
                    }
                default:
                    return true;
            }
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal static Field[] Evaluate(EvaluationContext context, RemoveEmptyColumnsAction action)
        {
            Tuple<Dataset, Field[], int> properties = ((ActionBase)action).Properties;
            int rowCount = properties.Item3;
            Field[] fields = properties.Item2;
            CancellationToken token = context.CancellationToken;
            FSharpFunc<Field, bool> hasNonNothingValues = new RemoveEmptyColumns.HasNonNothingValues(token);
            FSharpFunc<Field, bool> hasDifferentValues = new RemoveEmptyColumns.HasDifferentValues(token);
            FSharpFunc<Field, bool> hasNonBlankValues = new RemoveEmptyColumns.HasNonBlankValues(token);
            if (rowCount == 0)
            {
                return fields;
            }
            switch (action.Mode)
            {
                case RemoveEmptyColumnsMode.AllowingBlanks:
                    return ArrayModule.Filter<Field>(hasNonNothingValues, fields);
                case RemoveEmptyColumnsMode.BlanksAsEmpty:
                    return ArrayModule.Filter<Field>(hasNonBlankValues, fields);
                case RemoveEmptyColumnsMode.FullyEmpty:
                    return ArrayModule.Filter<Field>(hasDifferentValues, fields);
                default:
                    return Helper.systemfail<Field[]>("\u0013gge?WHH@A");
            }
        }

        /// <summary>
        /// Wraps IsNonEmptyCell as an F# function so it can be passed to ArrayModule.Exists.
        /// </summary>
        [Serializable]
        internal sealed class NonEmptyCell : FSharpFunc<Cell, bool>
        {
            public CancellationToken token;

            [System.Diagnostics.DebuggerNonUserCode]
            internal NonEmptyCell(CancellationToken token)
            {
                this.token = token;
            }

            public override bool Invoke(Cell cell)
            {
                return RemoveEmptyColumns.IsNonEmptyCell(this.token, cell);
            }
        }

        /// <summary>
        /// Keeps a field only when its values may vary. A constant column always fails; a
        /// compressed column is checked by HasMoreThanOneValue; any other column type is kept
        /// without inspection.
        /// </summary>
        [Serializable]
        internal sealed class HasDifferentValues : FSharpFunc<Field, bool>
        {
            public CancellationToken token;

            [System.Diagnostics.DebuggerNonUserCode]
            internal HasDifferentValues(CancellationToken token)
            {
                this.token = token;
            }

            public override bool Invoke(Field field)
            {
                ColumnBase column = field.Column;
                ConstantColumn constant = column as ConstantColumn;
                if (constant != null)
                {
                    return false;
                }
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null)
                {
                    return RemoveEmptyColumns.HasMoreThanOneValue(this.token, compressed, null);
                }
                return true;
            }
        }

        /// <summary>
        /// Vector scan predicate: true for any packed index unequal to the first one, so exists
        /// stops at the first differing row.
        /// </summary>
        [Serializable]
        internal sealed class DiffersFromFirst : FSharpFunc<int, bool>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public CancellationToken token;

            public int first;

            [System.Diagnostics.DebuggerNonUserCode]
            internal DiffersFromFirst(CancellationToken token, int first)
            {
                this.token = token;
                this.first = first;
            }

            public override bool Invoke(int index)
            {
                this.token.ThrowIfCancellationRequested();
                return !(index == this.first);
            }
        }

        /// <summary>
        /// Keeps a field unless every value is Nothing. A constant column is compared with
        /// Cell.Nothing; a compressed column without HasNothing is kept at once. One with
        /// HasNothing is kept only if its vocabulary has more than one entry or, when the
        /// vocabulary is inexact, its vector holds some index other than 0.
        /// </summary>
        [Serializable]
        internal sealed class HasNonNothingValues : FSharpFunc<Field, bool>
        {
            public CancellationToken token;

            [System.Diagnostics.DebuggerNonUserCode]
            internal HasNonNothingValues(CancellationToken token)
            {
                this.token = token;
            }

            public override bool Invoke(Field field)
            {
                ColumnBase column = field.Column;
                ConstantColumn constant = column as ConstantColumn;
                if (constant != null)
                {
                    Cell value = constant.Constant;
                    Cell nothing = Cell.Nothing;
                    return !value.Equals(nothing, LanguagePrimitives.GenericEqualityComparer);
                }
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null && compressed.HasNothing)
                {
                    if (compressed.IsVocabularyExact)
                    {
                        return compressed.Vocabulary.Length > 1;
                    }
                    return ColumnVector.exists(new RemoveEmptyColumns.NonZeroIndex(this.token), compressed.Vector);
                }
                return true;
            }
        }

        /// <summary>
        /// Vector scan predicate, true for any packed index other than 0.
        /// </summary>
        [Serializable]
        internal sealed class NonZeroIndex : FSharpFunc<int, bool>
        {
            public CancellationToken token;

            [System.Diagnostics.DebuggerNonUserCode]
            internal NonZeroIndex(CancellationToken token)
            {
                this.token = token;
            }

            public override bool Invoke(int index)
            {
                this.token.ThrowIfCancellationRequested();
                return !(index == 0);
            }
        }

        /// <summary>
        /// Keeps a field if any value is non-empty under IsNonEmptyCell, so whitespace-only text
        /// counts as empty too. An exact vocabulary is checked entry by entry without reading rows.
        /// Otherwise every row's index is looked up in the vocabulary; other column types are kept.
        /// </summary>
        [Serializable]
        internal sealed class HasNonBlankValues : FSharpFunc<Field, bool>
        {
            public CancellationToken token;

            [System.Diagnostics.DebuggerNonUserCode]
            internal HasNonBlankValues(CancellationToken token)
            {
                this.token = token;
            }

            public override bool Invoke(Field field)
            {
                FSharpFunc<Cell, bool> isNonEmpty = new RemoveEmptyColumns.NonEmptyCell(this.token);
                ColumnBase column = field.Column;
                ConstantColumn constant = column as ConstantColumn;
                if (constant != null)
                {
                    return RemoveEmptyColumns.IsNonEmptyCell(this.token, constant.Constant);
                }
                CompressedColumn compressed = column as CompressedColumn;
                if (compressed != null)
                {
                    if (compressed.IsVocabularyExact)
                    {
                        return ArrayModule.Exists<Cell>(isNonEmpty, compressed.Vocabulary);
                    }
                    return ColumnVector.exists(new RemoveEmptyColumns.NonEmptyVocabularyEntry(this.token, compressed), compressed.Vector);
                }
                return true;
            }
        }

        /// <summary>
        /// Looks a packed index up in the column's vocabulary and applies the emptiness test to
        /// that entry.
        /// </summary>
        [Serializable]
        internal sealed class NonEmptyVocabularyEntry : FSharpFunc<int, bool>
        {
            public CancellationToken token;

            public CompressedColumn cc;

            [System.Diagnostics.DebuggerNonUserCode]
            internal NonEmptyVocabularyEntry(CancellationToken token, CompressedColumn cc)
            {
                this.token = token;
                this.cc = cc;
            }

            public override bool Invoke(int index)
            {
                return RemoveEmptyColumns.IsNonEmptyCell(this.token, this.cc.Vocabulary[index]);
            }
        }
    }
}
