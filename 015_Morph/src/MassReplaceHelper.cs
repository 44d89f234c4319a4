using System;
using System.Collections;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.Engine;
using Morph.FSContracts;

[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
internal static class MassReplaceHelper
{
    internal static Tuple<bool, decimal> ToNullableTuple(decimal? value)
    {
        if (value.HasValue)
        {
            return new Tuple<bool, decimal>(true, value.Value);
        }
        return new Tuple<bool, decimal>(false, 0m);
    }

    internal static Field[] ApplyMassReplace(EvaluationContext context, MassReplaceAction action)
    {
        Tuple<Dataset, Field[], int> properties = action.Properties;
        Field[] fields = properties.Item2;
        CancellationToken token = context.CancellationToken;
        string searchValue = action.SearchValue;
        // ToNullableTuple reduces the parsed number to a flag and a value; the 0 stored on failure
        // is never read because the flag is checked first.
        Tuple<bool, decimal> searchNumber = ToNullableTuple(NumberUtil.ParseTextToNumber(action.SearchValue, true));
        Tuple<bool, decimal> replaceNumber = ToNullableTuple(NumberUtil.ParseTextToNumber(action.ReplaceValue, true));

        Cell replacement;
        // An empty or null replace value blanks the cell rather than writing empty text.
        if (string.IsNullOrEmpty(action.ReplaceValue))
        {
            replacement = Cell.Nothing;
        }
        else if (replaceNumber.Item1)
        {
            replacement = Cell.NewNumber(replaceNumber.Item2);
        }
        else
        {
            replacement = Cell.NewText(action.ReplaceValue);
        }

        FSharpFunc<Cell, bool> matcher;
        // A search value that parses as a number matches only number cells of equal value, and
        // partial matching is then ignored.
        if (searchNumber.Item1)
        {
            matcher = new NumberMatcher(searchNumber.Item2);
        }
        else if (action.AllowPartialMatch)
        {
            matcher = new PartialTextMatcher(searchValue);
        }
        else
        {
            matcher = new ExactTextMatcher(searchValue);
        }

        FSharpFunc<Cell, Cell> replacer;
        // Substring replacement applies only when both search and replace values are non-numeric
        // text; if either parses as a number, the whole matched cell is replaced instead.
        if (action.ReplaceMatchingPart && !searchNumber.Item1 && !replaceNumber.Item1)
        {
            replacer = new TextReplacer(action, searchValue);
        }
        else
        {
            replacer = new ConstantCellMapper(replacement);
        }

        FSharpFunc<Field, Field> fieldReplacer = new FieldReplacer(action, token, matcher, replacer);
        if (action.ReplaceInAllColumns)
        {
            // Fields are mapped in parallel, so matchers and replacers must not share mutable
            // state.
            return ArrayModule.Parallel.Map<Field, Field>(fieldReplacer, fields);
        }
        // Only the named columns are mapped; ReplaceFieldsIn then writes them back into the full
        // field list so untouched columns keep their place.
        Field[] replacedFields = ArrayModule.Parallel.Map<Field, Field>(fieldReplacer, DatasetModule.SelectFields(action.ColumnNames, fields));
        return DatasetModule.ReplaceFieldsIn(fields, replacedFields);
    }

    [Serializable]
    internal sealed class FieldReplacer : FSharpFunc<Field, Field>
    {
        public MassReplaceAction Action;
        public CancellationToken Token;
        public FSharpFunc<Cell, bool> Matcher;
        public FSharpFunc<Cell, Cell> Replacer;

        internal FieldReplacer(MassReplaceAction action, CancellationToken token, FSharpFunc<Cell, bool> matcher, FSharpFunc<Cell, Cell> replacer)
        {
            Action = action;
            Token = token;
            Matcher = matcher;
            Replacer = replacer;
        }

        public override Field Invoke(Field field)
        {
            string name;
            ColumnBase column;
            MetaColumn metaColumn;
            // A constant column is tested once and rebuilt as a constant of the same length
            // instead of being mapped cell by cell.
            if (field.Column is ConstantColumn constantColumn)
            {
                int length = field.Length;
                Cell constant = constantColumn.Constant;
                Cell cell = Matcher.Invoke(constant) ? Replacer.Invoke(constant) : constant;
                name = field.Name;
                column = new ConstantColumn(length, cell);
                metaColumn = field.MetaColumn;
            }
            else
            {
                // Other columns are mapped cell by cell with the token, so a long replace can be
                // cancelled between cells.
                Field mapped = FieldModule.map(Token, true, new ConditionalCellMapper(Matcher, Replacer), field);
                name = field.Name;
                column = mapped.Column;
                metaColumn = field.MetaColumn;
            }
            // The field keeps its name and metadata; only the column data changes.
            return Action.InvolvedField(name, column, metaColumn);
        }
    }

    [Serializable]
    internal sealed class PartialTextMatcher : FSharpFunc<Cell, bool>
    {
        public string SearchText;

        internal PartialTextMatcher(string searchText)
        {
            SearchText = searchText;
        }

        public override bool Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                // Contains is ordinal and case-sensitive, so the search text must match letter
                // case exactly.
                return text.Item.Contains(SearchText);
            }
            if (cell is Cell.Error error)
            {
                // Error cells are compared as prefix plus error text, so a search can match an
                // error by its displayed form.
                return string.Concat(StringLookup.LookupString(-1667717934), error.Item).Contains(SearchText);
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class NumberMatcher : FSharpFunc<Cell, bool>
    {
        public decimal Target;

        internal NumberMatcher(decimal target)
        {
            Target = target;
        }

        public override bool Invoke(Cell cell)
        {
            // Decimal equality ignores trailing zeros, so 1.0 matches 1.
            return cell is Cell.Number number && number.Item == Target;
        }
    }

    [Serializable]
    internal sealed class ExactTextMatcher : FSharpFunc<Cell, bool>
    {
        public string SearchText;

        internal ExactTextMatcher(string searchText)
        {
            SearchText = searchText;
        }

        public override bool Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                return string.Equals(text.Item, SearchText);
            }
            if (cell is Cell.Error error)
            {
                return string.Equals(string.Concat(StringLookup.LookupString(-1667717934), error.Item), SearchText);
            }
            return false;
        }
    }

    [Serializable]
    internal sealed class ConditionalCellMapper : FSharpFunc<Cell, Cell>
    {
        public FSharpFunc<Cell, bool> Predicate;
        public FSharpFunc<Cell, Cell> Mapper;

        internal ConditionalCellMapper(FSharpFunc<Cell, bool> predicate, FSharpFunc<Cell, Cell> mapper)
        {
            Predicate = predicate;
            Mapper = mapper;
        }

        public override Cell Invoke(Cell cell)
        {
            return Predicate.Invoke(cell) ? Mapper.Invoke(cell) : cell;
        }
    }

    [Serializable]
    internal sealed class TextReplacer : FSharpFunc<Cell, Cell>
    {
        public MassReplaceAction Action;
        public string SearchText;

        internal TextReplacer(MassReplaceAction action, string searchText)
        {
            Action = action;
            SearchText = searchText;
        }

        public override Cell Invoke(Cell cell)
        {
            if (cell is Cell.Text text)
            {
                return Cell.NewText(text.Item.Replace(SearchText, Action.ReplaceValue));
            }
            return cell;
        }
    }

    [Serializable]
    internal sealed class ConstantCellMapper : FSharpFunc<Cell, Cell>
    {
        public Cell Value;

        internal ConstantCellMapper(Cell value)
        {
            Value = value;
        }

        public override Cell Invoke(Cell cell)
        {
            // The incoming cell is ignored; every matched cell becomes the same value.
            return Value;
        }
    }
}
