/*
 * Rewrites one column of a dataset using the distinct non-empty values of a lookup column. Each
 * row is matched either fuzzily, by Damerau-Levenshtein edit distance, or by a Contains,
 * StartsWith or EndsWith test. ExecuteMatch gathers the candidates, handles the no-candidate and
 * zero-row cases, and builds a per-row fallback from the no-match option. It then hands off to
 * BuildMatchColumn for fuzzy mode or BuildLookupColumn for the others. The nested FSharpFunc
 * subclasses are the closures passed to F# array and field helpers. For compressed columns,
 * matching runs once per vocabulary entry, and each row decodes its packed vocabulary index to
 * reuse that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static class MatchFunctions
{
    /// <summary>
    /// Returns the index of the candidate nearest the cell's text, or -1 if none lies within
    /// EditDistance. Ties keep the earliest candidate because the test is strict. Example:
    /// EditDistance 2 starts the bound at 3, so distances 4, 2, 1, 1 select index 2. Candidates
    /// must already be in the same case form as the cell text chosen here.
    /// </summary>
    private static int FindClosestMatchIndex(MatchAction v, string[] text, Cell lookup)
    {
        var text2 = v.CaseSensitive
            ? lookup.Content
            : lookup.ContentLowerCase;

        // One above the allowed distance, so a distance equal to EditDistance still qualifies.
        // Each hit then narrows the bound to that hit's own distance.
        var maxEd = v.EditDistance + 1;
        var result = -1;

        for(var i = 0; i < text.Length; i++)
        {
            var x = Morph.DataServices.EditDistance.DamerauLevenshtein(text2, text[i], 100);

            if (x < maxEd)
            {
                maxEd = x;
                result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Fuzzy path: each row of the field is matched on its own against the snippet keys, and an
    /// unmatched row takes f at the same row index. ExecuteMatch passes the target field as lookup.
    /// Keys are built in snippet order, so one index addresses both arrays.
    /// </summary>
    private static ColumnBase BuildMatchColumn
        (MatchAction v, FSharpFunc<int, Cell> f, Cell[] snippets,
            Field lookup)
    {
        string[] candidates;

        if (v.CaseSensitive)
        {
            candidates = snippets!.Select(x => x.Content).ToArray();
        }
        else
        {
            candidates = snippets!.Select(x => x.ContentLowerCase).ToArray();
        }

        return new UncompressedColumn
        (
            FieldModule.mapToArrayI<Cell>
            (
                new MatchIndexCellSelector(v, f, snippets, candidates),
                lookup
            )
        );
    }

    /// <summary>
    /// Resolves one row from the per-vocabulary match array, where j picks the vocabulary entry and
    /// i is the row. A None entry (null for FSharpOption) means that value matched nothing, so the
    /// row's fallback f(i) is used.
    /// </summary>
    private static Cell GetOrComputeCell
        (FSharpFunc<int, Cell> f, FSharpOption<Cell>[] matches,
            int i, int j)
    {
        var cached = matches[j];

        if (cached == null)
        {
            return f.Invoke(i);
        }
        else return cached.Value;
    }

    /// <summary>
    /// Decodes the j-th fixed-width code from the bit-packed vector of a compressed column and
    /// resolves it through GetOrComputeCell. Codes sit back to back in 64-bit words, lowest bits
    /// first.
    /// </summary>
    private static Cell GetCompressedCell
        (FSharpFunc<int, Cell> f, FSharpOption<Cell>[] matches,
        CompressedBitArray v, int j)
    {
        var index = (ulong)j;

        if (index >= v.CountUL)
        {
            throw new IndexOutOfRangeException();
        }
        // Example with width 5: j = 13 gives bit 65, which is word 1 at offset 1, and the code
        // fits inside that word.
        var bitPos = index * v.BitWidthUL;
        var offset = (int)(bitPos & 63UL);
        var word = (int)(bitPos >> 6);
        var words = v.Array;
        var width = v.BitWidth;
        var remaining = 64 - offset;

        ulong x;

        // A code can straddle two words. With width 5 and j = 12, bit 60 leaves 4 bits in word 0.
        // The low 4 bits come from word 0 shifted right by 60, and the fifth is the lowest bit of
        // word 1, shifted up by 4.
        if (width > remaining)
        {
            var low = words[word] >> offset;
            var high = words[word + 1] & ((1UL << (width - remaining)) - 1UL);

            x = low | (high << remaining);
        }
        else x = (words[word] >> offset) & v.Mask;

        // The row index j is the fallback argument, and the decoded code is the vocabulary index.
        var k = GetOrComputeCell(f, matches, j, (int)x);

        return k;
    }

    /// <summary>
    /// Non-fuzzy path. Pairs each snippet's key with its cell and picks a candidate-narrowing
    /// function and a comparer for the match mode. It then resolves a constant or compressed
    /// column. The first candidate in snippet order that passes the comparer wins.
    /// </summary>
    private static ColumnBase BuildLookupColumn
        (MatchAction v, FSharpFunc<int, Cell> f, Cell[] snippets,
            Field lookup)
    {
        FSharpFunc<Cell, string> trans;

        // Row keys use the same case form as the snippet keys built below, so both sides of each
        // comparison match in case.
        if (v.CaseSensitive) trans = ContentSelector.ContentSingleton;
        else trans = LowerCaseContentSelector.LowerCaseSingleton;

        Tuple<string, Cell>[] tup;

        if (v.CaseSensitive)
        {
            tup = snippets!.Select(x => new Tuple<string, Cell>(x.Content, x)).ToArray();
        }
        else
        {
            tup = snippets!.Select(x => new Tuple<string, Cell>(x.ContentLowerCase, x)).ToArray();
        }

        FSharpFunc<string, Tuple<string, Cell>[]> transform;

        switch (v.MatchMode)
        {
            case MatchMode.Contains:
            {
                transform = new ConstantArrayLookup(tup);
                break;
            }
            // A row key that starts with a snippet must share its first character, and one that
            // ends with it must share its last. Snippets are therefore grouped by that character,
            // and only one group is scanned per row.
            case MatchMode.StartsWith:
            case MatchMode.EndsWith:
            {
                FSharpFunc<string, char> conv;

                if (v.MatchMode == MatchMode.StartsWith)
                {
                    conv = FirstCharKeySelector.FirstCharSingleton;
                }
                else conv = LastCharKeySelector.LastCharSingleton;

                var groups = ArrayModule.GroupBy<Tuple<string, Cell>, char>
                    (new TupleKeySelector(conv), tup);
                var dict = ExtraTopLevelOperators.CreateDictionary(groups);

                transform = new DictionaryLookup(conv, dict);
                break;
            }
            default:
            {
                transform = Helper.systemfail<FSharpFunc<string, Tuple<string, Cell>[]>>
                    (
                        $"{nameof(MatchMode)} is out of valid ranges (Contains, StartsWith, EndsWith)."
                    );
                break;
            }
        }

        // Comparers are called as comparer(rowKey, snippetKey). Contains therefore means the row
        // text contains the snippet: row "green apple" matches snippet "apple".
        FSharpFunc<string, FSharpFunc<string, bool>> categories;

        switch (v.MatchMode)
        {
            case MatchMode.Contains:
            {
                categories = ContainsComparer.ContainsSingleton;
                break;
            }
            case MatchMode.StartsWith:
            {
                categories = StartsWithComparer.StartsWithSingleton;
                break;
            }
            case MatchMode.EndsWith:
            {
                categories = EndsWithComparer.EndsWithSingleton;
                break;
            }
            default:
            {
                categories = Helper.systemfail<FSharpFunc<string, FSharpFunc<string, bool>>>
                    (
                        $"{nameof(MatchMode)} is out of valid ranges (Contains, StartsWith, EndsWith)."
                    );
                break;
            }
        }

        var column = lookup.Column;

        // A constant column holds one value, so it is matched once and the result is repeated for
        // cc.Length rows.
        if (column is ConstantColumn cc)
        {
            var x = cc.Constant;
            FSharpOption<Cell> m;

            // A Tag 0 cell is never matched, as in LookupCellMatcher.
            if (x.Tag == 0)
            {
                m = null;
            }
            else
            {
                var ct = trans.Invoke(x);

                var found = ArrayModule.TryFind<Tuple<string, Cell>>
                    (new MatchKeyPredicate(categories, ct), transform.Invoke(ct));

                if (found == null) m = null;
                else m = FSharpOption<Cell>.Some(found.Value.Item2);
            }

            if (m != null)
            {
                return new ConstantColumn(cc.Length, m.Value);
            }

            // On no match, this switch applies the option directly rather than through f. The
            // exception is UseDefault, which calls f per row so a non-constant formula can vary by
            // row.
            switch (v.NoMatchOption)
            {
                case NoMatchOption.KeepOriginal:
                {
                    return lookup.Column;
                }
                case NoMatchOption.MakeEmpty:
                {
                    return ConstantColumn.createEmpty(cc.Length);
                }
                case NoMatchOption.UseDefault:
                {
                    var b = new ColumnBuilder(cc.Length);

                    for (var i = 0; i < cc.Length; i++)
                    {
                        b.Add(f.Invoke(i));
                    }
                    return b.ToColumn();
                }
                default:
                {
                    return Helper.systemfail<ColumnBase>
                        ($"{nameof(NoMatchOption)} is out of valid ranges.");
                }
            }
        }

        // Matching runs in parallel once per distinct vocabulary value rather than once per row.
        // The result array is indexed like the vocabulary, which is what the codes decoded in
        // GetCompressedCell address.
        if (column is CompressedColumn cmp)
        {
            var matches = ArrayModule.Parallel.Map<Cell, FSharpOption<Cell>>
                (new LookupCellMatcher(trans, transform, categories), cmp.Vocabulary);
            var vector = cmp.Vector;
            var cells = new Cell[vector.Length];

            for (var i = 0; i < cells.Length; i++)
            {
                cells[i] = GetCompressedCell(f, matches, vector, i);
            }
            // This branch returns an uncompressed column even when many rows share a vocabulary
            // entry.
            return new UncompressedColumn(cells);
        }

        // Column kinds other than constant and compressed end here.
        return Helper.systemfail<ColumnBase>(StringLookup.LookupString(-1667707438));
    }

    /// <summary>
    /// Entry point for a match action. Returns the dataset cs, with the target column replaced
    /// except where it is kept, together with any messages from parsing the default formula. Every
    /// return here passes an empty warnings array.
    /// </summary>
    internal static ActionResult ExecuteMatch(EvaluationContext cx, MatchAction a)
    {
        // ds supplies the target field and the formula context, cs is the dataset whose field is
        // replaced, and cl serves as the row count of new columns.
        var (ds, cs, cl) = a.Properties;
        var (lds, _, _) = a.Properties2;

        var cts = new List<string>();
        var field = ds.GetField(a.ColumnName);
        var lkupField = lds.GetField(a.LookupColumnName);

        var ed = a.EditDistance;

        // Only fuzzy mode uses the edit distance, so only fuzzy mode rejects a negative one.
        if (a.MatchMode == MatchMode.Fuzzy && ed < 0)
        {
            throw new Exception("Fuzzy search requires the edit distance >= 0.");
        }
        // Candidates are the lookup column's unique values with empty cells removed. Their order
        // decides ties in fuzzy mode and first matches in the other modes.
        var snippets = ArrayModule.Filter
        (
            NonEmptyCellFilter.NonEmptySingleton,
            lkupField.GetUniqueValues(cx.CancellationToken)
        );

        // With no candidates nothing can match, so the column is set straight from the no-match
        // option without scanning rows. This check comes before the zero-row check.
        if (snippets.Length == 0)
        {
            switch (a.NoMatchOption)
            {
                case NoMatchOption.KeepOriginal:
                {
                    return new ActionResult(cs, cts.ToArray(), Array.Empty<Warning>(), null);
                }
                // default shares this branch, so an unrecognised option empties the column.
                case NoMatchOption.MakeEmpty:
                default:
                {
                    return new ActionResult
                    (
                        DatasetModule.ReplaceField
                        (
                            FieldModule.zeroCreate(cl, a.ColumnName),
                            cs
                        ),
                        cts.ToArray(),
                        Array.Empty<Warning>(),
                        null
                    );
                }
                case NoMatchOption.UseDefault:
                {
                    var (df, msg) = ExpressionCompiler.ParseFormula
                    (
                        a,
                        ds,
                        cx.Model!,
                        a.DefaultValue
                    );
                    cts.AddRange(msg);

                    var fc = new FormulaDefaultProvider(ds, df);

                    ColumnBase defCol;

                    // A constant formula is evaluated once, at row 0. Otherwise it is evaluated
                    // for each of the cl rows in parallel.
                    if (df.MetaInfo.IsConstant)
                    {
                        defCol = new ConstantColumn(cl, df.Execute(0, ds));
                    }
                    else defCol = new UncompressedColumn
                    (
                        ArrayModule.Parallel.Initialize<Cell>(cl, fc)
                    );

                    return new ActionResult
                    (
                        DatasetModule.ReplaceField
                        (
                            new Field(a.ColumnName, defCol),
                            cs
                        ),
                        cts.ToArray(),
                        Array.Empty<Warning>(),
                        null
                    );
                }
            }
        }
        // Zero rows with at least one candidate: the dataset is returned unchanged.
        if (cl == 0)
        {
            return new ActionResult(cs, cts.ToArray(), Array.Empty<Warning>(), null);
        }

        // fo gives, by row index, the value used for a row that finds no match.
        FSharpFunc<int, Cell> fo;

        switch (a.NoMatchOption)
        {
            case NoMatchOption.KeepOriginal:
            {
                var c = field.Column;

                // KeepOriginal reads each unmatched row's current value from the target column.
                fo = new ColumnItemProvider(c);

                break;
            }
            case NoMatchOption.MakeEmpty:
            default:
            {
                fo = NothingCellProvider.Instance;

                break;
            }
            case NoMatchOption.UseDefault:
            {
                var (f,msg) = ExpressionCompiler.ParseFormula
                (
                    a,
                    ds,
                    cx.Model!,
                    a.DefaultValue
                );
                cts.AddRange(msg);

                // A constant default is computed once here rather than on every unmatched row.
                if (f.MetaInfo.IsConstant)
                {
                    var c = f.Execute(0, ds);

                    fo = new ConstantCellProvider(c);
                }
                else fo = new FormulaCellProvider(ds, f);
                break;
            }
        }

        ColumnBase col;

        if (a.MatchMode == MatchMode.Fuzzy)
        {
            col = BuildMatchColumn(a, fo, snippets, field);
        }
        else
        {
            col = BuildLookupColumn(a, fo, snippets, field);
        }

        return new ActionResult
        (
            DatasetModule.ReplaceField
            (
                new Field(a.ColumnName, col),
                cs
            ),
            cts.ToArray(),
            Array.Empty<Warning>(),
            null
        );
    }

    /// <summary>
    /// Fallback for MakeEmpty and unrecognised options: every unmatched row gets Cell.Nothing.
    /// </summary>
    internal sealed class NothingCellProvider : FSharpFunc<int, Cell>
    {
        internal static readonly NothingCellProvider Instance = new NothingCellProvider();

        internal NothingCellProvider()
        {
        }

        public override Cell Invoke(int v)
        {
            return Cell.Nothing;
        }
    }

    /// <summary>
    /// Tests a (snippetKey, cell) pair by calling Comparer with the row key first and the snippet
    /// key second.
    /// </summary>
    internal sealed class MatchKeyPredicate : FSharpFunc<Tuple<string, Cell>, bool>
    {
        public FSharpFunc<string, FSharpFunc<string, bool>> Comparer;
        public string Key;

        internal MatchKeyPredicate(FSharpFunc<string, FSharpFunc<string, bool>> comparer, string key)
        {
            Comparer = comparer;
            Key = key;
        }

        public override bool Invoke(Tuple<string, Cell> v)
        {
            return FSharpFunc<string, string>.InvokeFast<bool>(Comparer, Key, v.Item1);
        }
    }

    /// <summary>
    /// Narrows StartsWith and EndsWith candidates to the group that shares the row key's first or
    /// last character. A null or empty row key, or a character with no group, yields an empty
    /// array, so that row goes unmatched.
    /// </summary>
    internal sealed class DictionaryLookup : FSharpFunc<string, Tuple<string, Cell>[]>
    {
        public FSharpFunc<string, char> KeySelector;
        public IDictionary<char, Tuple<string, Cell>[]> Lookup;

        internal DictionaryLookup(FSharpFunc<string, char> keySelector, IDictionary<char, Tuple<string, Cell>[]> lookup)
        {
            KeySelector = keySelector;
            Lookup = lookup;
        }

        public override Tuple<string, Cell>[] Invoke(string v)
        {
            // This check also keeps the character selectors from indexing an empty string.
            if (string.IsNullOrEmpty(v)) return Array.Empty<Tuple<string, Cell>>();

            var c = KeySelector.Invoke(v);

            if (Lookup.TryGetValue(c, out var xx)) return xx;
            else return Array.Empty<Tuple<string, Cell>>();
        }
    }

    /// <summary>
    /// Evaluates the default formula at the requested row of Dataset.
    /// </summary>
    internal sealed class FormulaCellProvider : FSharpFunc<int, Cell>
    {
        public Dataset Dataset;
        public Formula Formula;

        internal FormulaCellProvider(Dataset dataset, Formula formula)
        {
            Dataset = dataset;
            Formula = formula;
        }

        public override Cell Invoke(int v)
        {
            return Formula.Execute(v, Dataset);
        }
    }

    /// <summary>
    /// True when the row key begins with the snippet key. string.StartsWith(string) compares using
    /// the current culture.
    /// </summary>
    internal sealed class StartsWithComparer : OptimizedClosures.FSharpFunc<string, string, bool>
    {
        internal static readonly StartsWithComparer StartsWithSingleton = new StartsWithComparer();

        internal StartsWithComparer()
        {
        }

        public override bool Invoke(string v, string candidate)
        {
            return v.StartsWith(candidate);
        }
    }

    /// <summary>
    /// Indexes the first character, so an empty string throws. DictionaryLookup rejects empty row
    /// keys before calling.
    /// </summary>
    internal sealed class FirstCharKeySelector : FSharpFunc<string, char>
    {
        internal static readonly FirstCharKeySelector FirstCharSingleton = new FirstCharKeySelector();

        internal FirstCharKeySelector()
        {
        }

        public override char Invoke(string v)
        {
            return v[0];
        }
    }

    /// <summary>
    /// Same evaluation as FormulaCellProvider. It feeds Parallel.Initialize when there are no
    /// candidates at all.
    /// </summary>
    internal sealed class FormulaDefaultProvider : FSharpFunc<int, Cell>
    {
        public Dataset Dataset;
        public Formula Formula;

        internal FormulaDefaultProvider(Dataset dataset, Formula formula)
        {
            Dataset = dataset;
            Formula = formula;
        }

        public override Cell Invoke(int v)
        {
            return Formula.Execute(v, Dataset);
        }
    }

    /// <summary>
    /// True when the snippet key occurs anywhere in the row key. string.Contains(string) compares
    /// ordinally.
    /// </summary>
    internal sealed class ContainsComparer : OptimizedClosures.FSharpFunc<string, string, bool>
    {
        internal static readonly ContainsComparer ContainsSingleton = new ContainsComparer();

        internal ContainsComparer()
        {
        }

        public override bool Invoke(string v, string candidate)
        {
            return v.Contains(candidate);
        }
    }

    /// <summary>
    /// Row key for case-insensitive modes, pairing with the ContentLowerCase snippet keys.
    /// </summary>
    internal sealed class LowerCaseContentSelector : FSharpFunc<Cell, string>
    {
        internal static readonly LowerCaseContentSelector LowerCaseSingleton = new LowerCaseContentSelector();

        internal LowerCaseContentSelector()
        {
        }

        public override string Invoke(Cell v)
        {
            return v.ContentLowerCase;
        }
    }

    /// <summary>
    /// Fallback for a constant default formula: returns the value computed once, whatever the row.
    /// </summary>
    internal sealed class ConstantCellProvider : FSharpFunc<int, Cell>
    {
        public Cell Value;

        internal ConstantCellProvider(Cell value)
        {
            Value = value;
        }

        public override Cell Invoke(int v)
        {
            return Value;
        }
    }

    /// <summary>
    /// Per-value matcher run over a compressed column's vocabulary. Returns the first snippet cell
    /// whose key passes Comparer against the value's key, or None for Tag 0 cells and for values
    /// that match nothing.
    /// </summary>
    internal sealed class LookupCellMatcher : FSharpFunc<Cell, FSharpOption<Cell>>
    {
        public FSharpFunc<Cell, string> KeySelector;
        public FSharpFunc<string, Tuple<string, Cell>[]> Lookup;
        public FSharpFunc<string, FSharpFunc<string, bool>> Comparer;

        internal LookupCellMatcher
            (FSharpFunc<Cell, string> keySelector,
                FSharpFunc<string, Tuple<string, Cell>[]> lookup,
                FSharpFunc<string, FSharpFunc<string, bool>> comparer)
        {
            KeySelector = keySelector;
            Lookup = lookup;
            Comparer = comparer;
        }

        public override FSharpOption<Cell> Invoke(Cell v)
        {
            if (v.Tag == 0) return null;

            var ct = KeySelector.Invoke(v);

            var m = ArrayModule.TryFind<Tuple<string, Cell>>
                (new MatchKeyFilter(Comparer, ct), Lookup.Invoke(ct));

            if (m == null) return null;

            return FSharpOption<Cell>.Some(m.Value.Item2);
        }
    }

    /// <summary>
    /// Reads the last character, so an empty string throws. DictionaryLookup filters empty row keys
    /// first.
    /// </summary>
    internal sealed class LastCharKeySelector : FSharpFunc<string, char>
    {
        internal static readonly LastCharKeySelector LastCharSingleton = new LastCharKeySelector();

        internal LastCharKeySelector()
        {
        }

        public override char Invoke(string v)
        {
            return v[v.Length - 1];
        }
    }

    /// <summary>
    /// KeepOriginal fallback: reads row v of the column being replaced, so unmatched rows keep
    /// their values.
    /// </summary>
    internal sealed class ColumnItemProvider : FSharpFunc<int, Cell>
    {
        public ColumnBase Column;

        internal ColumnItemProvider(ColumnBase column)
        {
            Column = column;
        }

        public override Cell Invoke(int v)
        {
            return Column.GetItem(v);
        }
    }

    /// <summary>
    /// Same test as MatchKeyPredicate, used by LookupCellMatcher for each vocabulary value.
    /// </summary>
    internal sealed class MatchKeyFilter : FSharpFunc<Tuple<string, Cell>, bool>
    {
        public FSharpFunc<string, FSharpFunc<string, bool>> Comparer;
        public string Key;

        internal MatchKeyFilter(FSharpFunc<string, FSharpFunc<string, bool>> comparer, string key)
        {
            Comparer = comparer;
            Key = key;
        }

        public override bool Invoke(Tuple<string, Cell> v)
        {
            return FSharpFunc<string, string>.InvokeFast<bool>(Comparer, Key, v.Item1);
        }
    }

    /// <summary>
    /// Contains mode cannot narrow candidates by character, so every row key is checked against all
    /// snippet pairs.
    /// </summary>
    internal sealed class ConstantArrayLookup : FSharpFunc<string, Tuple<string, Cell>[]>
    {
        public Tuple<string, Cell>[] Entries;

        internal ConstantArrayLookup(Tuple<string, Cell>[] entries)
        {
            Entries = entries;
        }

        public override Tuple<string, Cell>[] Invoke(string v)
        {
            return Entries;
        }
    }

    /// <summary>
    /// Per-row closure for the fuzzy path. Given a row index and cell, it returns the nearest
    /// snippet cell, or Fallback at that row when FindClosestMatchIndex gives -1. Cells and Keys
    /// are parallel arrays.
    /// </summary>
    internal sealed class MatchIndexCellSelector : OptimizedClosures.FSharpFunc<int, Cell, Cell>
    {
        public MatchAction MatchAction;
        public FSharpFunc<int, Cell> Fallback;
        public Cell[] Cells;
        public string[] Keys;

        internal MatchIndexCellSelector
            (MatchAction matchAction, FSharpFunc<int, Cell> fallback,
                Cell[] cells, string[] keys)
        {
            MatchAction = matchAction;
            Fallback = fallback;
            Cells = cells;
            Keys = keys;
        }

        public override Cell Invoke(int i, Cell x)
        {
            var j = FindClosestMatchIndex(MatchAction, Keys, x);

            if (j == -1)
            {
                return Fallback.Invoke(i);
            }
            else return Cells[j];
        }
    }

    /// <summary>
    /// Keeps a lookup value as a candidate unless its Tag is 0 or 1, or it is a Text cell (Tag 3)
    /// of length zero. Every other cell passes.
    /// </summary>
    internal sealed class NonEmptyCellFilter : FSharpFunc<Cell, bool>
    {
        internal static readonly NonEmptyCellFilter NonEmptySingleton = new NonEmptyCellFilter();

        internal NonEmptyCellFilter()
        {
        }

        public override bool Invoke(Cell v)
        {
            switch (v.Tag)
            {
                case 0: return false;
                case 1: return false;
                case 3:
                {
                    var x = ((Cell.Text)(v)).Item;

                    if (x.Length == 0)
                    {
                        return false;
                    }
                    break;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Applies a character selector to a pair's key so that ArrayModule.GroupBy can group snippet
    /// pairs by first or last character.
    /// </summary>
    internal sealed class TupleKeySelector : FSharpFunc<Tuple<string, Cell>, char>
    {
        public FSharpFunc<string, char> KeySelector;

        internal TupleKeySelector(FSharpFunc<string, char> keySelector)
        {
            KeySelector = keySelector;
        }

        public override char Invoke(Tuple<string, Cell> v)
        {
            return KeySelector.Invoke(v.Item1);
        }
    }

    /// <summary>
    /// Row key for case-sensitive modes, pairing with the Content snippet keys.
    /// </summary>
    internal sealed class ContentSelector : FSharpFunc<Cell, string>
    {
        internal static readonly ContentSelector ContentSingleton = new ContentSelector();

        internal ContentSelector()
        {
        }

        public override string Invoke(Cell v)
        {
            return v.Content;
        }
    }

    /// <summary>
    /// True when the row key ends with the snippet key. string.EndsWith(string) compares using the
    /// current culture.
    /// </summary>
    internal sealed class EndsWithComparer : OptimizedClosures.FSharpFunc<string, string, bool>
    {
        internal static readonly EndsWithComparer EndsWithSingleton = new EndsWithComparer();

        internal EndsWithComparer()
        {
        }

        public override bool Invoke(string v, string candidate)
        {
            return v.EndsWith(candidate);
        }
    }
}
