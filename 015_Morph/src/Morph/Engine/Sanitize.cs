/*
 * Builds a per-cell text cleanup pipeline from a SanitizeAction and applies it to dataset fields.
 * Execute composes optional steps with ChainIf, and each enabled step wraps the chain built so far
 * in a ChainedTransform, so steps run in the order they are added. That order is a cancellation
 * check, tag stripping, control-character removal, tab and line-break handling, removal of 'þ' and
 * 'ÿ', trimming and space compaction. The resulting function runs on a column's single constant or
 * on each vocabulary entry of a compressed column, not on each row. The module's own cell helpers
 * return non-text cells and empty text as they are.
 */
using System;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Morph.CSContracts.Actions;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;


namespace Morph.Engine
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static class Sanitize
    {

        /// <summary>
        /// Returns a new Text cell holding the text without any character found in bannedChars;
        /// non-text cells and empty text come back as the same instance. Each character is checked
        /// by a linear scan of bannedChars, so cost grows with text length times banned count.
        /// Example: banned {'\r','\n'} on "a\r\nb" gives "ab".
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static Cell RemoveChars
          (char[] bannedChars, Cell cell)
        {
            if (cell.Tag == Cell.Tags.Text) 
            {
                var text = ((Cell.Text)cell).Item;
                if (text.Length > 0)
                {
                    var text2 = ((Cell.Text)cell).Item;

                    // Capacity is the input length because the result can only be the same length
                    // or shorter.
                    var text3 = new StringBuilder(text2.Length);
                    int i = 0;

                    for (int num = text2.Length - 1; i <= num; i++)
                    {
                        char item = text2[i];
                        if (!ArrayModule.Exists<char>(
                          FSharpFunc<char, bool>.FromConverter(item2 => item2 == item), bannedChars))
                        {
                            text3.Append(item);
                        }
                    }

                    return Cell.NewText(text3.ToString());
                }
            }

            return cell;
        }

        /// <summary>
        /// Same scan as RemoveChars, but each banned character becomes one space instead of being
        /// dropped, so the length is kept: banned {'\r','\n'} on "a\r\nb" gives "a  b" with two
        /// spaces, not one.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static Cell ReplaceCharsWithSpace
          (char[] bannedChars, Cell cell)
        {
            if (cell.Tag == Cell.Tags.Text)
            {
                var text = ((Cell.Text)cell).Item;
                if (text.Length > 0)
                {
                    var text2 = ((Cell.Text)cell).Item;
                    var text3 = new StringBuilder(text2.Length);
                    int i = 0;

                    for (int num = text2.Length - 1; i <= num; i++)
                    {
                        char item = text2[i];
                        if (!ArrayModule.Exists<char>(
                          FSharpFunc<char, bool>.FromConverter(item2 => item2 == item), bannedChars))
                        {
                            text3.Append(item);
                        }
                        else
                        {
                            text3.Append(' ');
                        }
                    }
                    return  Cell.NewText(text3.ToString());
                }
            }

            return cell;
        }

        /// <summary>
        /// Drops every character contained in systemChars, using set membership rather than an
        /// array scan; Execute passes the control-character set it builds.
        /// </summary>
        internal static Cell RemoveSystemChars
          (FSharpSet<char> systemChars, Cell cell)
        {
            if (cell.Tag == Cell.Tags.Text)
            {
                var text = ((Cell.Text)cell).Item;
                if (text.Length > 0)
                {
                    var text2 = ((Cell.Text)cell).Item;
                    var text3 = new StringBuilder(text2.Length);
                    int i = 0;

                    for (int num = text2.Length - 1; i <= num; i++)
                    {
                        char item = text2[i];
                        if (!SetModule.Contains<char>(item, systemChars))
                        {
                            text3.Append(item);
                        }
                    }
                    return Cell.NewText(text3.ToString());
                }
            }

            return cell;
        }

        /// <summary>
        /// Composes an optional step: when enabled, the result runs previous first and then next;
        /// when disabled, previous itself is returned with no wrapper. Execute threads each result
        /// into the next call as previous, so the earliest call's step runs first.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
        internal static FSharpFunc<Cell, Cell> ChainIf
          (bool enabled, FSharpFunc<Cell, Cell> next, FSharpFunc<Cell, Cell> previous)
        {
            if (enabled) {
                return new ChainedTransform(next, previous);
            }
            return previous;
        }

        /// <summary>
        /// Removes every span from a '&lt;' to the next '&gt;' inclusive and keeps everything else,
        /// so "a&lt;b&gt;c" becomes "ac" and "x&gt;y" stays whole because a lone '&gt;' is an
        /// ordinary character. Spans do not nest: in "&lt;a&lt;b&gt;c&gt;" the first span ends at
        /// the first '&gt;', leaving "c&gt;".
        /// </summary>
        internal static Cell StripTags
          (Cell cell)
        {
            if (cell.Tag == Cell.Tags.Text)
            {
                var text = ((Cell.Text)cell).Item;
                if (text.Length > 0)
                {
                    var text2 = ((Cell.Text)cell).Item;

                    var text3 = new StringBuilder();
                    int i = 0;

                    while (i < text2.Length)
                    {
                        char result = text2[i];

                        if (result == '<')
                        {
                            int num = text2.IndexOf('>', i + 1);
                            // With no closing '>', the rest of the text from i is handed to SanitizeTextHelpers.AppendRest,
                            // and the loop ends.
                            if (num == -1)
                            {
                                SanitizeTextHelpers.AppendRest(text3, text2, i);
                                i = text2.Length;
                            }
                            else
                            {
                                // Skip past the closing '>', discarding the tag together with its
                                // brackets.
                                i = num + 1;
                            }
                        }
                        else
                        {
                            text3.Append(result);
                            i++;
                        }
                    }

                    return  Cell.NewText(text3.ToString());
                }
            }

            return cell;
        }

        /// <summary>
        /// Builds the transform chain from the action's flags, then maps it over the chosen fields
        /// in parallel and returns the resulting field array.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        internal static Field[] Execute
          (EvaluationContext context, SanitizeAction action)
        {
            // Item2 of the action's properties is the field array that gets sanitized, and also
            // the base that selected results are written back into.
            var source = action.Properties.Item2;
            var cancellationToken = context.CancellationToken;
            // Codes 0–8, 11, 12 and 14–31 are the ASCII control characters except tab (9), line
            // feed (10) and carriage return (13), which the tab and line-break modes handle on
            // their own.
            var fsharpSet = new FSharpSet<char>(ListModule.Map<int, char>(
              FSharpFunc<int, char>.FromConverter(chr => (char)chr),
              FSharpList<int>.Cons(0, FSharpList<int>.Cons(1,
              FSharpList<int>.Cons(2, FSharpList<int>.Cons(3,
              FSharpList<int>.Cons(4, FSharpList<int>.Cons(5,
              FSharpList<int>.Cons(6, FSharpList<int>.Cons(7,
              FSharpList<int>.Cons(8, FSharpList<int>.Cons(11,
              FSharpList<int>.Cons(12, FSharpList<int>.Cons(14,
              FSharpList<int>.Cons(15, FSharpList<int>.Cons(16,
              FSharpList<int>.Cons(17, FSharpList<int>.Cons(18,
              FSharpList<int>.Cons(19, FSharpList<int>.Cons(20,
              FSharpList<int>.Cons(21, FSharpList<int>.Cons(22,
              FSharpList<int>.Cons(23, FSharpList<int>.Cons(24,
              FSharpList<int>.Cons(25, FSharpList<int>.Cons(26,
              FSharpList<int>.Cons(27, FSharpList<int>.Cons(28,
              FSharpList<int>.Cons(29, FSharpList<int>.Cons(30,
              FSharpList<int>.Cons(31,
              FSharpList<int>.Empty)))))))))))))))))))))))))))))));

            // The innermost step only checks cancellation and returns the cell. Once the token is
            // cancelled, each cell invocation throws OperationCanceledException before any other
            // step runs.
            var transformsAvailability =
              Sanitize.ChainIf(action.RemoveXmlHtmlTags, FSharpFunc<Cell, Cell>.FromConverter(
                  cell0 => Sanitize.StripTags(cell0)),
                  FSharpFunc<Cell, Cell>.FromConverter(cell1 => {
                  cancellationToken.ThrowIfCancellationRequested();
                  return cell1;
              }));

            var useRegularExpressions =
              Sanitize.ChainIf(action.RemoveSystemCharacters, FSharpFunc<Cell, Cell>.FromConverter(
                  cell2 => Sanitize.RemoveSystemChars(fsharpSet, cell2)), transformsAvailability);

            // At most one of the three tab steps can be enabled, since each compares the same
            // TabsMode to a different value; any other mode adds no tab step.
            var value = SanitizeMode.Remove;
            var transformsAvailability2 =
              Sanitize.ChainIf(action.TabsMode == value, FSharpFunc<Cell, Cell>.FromConverter(
                  cell3 => Sanitize.RemoveChars(new char[1] { '\t' }, cell3)), useRegularExpressions);

            var value2 = SanitizeMode.RemoveRepeating;
            var transformsAvailability3 =
              Sanitize.ChainIf(action.TabsMode == value2, FSharpFunc<Cell, Cell>.FromConverter(
                  cell4 => Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.removeRepeatingChar(FSharpFunc<char, bool>.FromConverter(ch => {return '\t' == ch;}), cell4)), transformsAvailability2);

            var value3 = SanitizeMode.ReplaceWithSpaces;
            var transformsAvailability4 =
              Sanitize.ChainIf(action.TabsMode == value3, FSharpFunc<Cell, Cell>.FromConverter(
                  cell5 => Sanitize.ReplaceCharsWithSpace(new char[1] { '\t' }, cell5)), transformsAvailability3);

            // Line breaks follow the same pattern with LineBreaksMode; removal drops each '\r' and
            // '\n' individually, so "a\r\n\r\nb" becomes "ab".
            var value4 = SanitizeMode.Remove;
            var transformsAvailability5 = 
              Sanitize.ChainIf(action.LineBreaksMode == value4, FSharpFunc<Cell, Cell>.FromConverter(
                  cell6 => Sanitize.RemoveChars(new char[2] { '\r', '\n' }, cell6)),
                  transformsAvailability4);

            // RemoveRepeating adds two steps under the same condition: the Environment.NewLine
            // pass runs first, and the '\n' pass runs on its output.
            var value5 = SanitizeMode.RemoveRepeating;
            var transformsAvailability6 =
              Sanitize.ChainIf(action.LineBreaksMode == value5, FSharpFunc<Cell, Cell>.FromConverter(
                  cell7 => Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.removeRepeatingString(Environment.NewLine, cell7)),
                  transformsAvailability5);

            var value6 = SanitizeMode.RemoveRepeating;
            var transformsAvailability7 = Sanitize.ChainIf(action.LineBreaksMode == value6, 
              FSharpFunc<Cell, Cell>.FromConverter(cell8 => Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.removeRepeatingChar(FSharpFunc<char, bool>.FromConverter(ch =>  '\n' == ch), cell8)),
                  transformsAvailability6);

            // Replacing maps each '\r' and '\n' to its own space, so "\r\n" becomes two spaces;
            // the RemoveRepeatingSpaces step, if enabled, runs later on this output.
            var value7 = SanitizeMode.ReplaceWithSpaces;
            var transformsAvailability8 = Sanitize.ChainIf(action.LineBreaksMode == value7, FSharpFunc<Cell, Cell>.FromConverter(
                cell9 => Sanitize.ReplaceCharsWithSpace(new char[2] { '\r', '\n' }, cell9)),
                    transformsAvailability7);

            var transformsAvailability9 = 
                Sanitize.ChainIf(action.RemoveAsciiFeFf, FSharpFunc<Cell, Cell>.FromConverter(
                    cell10 => Sanitize.RemoveChars(new char[2] { 'þ', 'ÿ' }, cell10)),
                        transformsAvailability8);

            // String.TrimStart and TrimEnd with no arguments remove all leading or trailing white
            // space, not only spaces, including any tabs or line breaks that earlier steps kept.
            // These two steps build a new Text cell even for empty text.
            var transformsAvailability10 =
                Sanitize.ChainIf(action.TrimLeadingSpaces,
                    FSharpFunc<Cell, Cell>.FromConverter(cell11 => cell11.Tag == Cell.Tags.Text ? Cell.NewText(((Cell.Text)cell11).Item.TrimStart()) : cell11),
                            transformsAvailability9);

            var transformsAvailability11 = Sanitize.ChainIf(action.TrimTrailingSpaces, FSharpFunc<Cell, Cell>.FromConverter(cell12 => cell12.Tag == Cell.Tags.Text ? Cell.NewText(((Cell.Text)cell12).Item.TrimEnd()) : cell12), transformsAvailability10);
            // This is the outermost step, so it runs last on each cell.
            var transformsAvailability12 = Sanitize.ChainIf(action.RemoveRepeatingSpaces, FSharpFunc<Cell, Cell>.FromConverter(cell13 => Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText.funCompact(cell13)), transformsAvailability11);
            

            // Per-field mapper: rebuilds the field with the same Name and MetaColumn and a column
            // whose values have passed through the whole chain.
            FSharpFunc<Field, Field> func = FSharpFunc<Field, Field>.FromConverter(value8 =>
            {
                ColumnBase column = value8.Column;

                ConstantColumn constantColumn = column as ConstantColumn;

                ConstantColumn constantColumn2;
                CompressedColumn compressedColumn;

                if (constantColumn != null)
                {
                    constantColumn2 = constantColumn;
              
                    // A constant column holds one value for all rows, so the chain runs once and
                    // Length is carried over.
                    ConstantColumn newColumn = new ConstantColumn(
                      constantColumn2.Length, 
                      transformsAvailability12.Invoke(constantColumn2.Constant));

                    return new Field(value8.Name, 
                      newColumn, value8.MetaColumn);
                }

                compressedColumn = column as CompressedColumn;
                if (compressedColumn != null)
                {
                    var ataColumn = compressedColumn;
                    var vocabulary = ataColumn.Vocabulary;

                    if (vocabulary == null) {

                        throw new ArgumentNullException("column.Vocabulary");
                    }

                    // Transforms each vocabulary value once instead of each row. The row Vector is
                    // reused as it is, so index i in the new array must stay aligned with entry i
                    // of the old vocabulary.
                    var array = new Cell[vocabulary.Length];
                    int i = 0;
                    for (; i < array.Length; i++)
                    {
                        array[i] = 
                          transformsAvailability12.Invoke(vocabulary[i]);
                    }

                    // Sanitizing can make distinct entries equal; for example "a\t" and "a" both
                    // become "a" when tabs are removed. The array therefore goes through
                    // CompressedColumn.DeduplicateVocabulary with the original Vector, HasNothing
                    // and IsVocabularyExact rather than being used directly.
                    return new Field(value8.Name,
                        CompressedColumn.DeduplicateVocabulary(array, ataColumn.Vector, 
                            ataColumn.HasNothing,
                              ataColumn.IsVocabularyExact),
                                value8.MetaColumn);
                }

                // Columns that are neither constant nor compressed end in Helper.systemfail.
                return Helper.systemfail<Field>(
                    fp.cja(-1604497811));

            });

            // Fields are mapped with ArrayModule.Parallel.Map, so the chain may run on several
            // threads at once, with each field handled independently.
            if (action.SanitizeAllColumns) {
                return ArrayModule.Parallel.Map<Field, Field>(func, source);
            }
            // Otherwise only action.Columns are selected with TrySelectFields, mapped, passed
            // through action.InvolvedFields, and written back into source with ReplaceFieldsIn.
            return DatasetModule.ReplaceFieldsIn(source,
              action.InvolvedFields(ArrayModule.Parallel.Map<Field, Field>(func,
              DatasetModule.TrySelectFields(action.Columns, source))));
        }

        /// <summary>
        /// Closure object for ChainIf: Invoke feeds the cell to previous and its result to next, so
        /// a chain of these applies steps from the innermost outwards.
        /// </summary>
        [Serializable]
        internal sealed class ChainedTransform : FSharpFunc<Cell, Cell>
        {
            public FSharpFunc<Cell, Cell> next;
            public FSharpFunc<Cell, Cell> previous;

            internal ChainedTransform(FSharpFunc<Cell, Cell> next, FSharpFunc<Cell, Cell> previous)
            {
                this.next = next;
                this.previous = previous;
            }

            public override Cell Invoke(Cell cell)
            {
                return next.Invoke(previous.Invoke(cell));
            }
        }
    }
}
