/*
 * Builds a per-cell predicate from a search text, a case-sensitivity flag and a search type, then
 * runs it over one column of a dataset. RunWith lowercases the text for case-insensitive searches
 * and picks the matching filter class. It optionally wraps that filter in NegatedFilter and hands
 * it to SelectionFilter.evalField with the dataset's fields. ApplyAction resolves the action's
 * search string from the evaluation context, calls RunWith, and reports the searched column of the
 * result through InvolvedField. Each filter is an FSharpFunc<Cell, bool> subclass, so F# code can
 * invoke it as an ordinary function.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Morph.Engine
{
    /// <summary>
    /// Performs the SearchFilter action.
    /// </summary>
    public static class SearchFilter
    {
        /// <summary>
        /// Runs a search filter action with the specified parameters.
        /// </summary>
        /// <param name="columnName">Name of the column to search in.</param>
        /// <param name="textString">Text to search for.</param>
        /// <param name="isCaseSensitive">A boolean value indicating whether it's a case sensitive search.</param>
        /// <param name="searchType">Type of search to perform.</param>
        /// <param name="removeMatching">A boolean value indicating whether matching rows are to be removed.</param>
        /// <param name="token">Cancellation token.</param>
        /// <param name="input">The input dataset.</param>
        public static Field[] RunWith(
            string columnName,
            string textString,
            bool isCaseSensitive,
            SearchType searchType,
            bool removeMatching,
            CancellationToken token,
            Dataset input)
        {
            Field[] indexedFields = input.Fields;
            Field selectedField = DatasetModule.TrySelectField(columnName, indexedFields);
            // The text is lowered only when the search is case-insensitive, and the Lower* filters
            // expect it already lowered; for example "Foo" becomes "foo". A null textString throws
            // here in that case.
            string text = isCaseSensitive ? textString : textString.ToLowerInvariant();
            FSharpFunc<Cell, bool> finalPredicate;

            // An empty search text makes the Contains, StartsWith and EndsWith filters true for
            // every cell.
            if (isCaseSensitive)
            {
                switch (searchType)
                {
                    case SearchType.Contains:
                        finalPredicate = new ContainsFilter(text);
                        break;
                    case SearchType.StartsWith:
                        finalPredicate = new StartsWithFilter(text);
                        break;
                    case SearchType.EndsWith:
                        finalPredicate = new EndsWithFilter(text);
                        break;
                    case SearchType.RegularExpression:
                        // The regex is built from the original textString with only
                        // RegexOptions.Compiled, so both branches create the same filter. An
                        // invalid pattern throws ArgumentException here, before any cell is read.
                        finalPredicate = new RegexFilter(new Regex(textString, RegexOptions.Compiled));
                        break;
                    default:
                        // Any SearchType value outside the four handled cases ends the action with
                        // an exception whose message comes from StringLookup.
                        throw new Exception(StringLookup.LookupString(-1667739985));
                }
            }
            else
            {
                switch (searchType)
                {
                    case SearchType.Contains:
                        finalPredicate = new LowerCaseContainsFilter(text);
                        break;
                    case SearchType.StartsWith:
                        finalPredicate = new LowerCaseStartsWithFilter(text);
                        break;
                    case SearchType.EndsWith:
                        finalPredicate = new LowerCaseEndsWithFilter(text);
                        break;
                    case SearchType.RegularExpression:
                        finalPredicate = new RegexFilter(new Regex(textString, RegexOptions.Compiled));
                        break;
                    default:
                        throw new Exception(StringLookup.LookupString(-1667739985));
                }
            }

            // When removeMatching is set, the predicate is inverted, so cells that match the
            // search yield false and all other cells yield true.
            return SelectionFilter.evalField(token, indexedFields, removeMatching ? new NegatedFilter(finalPredicate) : finalPredicate, selectedField);
        }

        internal static Field[] ApplyAction(EvaluationContext context, SearchFilterAction act)
        {
            // The search string is evaluated against the first input before filtering, using the
            // context's trace object.
            string searchString = act.SearchString.GetTextValue(context.pdiContext.lmTrace, act.FirstInput, false);
            Field[] output = RunWith(act.ColumnName, searchString, act.IsCaseSensitive, act.SearchType, act.RemoveMatching, context.CancellationToken, act.FirstInput.Dataset);
            // The column is looked up again in the output fields, not the input fields, so the
            // field recorded by InvolvedField is the one in the result.
            act.InvolvedField(DatasetModule.SelectField(act.ColumnName, output));
            return output;
        }

        /// <summary>
        /// Serializable, and holds its state in a public field, so the predicate can be serialized
        /// along with its pattern.
        /// </summary>
        [Serializable]
        internal sealed class LowerCaseContainsFilter : FSharpFunc<Cell, bool>
        {
            public string Pattern;

            internal LowerCaseContainsFilter(string pattern)
            {
                Pattern = pattern;
            }

            public override bool Invoke(Cell cell)
            {
                // Compares against ContentLowerCase, so Pattern must already be lowercased;
                // RunWith does this with ToLowerInvariant. string.Contains is an ordinal
                // comparison.
                return cell.ContentLowerCase.Contains(Pattern);
            }
        }

        [Serializable]
        internal sealed class ContainsFilter : FSharpFunc<Cell, bool>
        {
            public string Pattern;

            internal ContainsFilter(string pattern)
            {
                Pattern = pattern;
            }

            public override bool Invoke(Cell cell)
            {
                // Exact ordinal substring test on the original cell content.
                return cell.Content.Contains(Pattern);
            }
        }

        [Serializable]
        internal sealed class NegatedFilter : FSharpFunc<Cell, bool>
        {
            public FSharpFunc<Cell, bool> Inner;

            internal NegatedFilter(FSharpFunc<Cell, bool> inner)
            {
                Inner = inner;
            }

            public override bool Invoke(Cell cell)
            {
                // Delegates to the wrapped predicate and inverts its answer without inspecting the
                // cell itself.
                return !Inner.Invoke(cell);
            }
        }

        [Serializable]
        internal sealed class RegexFilter : FSharpFunc<Cell, bool>
        {
            public Regex Expression;

            internal RegexFilter(Regex expression)
            {
                Expression = expression;
            }

            public override bool Invoke(Cell cell)
            {
                // The match runs on the original Content, not the lowercased form, in both search
                // modes.
                return Expression.IsMatch(cell.Content);
            }
        }

        [Serializable]
        internal sealed class StartsWithFilter : FSharpFunc<Cell, bool>
        {
            public string Prefix;

            internal StartsWithFilter(string prefix)
            {
                Prefix = prefix;
            }

            public override bool Invoke(Cell cell)
            {
                // string.StartsWith(string) without a StringComparison compares using the current
                // culture, unlike the ordinal Contains filters.
                return cell.Content.StartsWith(Prefix);
            }
        }

        [Serializable]
        internal sealed class EndsWithFilter : FSharpFunc<Cell, bool>
        {
            public string Suffix;

            internal EndsWithFilter(string suffix)
            {
                Suffix = suffix;
            }

            public override bool Invoke(Cell cell)
            {
                // Like StartsWithFilter, this uses the culture-sensitive EndsWith overload.
                return cell.Content.EndsWith(Suffix);
            }
        }

        [Serializable]
        internal sealed class LowerCaseStartsWithFilter : FSharpFunc<Cell, bool>
        {
            public string Prefix;

            internal LowerCaseStartsWithFilter(string prefix)
            {
                Prefix = prefix;
            }

            public override bool Invoke(Cell cell)
            {
                // Matches the lowered prefix against ContentLowerCase, using a culture-sensitive
                // comparison.
                return cell.ContentLowerCase.StartsWith(Prefix);
            }
        }

        [Serializable]
        internal sealed class LowerCaseEndsWithFilter : FSharpFunc<Cell, bool>
        {
            public string Suffix;

            internal LowerCaseEndsWithFilter(string suffix)
            {
                Suffix = suffix;
            }

            public override bool Invoke(Cell cell)
            {
                // Matches the lowered suffix against ContentLowerCase; an empty Suffix matches
                // every cell.
                return cell.ContentLowerCase.EndsWith(Suffix);
            }
        }
    }
}
