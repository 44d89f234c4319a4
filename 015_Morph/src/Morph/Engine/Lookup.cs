/*
 * Performs a table lookup: for each input row, it finds the lookup dataset row whose lookup column
 * equals the row's value in the chosen input column, and takes the return column's cell from that
 * row. lookupUsingTable unpacks the action. For empty input with a new column it appends an empty
 * column; otherwise it calls evalWithDatasetJoined, which builds the no-match fallback and then
 * calls columnLookupOverAll. columnLookupOverAll builds a cell-to-row hash table once and picks a
 * strategy by input column type. Constant input goes to constantColumn, and compressed input is
 * either remapped through vocabularies or evaluated row by row with eval1. Problems from parsing a
 * default expression are collected in a shared list and returned in the ActionResult.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine.Types;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.Engine
{
    static class Lookup
    {
        /// <summary>
        /// This extracts fields from the Dataset that is joined to the input
        /// </summary>
        internal static Field[] evalWithDatasetJoined(
            LookupAction action,
            int input_len,
            Dataset input,
            Field[] input_fields,
            CancellationToken token,
            Model model,
            List<string> problems,
            Dataset lid,
            Field inputField,
            Field lookupField,
            Field returnField,
            NoMatchOption noMatch,
            Unit unique)
        {
            // Picks the fallback for unmatched rows: the input column's own value, a parsed
            // default expression, or an empty cell.
            Formula defaultValue;
            switch(noMatch)
            {
                case NoMatchOption.InputValue:
                    defaultValue = Expressions.Formula.fromColumnName(action, input, model, action.ColumnName);
                    break;
                case NoMatchOption.DefaultValue:
                    // Parse problems are appended to problems instead of being thrown, so the
                    // action still completes and reports them.
                    var tc = TypifiedExpression.toFormula(action, input, model, action.DefaultValue);
                    var us1 = tc.Item2;
                    var formula = tc.Item1;
                    problems.AddRange(us1);
                    defaultValue = formula;
                    break;
                case NoMatchOption.Null:
                default:
                    defaultValue = FormulaModule.fromCell(Cell.Nothing);
                    break;
            }
            FSharpFunc<int, Cell> evalDefault;
            // A constant default is executed once, at row 0, and that cached cell is returned for
            // every row; otherwise the formula runs per row index. Both closures check
            // cancellation on each call.
            if( defaultValue.MetaInfo.IsConstant )
            {
                var dc = defaultValue.Execute.Invoke(0, input);
                evalDefault = FSharpFunc<int, Cell>.FromConverter(index =>
                {
                    token.ThrowIfCancellationRequested();
                    return dc;
                });
            }
            else
            {
                evalDefault = FSharpFunc<int, Cell>.FromConverter(index =>
                {
                    token.ThrowIfCancellationRequested();
                    return defaultValue.Execute.Invoke(index, input);
                });
            }
            ColumnBase newColumn;
            // With an empty lookup table no row can match, so the column is built straight from
            // the fallback without a hash table: the input column reused as is, a constant or
            // per-row default, or an all-empty constant column.
            if( lid.Length == 0 )
            {
                switch(noMatch)
                {
                    case NoMatchOption.InputValue:
                        newColumn = inputField.Column;
                        break;
                    case NoMatchOption.DefaultValue:
                        newColumn = defaultValue.MetaInfo.IsConstant
                            ? (ColumnBase)new ConstantColumn(input_len, evalDefault.Invoke(0))
                            : (ColumnBase)new UncompressedColumn(ArrayModule.Parallel.Initialize(input_len, evalDefault));
                        break;
                    case NoMatchOption.Null:
                    default:
                        newColumn = new ConstantColumn(input_len, Cell.Nothing);
                        break;
                }
            }
            else
                newColumn = Lookup.columnLookupOverAll(input_len, token, lid, inputField, lookupField, returnField, noMatch, evalDefault, null);
            // CreateNewColumn adds the result under the return column's name; otherwise it
            // replaces the input column under its own name. Both use the return field's metadata.
            if( action.CreateNewColumn )
            {
                var involved1 = action.InvolvedField(action.ReturnColumnName, newColumn, returnField.MetaColumn);
                return DatasetModule.AppendField(involved1, input_fields);
            }
            else
            {
                var involved2 = action.InvolvedField(action.ColumnName, newColumn, returnField.MetaColumn);
                return DatasetModule.ReplaceField(involved2, input_fields);
            }
        }

        /// <summary>
        /// This builds the column of looked-up values for every input row
        /// </summary>
        internal static ColumnBase columnLookupOverAll(
            int length,
            CancellationToken token,
            Dataset lid,
            Field inputField,
            Field lookupField,
            Field returnField,
            NoMatchOption noMatch,
            FSharpFunc<int, Cell> evalDefault,
            Unit unique)
        {
            // Maps each lookup key to a lookup row index.
            Dictionary<Cell, int> hashTable;
            var lookColumn = lookupField.Column;
            // A constant lookup column has only one distinct key, so row 0 stands for all rows.
            if( lookColumn is ConstantColumn constant )
            {
                hashTable = new Dictionary<Cell, int>(1, new CellEqualityComparer())
                {
                    [constant.Constant] = 0
                };
            }
            else
            {
                hashTable = new Dictionary<Cell, int>(lid.Length, new CellEqualityComparer());
                for( int index = 0, loopTo = lid.Length - 1; index <= loopTo; index++ )
                {
                    token.ThrowIfCancellationRequested();
                    // For duplicate keys only the first row index is kept, so the earliest match
                    // wins; keys [x, y, x] map x to 0.
                    if( !hashTable.TryGetValue(lookupField[index], out int num2) )
                        hashTable.Add(lookupField[index], index);
                }
            }
            var inpuColumn = inputField.Column;
            // A constant input has one value, so one lookup gives the result for all rows.
            if( inpuColumn is ConstantColumn constant1 )
                return Lookup.constantColumn(returnField, noMatch, evalDefault, hashTable, constant1);
            if( inpuColumn is CompressedColumn compressed )
            {
                var returnColumn = returnField.Column;
                // Fast path for a compressed return column, null on no match, and an exact input
                // vocabulary. Each distinct input vocabulary entry is looked up once and turned
                // into the return column's packed code, with 0 on a miss. The result reuses the
                // return column's vocabulary.
                if( returnColumn is CompressedColumn compressed1
                    && noMatch == NoMatchOption.Null
                    && compressed.IsVocabularyExact )
                {
                    var evalToIntForInputColumn = FSharpFunc<Cell, int>.FromConverter(cell =>
                    {
                        token.ThrowIfCancellationRequested();
                        if( hashTable.TryGetValue(cell, out int row) )
                            return Lookup.readBits(compressed1.Vector, row);
                        return 0;
                    });
                    // remap is indexed by the input's packed code. Input vocabulary [p, q], with p
                    // matched at a lookup row whose return code is 5 and q unmatched, gives remap
                    // [5, 0]; a row coded 1 then gets 0.
                    var remap = ArrayModule.Parallel.Map(evalToIntForInputColumn, compressed.Vocabulary);
                    var cd = ColumnVector.initHasNothing(compressed1.IsVocabularyExact, compressed1.Vocabulary.Length - 1, compressed.Vector.Length,
                        FSharpFunc<int, int>.FromConverter(bitIndex => remap[Lookup.readBits(compressed.Vector, bitIndex)]));
                    var flag = cd.Item2;
                    var cb = cd.Item1;
                    return new CompressedColumn(compressed1.Vocabulary, cb, flag, false);
                }
                // General compressed path: every row is hashed through eval1, with the fallback
                // for misses.
                return new UncompressedColumn(ArrayModule.Parallel.Initialize(length, FSharpFunc<int, Cell>.FromConverter(
                    index => Lookup.eval1(token, inputField, returnField, evalDefault, hashTable, index))));
            }
            // Input columns that are neither constant nor compressed end in a system failure.
            return Helper.systemfail<ColumnBase>("Could not compile expression");
        }

        /// <summary>
        /// Given a lookup hashtable and an input constant column,
        /// return the only result that can be generated for any
        /// input value
        /// </summary>
        internal static ColumnBase constantColumn(Field metaReturn, NoMatchOption noMatch, FSharpFunc<int, Cell> evalDefault,
            Dictionary<Cell, int> hashTable, ConstantColumn constantLookupValue)
        {
            Cell cell;
            int index;
            // On a match, the cell comes from the matched return row. Otherwise InputValue reuses
            // the constant itself and DefaultValue evaluates the default at row 0.
            if( hashTable.TryGetValue(constantLookupValue.Constant, out index) )
            {
                cell = metaReturn[index];
            }
            else
            {
                switch(noMatch)
                {
                    case NoMatchOption.InputValue:
                        cell = constantLookupValue.Constant;
                        break;
                    case NoMatchOption.DefaultValue:
                        cell = evalDefault.Invoke(0);
                        break;
                    case NoMatchOption.Null:
                    default:
                        cell = Cell.Nothing;
                        break;
                }
            }
            // The result keeps the input column's length.
            return new ConstantColumn(constantLookupValue.Length, cell);
        }

        /// <summary>
        /// Entry point for a lookup action. It reads the input dataset, fields and row count from
        /// the action's properties, resolves the input, lookup and return fields by name, and packs
        /// the fields and problems into an ActionResult with no warnings.
        /// </summary>
        internal static ActionResult lookupUsingTable(EvaluationContext context, LookupAction action)
        {
            var properties = action.Properties;
            int input_len = properties.Item3;
            Dataset input = properties.Item1;
            Field[] input_fields = properties.Item2;
            var token = context.CancellationToken;
            var model = context.Model;
            var problems = new List<string>();
            var lid = ((MetaDataset)action.LookupTable.Output).Dataset;
            var inputField = input.GetField(action.ColumnName);
            var lookupField = lid.GetField(action.LookupColumnName);
            var returnField = lid.GetField(action.ReturnColumnName);
            NoMatchOption noMatch = action.ValueNotFoundOption;
            Field[] fields;
            // Empty input with a new column just appends an empty column named after the return
            // column and skips evaluation; empty input without CreateNewColumn still goes through
            // evalWithDatasetJoined.
            if( input_len == 0 && action.CreateNewColumn )
            {
                var emptyField = new Field(action.ReturnColumnName, ConstantColumn.empty);
                fields = ArrayModule.Append(input_fields, new Field[] { emptyField });
            }
            else
                fields = Lookup.evalWithDatasetJoined(action, input_len, input, input_fields, token, model, problems, lid, inputField, lookupField, returnField, noMatch, null);
            return new ActionResult(fields, problems.ToArray(), new Warning[0], null);
        }

        /// <summary>
        /// This function uses the hashtable + return field to return a cell, given an input index
        /// </summary>
        internal static Cell eval1(CancellationToken token, Field inputField, Field returnField,
            FSharpFunc<int, Cell> evalDefault, Dictionary<Cell, int> hashTable, int input_index)
        {
            // Per-row lookup: returns the return-field cell at the first matching lookup row, or
            // else the fallback for this row index.
            token.ThrowIfCancellationRequested();
            if( hashTable.TryGetValue(inputField[input_index], out int num) )
                return returnField[num];
            return evalDefault.Invoke(input_index);
        }

        /// <summary>
        /// Reads the packed value stored at the given position of a bit array
        /// </summary>
        static int readBits(CompressedBitArray vector, int index)
        {
            // The bounds check is against the element count, so an index past the count throws
            // even if the word array has spare bits.
            ulong position = (ulong)index;
            if( position >= vector.CountUL )
                throw new IndexOutOfRangeException();
            // Values are packed BitWidth bits apart; the bit offset splits into a word (offset /
            // 64) and a shift (offset % 64). Width 5, index 13: offset 65, word 1, shift 1.
            ulong bitOffset = position * vector.BitWidthUL;
            int shift = (int)(bitOffset & 63ul);
            int word = (int)(bitOffset >> 6);
            ulong[] words = vector.Array;
            int available = 64 - shift;
            ulong value;
            // A value crossing a word boundary takes its low bits from the top of this word and
            // the remaining BitWidth - available bits from the bottom of the next. Width 5, index
            // 12: offset 60, available 4, so 4 bits from word 0 and 1 bit from word 1, joined as
            // low | high << 4.
            if( vector.BitWidth > available )
            {
                ulong low = words[word] >> shift;
                ulong high = words[word + 1] & ((1ul << (vector.BitWidth - available)) - 1ul);
                value = low | (high << available);
            }
            else
                value = (words[word] >> shift) & vector.Mask;
            return (int)value;
        }
    }
}
