/*
 * Replaces one dataset column with values taken from a column of a lookup table, matching either
 * by Damerau-Levenshtein edit distance or by contains, starts-with or ends-with patterns. Evaluate
 * gathers the distinct non-empty lookup values and builds a per-row fallback function from the
 * no-match option. It then passes both to TolerantMatch or PatternMatch, which return the new
 * column, and substitutes that column into the column set under the same name. TolerantMatch calls
 * FindClosest once per cell. When the lookup has no usable values, no matching runs and the column
 * is kept, filled from the default, or emptied directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using EditDistance = Morph.DataServices.EditDistance;
using FieldModule = Morph.DataServices.FieldModule;
using DatasetModule = Morph.DataServices.DatasetModule;
using ColumnVector = Morph.FSContracts.ColumnVector;
using ArrayModule = Microsoft.FSharp.Collections.ArrayModule;
using ExtraTopLevelOperators = Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Morph.DataServices.Expressions;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataServices;

namespace Morph.Engine
{
    internal static class Match
    {
        /// <summary>
        /// Returns the index of the lookup value with the smallest distance that is at most
        /// EditDistance, keeping the earliest on ties, or -1 if none qualifies. Example:
        /// EditDistance 1, input "cat", values ["bat","cap"]: both are at distance 1, "bat" sets
        /// min_dist to 1, and "cap" is not strictly smaller, so 0 is returned.
        /// </summary>
        internal static int FindClosest(MatchAction action, string[] matchValues, Cell cell)
        {
            // The input is folded the same way as the values; the caller must pass matchValues
            // already in this case, as TolerantMatch does.
            var input = action.CaseSensitive ? cell.Content : cell.ContentLowerCase;
            int i;
            int l;
            // Starting one above the limit lets any distance up to EditDistance qualify, while
            // later candidates replace earlier ones only when strictly closer.
            int min_dist = action.EditDistance + 1;
            int min_index = -1;
            for(i=0,l=matchValues.Length;i<l;i+=1)
            {
                var d = EditDistance.DamerauLevenshtein(input, matchValues[i], 100);
                if(d < min_dist)
                {
                    min_dist = d;
                    min_index = i;
                }
            }

            return min_index;
        }

        /// <summary>
        /// Maps every cell by row index: the closest lookup Cell replaces it, otherwise the
        /// fallback is called with the row index. The result is always an uncompressed column.
        /// </summary>
        internal static ColumnBase TolerantMatch(MatchAction action, FSharpFunc<int, Cell> evalDefault, Cell[] uniqueValues, Field field)
        {
            // Keys are projected in the same order as uniqueValues, so the index FindClosest
            // returns can pick the original Cell directly.
            var values = action.CaseSensitive
                             ? (uniqueValues == null ?
                             throw new ArgumentNullException("arg00") : uniqueValues).Select(x => x.Content).ToArray()
                             : (uniqueValues == null ?
                             throw new ArgumentNullException("arg00") : uniqueValues).Select(x => x.ContentLowerCase).ToArray();
            var result = new UncompressedColumn(FieldModule.mapToArrayI(
            FuncConvert.FromFunc(new Func<int,Cell,Cell>((i, x) => 
            {
                var m = Match.FindClosest(action, values, x);
                switch (m)
                {
                    case -1:
                        // No lookup value lies within the distance limit, so the fallback decides
                        // whether the row keeps the original, gets the default or is emptied.
                        return evalDefault.Invoke(i);
                    default:
                        return uniqueValues[m];
                }
            }))
            ,field));
            return result;
        }

        /// <summary>
        /// For each cell, finds the first candidate lookup key that the cell's content contains,
        /// starts with or ends with, and returns that lookup Cell rather than the original.
        /// Constant columns are matched once. Compressed columns match each vocabulary entry once
        /// and expand the results through the index vector.
        /// </summary>
        internal static ColumnBase PatternMatch(MatchAction action, FSharpFunc<int, Cell> evalDefault, Cell[] uniqueValues, Field field)
        {
            var content =
                action.CaseSensitive
                ? new Func<Cell, string>(x => x.Content)
                : new Func<Cell, string>(x => x.ContentLowerCase);
            // Each key is paired with its Cell so a hit yields the lookup cell itself, not the
            // case-folded string.
            var values = action.CaseSensitive
                             ? (uniqueValues == null ? throw new ArgumentNullException("arg00") : uniqueValues)
                                   .Select(x => new Tuple<string, Cell>(x.Content, x))
                                   .ToArray()
                             : (uniqueValues == null ? throw new ArgumentNullException("arg00") : uniqueValues)
                                   .Select(x => new Tuple<string, Cell>(x.ContentLowerCase, x))
                                   .ToArray();
            Func<Cell, string> getContent = content;

            Func<string, Tuple<string, Cell>[]> getSuggestedMatchValues;
            switch (action.MatchMode)
            {
                case MatchMode.Contains:
                    // A contained key can sit anywhere in the content, so every lookup value stays
                    // a candidate.
                    getSuggestedMatchValues = x => values;
                    break;
                case MatchMode.StartsWith:
                case MatchMode.EndsWith:
                    // A prefix must share the cell's first character, and a suffix must share its
                    // last, so grouping keys by that character narrows the search. Example: in
                    // StartsWith mode, cell "apple" is tested only against keys beginning with
                    // 'a', such as "ap". Evaluate drops empty text values before this point, so a
                    // key has a character to index.
                    var getPartitionKey = action.MatchMode == MatchMode.StartsWith
                        ? new Func<string, char>(y => y[0])
                        : new Func<string, char>(y => y[y.Length - 1]);

                    var index = ExtraTopLevelOperators.CreateDictionary(
                                    ArrayModule.GroupBy(
                                        FuncConvert.FromFunc(new Func<Tuple<string, Cell>, char>(n => getPartitionKey(n.Item1))),
                                        values));

                    getSuggestedMatchValues = y =>
                                              {
                                                  // Empty content has no first or last character to
                                                  // look up, so it gets no candidates.
                                                  if (String.IsNullOrEmpty(y)) return new Tuple<string, Cell>[0];

                                                  var key = getPartitionKey(y);
                                                  Tuple<string, Cell>[] result;
                                                  if (index.TryGetValue(key, out result))
                                                      return result;

                                                  return new Tuple<string, Cell>[0];
                                              };
                    break;
                default:
                    getSuggestedMatchValues = Helper.systemfail<Func<string, Tuple<string, Cell>[]>>("exhaustive");
                    break;
            }

            // x is the cell content and y the lookup key, so the test asks whether the cell
            // contains, starts with or ends with the lookup value.
            var matchFn = action.MatchMode == MatchMode.Contains
                              ? new Func<string, string, bool>((x, y) => x.Contains(y))
                              : action.MatchMode == MatchMode.StartsWith
                                    ? new Func<string, string, bool>((x, y) => x.StartsWith(y))
                                    : action.MatchMode == MatchMode.EndsWith
                                          ? new Func<string, string, bool>((x, y) => x.EndsWith(y))
                                          : Helper.systemfail<Func<string, string, bool>>("exhaustive");

            var type = field.Column;
            switch (type)
            {
                // One value stands for all rows, so matching is done once and the result is
                // repeated.
                case ConstantColumn c_type_constant_column:
                {
                    var constant = c_type_constant_column.Constant;
                    FSharpOption<Cell> matchedConstant;
                    // A constant with Tag 0 is not matched and goes straight to the no-match
                    // handling.
                    if (constant.Tag == 0)
                        matchedConstant = null;
                    else
                    {
                        var constantContent = getContent(constant);
                        var constantMatch = getSuggestedMatchValues(constantContent)
                            .FirstOrDefault(x => matchFn(constantContent, x.Item1));
                        matchedConstant = constantMatch == null ? null : FSharpOption<Cell>.Some(constantMatch.Item2);
                    }

                    if (matchedConstant == null)
                    {
                        switch (action.NoMatchOption)
                        {
                            case NoMatchOption.RetainOriginal:
                                // The existing column object is returned unchanged.
                                return c_type_constant_column;

                            case NoMatchOption.SetToEmpty:
                                var l = c_type_constant_column.Length;
                                return new ConstantColumn( l, Cell.Nothing);

                            case NoMatchOption.SetToDefault:
                                // The default may differ per row, so a constant column cannot be
                                // reused and one cell per row is built. The do-while loop runs
                                // Length times and is skipped when Length is 0.
                                var arg1 = new ColumnBuilder( c_type_constant_column.Length);
                                var i = 0;
                                var _upt023 = c_type_constant_column.Length-1;
                                if(i<=_upt023)
                                {
                                    do
                                    {
                                        arg1.Add(evalDefault.Invoke(i));
                                        i=i+1;
                                    }
                                    while(i!=_upt023+1);
                                };
                                return arg1.ToColumn();
                            default:
                                return Helper.systemfail<ColumnBase>("exhaustive");
                        }
                    }

                    var c_matchedConstant = matchedConstant.Value;
                    return new ConstantColumn(c_type_constant_column.Length, c_matchedConstant);
                }
                case CompressedColumn c_type_compressed_column:
                {
                    // Vocabulary entries are matched in parallel, once each, with null marking no
                    // match; entries with Tag 0 never match.
                    var matchedVocabulary =
                        ArrayModule.Parallel.Map(
                            FuncConvert.FromFunc(new Func<Cell, FSharpOption<Cell>>(c =>
                                                                                    {
                                                                                        if (c.Tag == 0) return null;
                                                                                        var cellContent = getContent(c);

                                                                                        var match = getSuggestedMatchValues(cellContent)
                                                                                            .FirstOrDefault(x => matchFn(cellContent, x.Item1));
                                                                                        return match == null ? null : FSharpOption<Cell>.Some(match.Item2);
                                                                                    })),
                            c_type_compressed_column.Vocabulary);

                    // Each row's vocabulary index picks the precomputed match. Unmatched rows call
                    // the fallback with their row index i, which lets RetainOriginal and per-row
                    // defaults vary by row.
                    var result = ColumnVector.toArrayI(
                        FuncConvert.FromFunc(new Func<int, int, Cell>((i, index) =>
                                                                          matchedVocabulary[index] != null
                                                                              ? matchedVocabulary[index].Value
                                                                              : evalDefault.Invoke(i))),
                        c_type_compressed_column.Vector);
                    return new UncompressedColumn(result);
                }
                default:
                    return Helper.systemfail<ColumnBase>("exhaustive");
            }
        }

        /// <summary>
        /// Reads the source dataset, current column set and row count (limit) from Properties, and
        /// the lookup table from Properties2. The result carries the updated columns plus any
        /// warnings from converting the default formula.
        /// </summary>
        internal static Types.ActionResult Evaluate(EvaluationContext context, MatchAction action)
        {
            (var dataset, var columns, var limit) = action.Properties;
            var lookuptable = action.Properties2.Item1;
            var token = context.CancellationToken;
            var model = context.Model;

            var warnings = new List<string>();
            //eval the column to match
            var field = dataset.GetField(action.ColumnName);

            //Get the unique values for the lookup table
            var lookupField = lookuptable.GetField(action.LookupColumnName);
            var distLimit = action.EditDistance;
            // The negative-distance check applies only in tolerant mode; the pattern modes never
            // read EditDistance.
            if(action.MatchMode==MatchMode.TolerantMatch && distLimit < 0)
                throw new Exception("Edit distance should be natural");

            // Cells with Tag 0 or 1 and empty text are dropped so they never become match keys. An
            // empty key would also break the first- or last-character lookup in PatternMatch.
            var table2 = lookupField.GetUniqueValues(token)
                .Where(x => x.Tag != 0 && x.Tag != 1 && !(x is Cell.Text text && text.Item.Length == 0))
                .ToArray();

            Field[] result;
            // Without lookup values nothing can match, so every row takes the no-match outcome
            // without calling either matcher.
            if(table2.Length==0)
            {
                switch(action.NoMatchOption)
                {
                    case NoMatchOption.RetainOriginal:
                        result = columns;
                    break;
                    case NoMatchOption.SetToDefault:
                        var retupledformula2 = TypifiedExpression.toFormula(action, dataset, model, action.DefaultValue);
                        warnings.AddRange(retupledformula2.Item2);
                        var formula = retupledformula2.Item1;
                        ColumnBase column;
                        // A constant formula is evaluated once at row 0 and shared; otherwise each
                        // row from 0 to limit-1 is evaluated in parallel.
                        if(formula.MetaInfo.IsConstant)
                        {
                            column = new ConstantColumn(limit, formula.Execute.Invoke(0, dataset));
                        }
                        else
                        {
                            column = new UncompressedColumn(ArrayModule.Parallel.Initialize(limit,
                                FuncConvert.FromFunc(new Func<int, Cell>(i => formula.Execute.Invoke(i, dataset)))));
                        }
                        var arg1 = new Field(action.ColumnName, column);
                        result = DatasetModule.ReplaceFieldsIn(columns, new []{arg1});
                    break;
                    case NoMatchOption.SetToEmpty:
                    default:
                        // SetToEmpty and any unrecognised option replace the column with a field
                        // that FieldModule.zeroCreate builds for limit rows.
                        var c4 = FieldModule.zeroCreate(limit, action.ColumnName);
                        result = DatasetModule.ReplaceFieldsIn(columns, new []{c4});
                    break;
                }
            }
            else if(limit==0)
                result = columns;
            else
            {
                // ndf is the per-row fallback handed to the matcher, and it is called only for
                // rows that find no match.
                FSharpFunc<int, Cell> ndf;
                switch(action.NoMatchOption)
                {
                    case NoMatchOption.RetainOriginal:
                        var original = field.Column;
                        // Reading the source column at the same row index lets unmatched rows keep
                        // their original cell.
                        ndf = FuncConvert.FromFunc(new Func<int, Cell>(i => original.GetItem(i)));
                    break;

                    case NoMatchOption.SetToDefault:
                        var retupledformula = TypifiedExpression.toFormula(action, dataset, model, action.DefaultValue);
                        warnings.AddRange(retupledformula.Item2);
                        var formulaDefault = retupledformula.Item1;
                        if(formulaDefault.MetaInfo.IsConstant)
                        {
                            // A constant default is evaluated once, at row 0, and reused for every
                            // row.
                            var arg0 = formulaDefault.Execute.Invoke(0, dataset);
                            ndf = FuncConvert.FromFunc(new Func<int, Cell>(i => arg0));
                        }
                        else
                            ndf = FuncConvert.FromFunc(new Func<int, Cell>(i => formulaDefault.Execute.Invoke(i, dataset)));
                    break;

                    case NoMatchOption.SetToEmpty:
                    default:
                        ndf = FuncConvert.FromFunc(new Func<int, Cell>(x => Cell.Nothing));
                    break;
                }

                // The match mode chooses the matcher. Every mode other than TolerantMatch goes to
                // PatternMatch, which fails on modes it does not handle.
                var nColumn = new Func<ColumnBase>(() =>
                {
                    if (action.MatchMode == MatchMode.TolerantMatch)
                        return TolerantMatch(action, ndf, table2, field);
                    return PatternMatch(action, ndf, table2, field);
                });
                var column22 = nColumn();
                var arg11 = new Field(action.ColumnName, column22);
                // The new column keeps the matched column's name, so it replaces that field in the
                // column set.
                result = DatasetModule.ReplaceFieldsIn(columns, new[] { arg11 });
            }

            // Only the string warnings from the default formula are returned; the Warning array is
            // always empty here.
            return new Types.ActionResult(result, warnings.ToArray(), new Warning[0], null);
        }
    }
}
