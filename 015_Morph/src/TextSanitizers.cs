/*
 * Builds a per-cell text-cleaning pipeline for a sanitize action and applies it to a dataset's
 * fields. SanitizeFields reads the action's flags and modes and chains FSharpFunc<Cell, Cell>
 * steps with ComposeIf. Each new step wraps the chain built so far, so steps built earlier run
 * earlier on every cell, and a cancellation check always runs first. FieldCellMapper applies that
 * one composed function to constant and compressed columns, and Array.Parallel.Map runs it across
 * fields. Non-text cells pass through every step unchanged, and the nested classes are function
 * objects that bind a character list, predicate or helper into the chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;

using Morph.DataServices;
using Morph.DataServices.Expressions.Library.Evaluation.Functions;
using Morph.Engine;
using FunctionsText = Morph.DataServices.Expressions.Library.Evaluation.Functions.FunctionsText;

/// <summary>
/// Holds the character-level helpers shared by several step classes, plus SanitizeFields, which
/// assembles them; each nested step class holds only the argument given to its constructor.
/// </summary>
internal static class TextSanitizers
{
    /// <summary>
    /// Returns a new Text cell with every character found in chars dropped and the rest kept in
    /// order; e.g. chars {'\r','\n'} turns "a\r\nb" into "ab". Non-text cells and empty text come
    /// back as the same cell instance.
    /// </summary>
    internal static Cell RemoveChars(char[] chars, Cell cell)
    {
        if(cell.Tag != Cell.Tags.Text)
            return cell;
        var text = ((Cell.Text) cell).Item;
        if(text.Length <= 0)
            return cell;
        text = ((Cell.Text) cell).Item;
        var builder = new StringBuilder(text.Length);
        // last is the final index, and the loop tests index == last after handling a character, so
        // it visits 0..last once each; this relies on the length check above, because text[0] on
        // an empty string would throw.
        int index = 0, last = text.Length - 1, next;
        while(true)
        {
            var current = text[index];
            // This check sits inside the loop, so a null chars array throws only once a non-empty
            // Text cell is reached; non-text and empty cells return before it.
            if(chars == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            bool found = false;
            int position = 0;
            // Linear search that stops at the first match; with the one- or two-element arrays
            // SanitizeFields passes, this is at most two comparisons per character.
            while(!found && position < chars.Length)
            {
                found = chars[position] == current;
                position = position + 1;
            }
            if(!found)
                builder.Append(current);
            next = index + 1;
            if(index == last) break;
            index = next;
        }
        return Cell.NewText(builder.ToString());
    }

    /// <summary>
    /// Same scan as RemoveChars, but each matching character becomes one space instead of being
    /// dropped, so output length equals input length; e.g. chars {'\t'} maps "a\t\tb" to "a  b".
    /// </summary>
    internal static Cell ReplaceCharsWithSpace(char[] chars, Cell cell)
    {
        if(cell.Tag != Cell.Tags.Text)
            return cell;
        var text = ((Cell.Text) cell).Item;
        if(text.Length <= 0)
            return cell;
        text = ((Cell.Text) cell).Item;
        var builder = new StringBuilder(text.Length);
        int index = 0, last = text.Length - 1, next;
        while(true)
        {
            var current = text[index];
            if(chars == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            bool found = false;
            int position = 0;
            while(!found && position < chars.Length)
            {
                found = chars[position] == current;
                position = position + 1;
            }
            if(found)
                builder.Append(' ');
            else
                builder.Append(current);
            next = index + 1;
            if(index == last) break;
            index = next;
        }
        return Cell.NewText(builder.ToString());
    }

    /// <summary>
    /// When condition is true the result runs second and then first, because ComposedFunction
    /// applies Second before First; passing the chain so far as second therefore appends first to
    /// its end. When false, the chain is returned untouched.
    /// </summary>
    internal static FSharpFunc<Cell, Cell> ComposeIf(bool condition, FSharpFunc<Cell, Cell> first, FSharpFunc<Cell, Cell> second)
    {
        if (condition)
            return new ComposedFunction(first, second);
        else
            return second;
    }

    /// <summary>
    /// Drops each span from a '&lt;' to the next '&gt;' inclusive and copies everything else, with
    /// no notion of nesting or quoting; e.g. "a&lt;b&gt;c" gives "ac", and "&lt;a&lt;b&gt;c&gt;"
    /// drops "&lt;a&lt;b&gt;" and keeps "c&gt;". A '&gt;' with no '&lt;' before it is copied as an
    /// ordinary character.
    /// </summary>
    internal static Cell RemoveMarkupTags(Cell cell)
    {
        if(cell.Tag != Cell.Tags.Text)
            return cell;
        var text = ((Cell.Text) cell).Item;
        if(text.Length <= 0)
            return cell;
        text = ((Cell.Text) cell).Item;
        var builder = new StringBuilder();
        var index = 0;
        while(index < text.Length)
        {
            var current = text[index];
            if(current == '<')
            {
                // The search starts after the '<', so "<>" is removed as a two-character tag.
                var closing = text.IndexOf('>', index + 1);
                // With no closing '>' the rest of the text from this '<' is passed to
                // TextHelpers.AppendRest and scanning stops.
                if(closing == -1)
                {
                    TextHelpers.AppendRest(builder, text, index);
                    index = text.Length;
                }
                else
                    index = closing + 1;
            }
            else
            {
                builder.Append(current);
                index = index + 1;
            }
        }
        return Cell.NewText(builder.ToString());
    }

    /// <summary>
    /// Returns the fields after sanitizing: all of them when SanitizeAllColumns is set, otherwise
    /// the mapped selection merged back into the full field array by ReplaceFieldsIn.
    /// </summary>
    internal static Field[] SanitizeFields(EvaluationContext context, SanitizeAction action)
    {
        var properties = action.Properties;
        var fields = properties.Item2;
        var token = context.CancellationToken;
        // Character codes 0–8, 11, 12 and 14–31, leaving out tab (9), line feed (10) and carriage
        // return (13); those three are governed by TabsMode and LineBreaksMode below instead.
        var systemCodes = ListModule.Map<int, char>(IntToCharConverter.Instance, FSharpList<int>.Cons(0, FSharpList<int>.Cons(1, FSharpList<int>.Cons(2, FSharpList<int>.Cons(3, FSharpList<int>.Cons(4, FSharpList<int>.Cons(5, FSharpList<int>.Cons(6, FSharpList<int>.Cons(7, FSharpList<int>.Cons(8, FSharpList<int>.Cons(11, FSharpList<int>.Cons(12, FSharpList<int>.Cons(14, FSharpList<int>.Cons(15, FSharpList<int>.Cons(16, FSharpList<int>.Cons(17, FSharpList<int>.Cons(18, FSharpList<int>.Cons(19, FSharpList<int>.Cons(20, FSharpList<int>.Cons(21, FSharpList<int>.Cons(22, FSharpList<int>.Cons(23, FSharpList<int>.Cons(24, FSharpList<int>.Cons(25, FSharpList<int>.Cons(26, FSharpList<int>.Cons(27, FSharpList<int>.Cons(28, FSharpList<int>.Cons(29, FSharpList<int>.Cons(30, FSharpList<int>.Cons(31, FSharpList<int>.Empty))))))))))))))))))))))))))))));
        // Held as a set of 29 characters so CharSetRemover's per-character membership test is a
        // tree lookup.
        var systemChars = new FSharpSet<char>(systemCodes);
        // This check is the innermost step and is always present, because each ComposeIf below
        // returns the previous chain when its flag is off; it runs before any other step for every
        // cell mapped and throws OperationCanceledException once the token is cancelled.
        FSharpFunc<Cell, Cell> cancellation = new CancellationCheck(token);
        // The order of these calls is the order of execution per cell: tags, control characters,
        // tabs, line breaks, U+00FE/U+00FF, leading trim, trailing trim, then space compaction.
        var withoutTags = ComposeIf(action.RemoveXmlHtmlTags, XmlHtmlTagRemover.Instance, cancellation);
        var withoutSystemChars = ComposeIf(action.RemoveSystemCharacters, new CharSetRemover(systemChars), withoutTags);
        // TabsMode holds a single value, so at most one of the three tab steps (remove, compact,
        // replace with spaces) joins the chain.
        var removeTabs = action.TabsMode == SanitizeMode.Remove;
        var tabsRemoved = ComposeIf(removeTabs, new TabRemover(new[] { '\t' }), withoutSystemChars);
        var compactTabs = action.TabsMode == SanitizeMode.RemoveRepeating;
        FSharpFunc<char, bool> predicate = TabCharPredicate.TabCharTest;
        var tabsCompacted = ComposeIf(compactTabs, new RepeatingCharCompactor(predicate), tabsRemoved);
        var replaceTabs = action.TabsMode == SanitizeMode.ReplaceWithSpaces;
        var tabsReplaced = ComposeIf(replaceTabs, new TabsToSpacesReplacer(new[] { '\t' }), tabsCompacted);
        var removeLineBreaks = action.LineBreaksMode == SanitizeMode.Remove;
        // Remove mode drops every '\r' and '\n' individually, so "\r\n", a lone "\n" and a lone
        // "\r" all disappear.
        var lineBreaksRemoved = ComposeIf(removeLineBreaks, new CharRemover(new[] { '\r', '\n' }), tabsReplaced);
        var compactLineBreaks = action.LineBreaksMode == SanitizeMode.RemoveRepeating;
        // In RemoveRepeating mode both this step and the line-feed step below are applied, this one first.
        var newLinesCompacted = ComposeIf(compactLineBreaks, new RepeatingStringRemover("\r\n"), lineBreaksRemoved);
        var compactLineFeeds = action.LineBreaksMode == SanitizeMode.RemoveRepeating;
        // The predicate variable is reassigned here; the tab compactor already captured the tab
        // predicate when it was constructed, so it is unaffected.
        predicate = NewlineCharPredicate.Instance;
        var lineFeedsCompacted = ComposeIf(compactLineFeeds, new RepeatingCharRemover(predicate), newLinesCompacted);
        var replaceLineBreaks = action.LineBreaksMode == SanitizeMode.ReplaceWithSpaces;
        var lineBreaksReplaced = ComposeIf(replaceLineBreaks, new CharsToSpaces(new[] { '\r', '\n' }), lineFeedsCompacted);
        var removeFeFf = action.RemoveAsciiFeFf;
        // Removes U+00FE and U+00FF anywhere in the text, one character at a time, not only as a
        // leading pair.
        var withoutFeFf = ComposeIf(removeFeFf, new SpecialCharRemover(new[] { '\u00FE', '\u00FF' }), lineBreaksReplaced);
        // Trimming follows the replacement steps, so spaces produced from tabs or line breaks at
        // either end are trimmed too.
        var leadingTrimmed = ComposeIf(action.TrimLeadingSpaces, LeadingSpaceTrimmer.Instance, withoutFeFf);
        var trailingTrimmed = ComposeIf(action.TrimTrailingSpaces, TrailingSpaceTrimmer.Instance, leadingTrimmed);
        // Space compaction runs last so it also catches runs created by earlier replacements. For
        // example, "a\r\nb" in ReplaceWithSpaces mode first becomes "a  b".
        var spacesCompacted = ComposeIf(action.RemoveRepeatingSpaces, CompactTextFunction.Instance, trailingTrimmed);
        // One mapper wraps the whole pipeline, and Array.Parallel.Map calls it on several fields
        // concurrently, so every step instance is shared across threads.
        var mapper = new FieldCellMapper(spacesCompacted);
        // With SanitizeAllColumns the mapped array is the whole result and Columns is not read.
        if(action.SanitizeAllColumns)
            return ArrayModule.Parallel.Map<Field, Field>(mapper, fields);
        var columns = action.Columns;
        // Otherwise only the fields TrySelectFields returns for the configured columns are mapped;
        // the action then picks the involved fields from that result, and ReplaceFieldsIn puts
        // them into the full field array that is returned.
        var mapped = ArrayModule.Parallel.Map<Field, Field>(mapper, DatasetModule.TrySelectFields(columns, fields));
        Field[] involved = action.InvolvedFields(mapped);
        return DatasetModule.ReplaceFieldsIn(fields, involved);
    }

    /// <summary>
    /// Matches only '\t'; SanitizeFields uses it for the tab compaction step.
    /// </summary>
    [Serializable]
    internal sealed class TabCharPredicate : FSharpFunc<char, bool>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal TabCharPredicate() : base()
        {
        }

        internal static readonly TabCharPredicate TabCharTest = new TabCharPredicate();

        public override bool Invoke(char c)
        {
            return '\t' == c;
        }
    }

    /// <summary>
    /// Same walk as RemoveChars, but the test is membership in an F# set; SanitizeFields gives it
    /// the control-character set.
    /// </summary>
    [Serializable]
    internal sealed class CharSetRemover : FSharpFunc<Cell, Cell>
    {
        public FSharpSet<char> CharSet;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CharSetRemover(FSharpSet<char> charSet) : base()
        {
            CharSet = charSet;
        }

        public override Cell Invoke(Cell cell)
        {
            if(cell.Tag != Cell.Tags.Text)
                return cell;
            var text = ((Cell.Text) cell).Item;
            if(text.Length <= 0)
                return cell;
            text = ((Cell.Text) cell).Item;
            var builder = new StringBuilder(text.Length);
            int index = 0, last = text.Length - 1, next;
            while(true)
            {
                var current = text[index];
                if (!SetModule.Contains(current, CharSet))
                    builder.Append(current);
                next = index + 1;
                if(index == last) break;
                index = next;
            }
            return Cell.NewText(builder.ToString());
        }
    }

    /// <summary>
    /// Binds ReplaceCharsWithSpace to a character array; SanitizeFields builds it with '\r' and
    /// '\n' for the line-break replace mode, so each of the two becomes its own space.
    /// </summary>
    [Serializable]
    internal sealed class CharsToSpaces : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public char[] Chars;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CharsToSpaces(char[] chars) : base()
        {
            Chars = chars;
        }

        public override Cell Invoke(Cell cell)
        {
            return ReplaceCharsWithSpace(Chars, cell);
        }
    }

    /// <summary>
    /// Applies a cell function to one field, rebuilding its column and keeping the field's name and
    /// meta column.
    /// </summary>
    [Serializable]
    internal sealed class FieldCellMapper : FSharpFunc<Field, Field>
    {
        public FSharpFunc<Cell, Cell> CellMapper;

        [System.Diagnostics.DebuggerNonUserCode]
        internal FieldCellMapper(FSharpFunc<Cell, Cell> cellMapper) : base()
        {
            CellMapper = cellMapper;
        }

        public override Field Invoke(Field field)
        {
            var column = field.Column;
            // A constant column stores one cell for every row, so the function runs once and the
            // original length is kept.
            if(column is ConstantColumn)
            {
                var constant = (ConstantColumn) column;
                var mappedColumn = new ConstantColumn(constant.Length, CellMapper.Invoke(constant.Constant));
                return new Field(field.Name, mappedColumn, field.MetaColumn);
            }
            // Compressed columns are mapped per vocabulary entry, not per row, and the index
            // vector is reused. Distinct entries can become equal after sanitizing (e.g. "a\t" and
            // "a" with tabs removed), so the mapped vocabulary goes through DeduplicateVocabulary
            // together with the vector and flags.
            if(column is CompressedColumn)
            {
                var compressed = (CompressedColumn) column;
                var vocabulary = compressed.Vocabulary;
                if(vocabulary == null) throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                var mappedVocabulary = new Cell[vocabulary.Length];
                for(var index = 0; index < mappedVocabulary.Length; index = index + 1)
                {
                    mappedVocabulary[index] = CellMapper.Invoke(vocabulary[index]);
                }
                var deduplicated = CompressedColumn.DeduplicateVocabulary(mappedVocabulary, compressed.Vector, compressed.HasNothing, compressed.IsVocabularyExact);
                return new Field(field.Name, deduplicated, field.MetaColumn);
            }
            // Any other column kind ends in Helper.systemfail with a message taken from
            // StringLookup.
            return Morph.FSContracts.Helper.systemfail<Field>(StringLookup.LookupString(-1667738804));
        }
    }

    /// <summary>
    /// Wraps FunctionsText.funCompact as the RemoveRepeatingSpaces step; as the last step it sees
    /// the text after every replacement and trim.
    /// </summary>
    [Serializable]
    internal sealed class CompactTextFunction : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal CompactTextFunction() : base()
        {
        }

        internal static readonly CompactTextFunction Instance = new CompactTextFunction();

        public override Cell Invoke(Cell cell)
        {
            return FunctionsText.funCompact(cell);
        }
    }

    /// <summary>
    /// Wraps FunctionsText.removeRepeatingString with a fixed string; SanitizeFields gives it
    /// "\r\n" for the line-break RemoveRepeating mode.
    /// </summary>
    [Serializable]
    internal sealed class RepeatingStringRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string Text;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RepeatingStringRemover(string text) : base()
        {
            Text = text;
        }

        public override Cell Invoke(Cell cell)
        {
            return FunctionsText.removeRepeatingString(Text, cell);
        }
    }

    /// <summary>
    /// Runs Second on the cell and feeds its result to First; ComposeIf depends on this order to
    /// append steps to the end of the chain.
    /// </summary>
    [Serializable]
    internal sealed class ComposedFunction : FSharpFunc<Cell, Cell>
    {
        public FSharpFunc<Cell, Cell> First;
        public FSharpFunc<Cell, Cell> Second;

        [System.Diagnostics.DebuggerNonUserCode]
        internal ComposedFunction(FSharpFunc<Cell, Cell> first, FSharpFunc<Cell, Cell> second) : base()
        {
            First = first; Second = second;
        }

        public override Cell Invoke(Cell cell)
        {
            return First.Invoke(Second.Invoke(cell));
        }
    }

    [Serializable]
    internal sealed class TrailingSpaceTrimmer : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal TrailingSpaceTrimmer() : base()
        {
        }

        internal static readonly TrailingSpaceTrimmer Instance = new TrailingSpaceTrimmer();

        public override Cell Invoke(Cell cell)
        {
            if(cell.Tag != Cell.Tags.Text)
                return cell;
            var text = ((Cell.Text) cell).Item;
            // TrimEnd with an empty array removes all trailing characters for which
            // char.IsWhiteSpace holds, including tabs and line breaks, not only spaces; unlike the
            // character helpers, it rebuilds the cell even for empty text.
            return Cell.NewText(text.TrimEnd(Array.Empty<char>()));
        }
    }

    /// <summary>
    /// Binds a character array to RemoveChars; SanitizeFields builds it with '\r' and '\n' for the
    /// line-break Remove mode.
    /// </summary>
    [Serializable]
    internal sealed class CharRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public char[] Chars;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CharRemover(char[] chars) : base()
        {
            Chars = chars;
        }

        public override Cell Invoke(Cell cell)
        {
            return RemoveChars(Chars, cell);
        }
    }

    /// <summary>
    /// Casts an int code to char to build the control-character set; every code used there is below
    /// 32, so the cast keeps each value.
    /// </summary>
    [Serializable]
    internal sealed class IntToCharConverter : FSharpFunc<int, char>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal IntToCharConverter() : base()
        {
        }

        internal static readonly IntToCharConverter Instance = new IntToCharConverter();

        public override char Invoke(int code)
        {
            return (char) code;
        }
    }

    /// <summary>
    /// Identity step that only checks the token; because the check happens at the start of each
    /// cell's chain, a cell already past it finishes all its steps before cancellation is seen.
    /// </summary>
    [Serializable]
    internal sealed class CancellationCheck : FSharpFunc<Cell, Cell>
    {
        public System.Threading.CancellationToken Token;

        [System.Diagnostics.DebuggerNonUserCode]
        internal CancellationCheck(System.Threading.CancellationToken token) : base()
        {
            Token = token;
        }

        public override Cell Invoke(Cell cell)
        {
            Token.ThrowIfCancellationRequested();
            return cell;
        }
    }

    /// <summary>
    /// Wraps FunctionsText.removeRepeatingChar with a predicate; SanitizeFields gives it the '\n'
    /// predicate, and it runs after the "\r\n" step.
    /// </summary>
    [Serializable]
    internal sealed class RepeatingCharRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<char, bool> Predicate;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RepeatingCharRemover(FSharpFunc<char, bool> predicate) : base()
        {
            Predicate = predicate;
        }

        public override Cell Invoke(Cell cell)
        {
            return FunctionsText.removeRepeatingChar(Predicate, cell);
        }
    }

    /// <summary>
    /// Binds a character array to RemoveChars; SanitizeFields passes only '\t', for the tab Remove
    /// mode.
    /// </summary>
    [Serializable]
    internal sealed class TabRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public char[] Chars;

        [System.Diagnostics.DebuggerNonUserCode]
        internal TabRemover(char[] chars) : base()
        {
            Chars = chars;
        }

        public override Cell Invoke(Cell cell)
        {
            return RemoveChars(Chars, cell);
        }
    }

    /// <summary>
    /// Shared step over RemoveMarkupTags; it runs right after the cancellation check, so tag
    /// contents are gone before any other step sees the text.
    /// </summary>
    [Serializable]
    internal sealed class XmlHtmlTagRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal XmlHtmlTagRemover() : base()
        {
        }

        internal static readonly XmlHtmlTagRemover Instance = new XmlHtmlTagRemover();

        public override Cell Invoke(Cell cell)
        {
            return RemoveMarkupTags(cell);
        }
    }

    /// <summary>
    /// Matches only '\n', not '\r'.
    /// </summary>
    [Serializable]
    internal sealed class NewlineCharPredicate : FSharpFunc<char, bool>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal NewlineCharPredicate() : base()
        {
        }

        internal static readonly NewlineCharPredicate Instance = new NewlineCharPredicate();

        public override bool Invoke(char c)
        {
            return '\n' == c;
        }
    }

    /// <summary>
    /// Makes the same call as RepeatingCharRemover, FunctionsText.removeRepeatingChar with a
    /// predicate; SanitizeFields builds it with the tab predicate.
    /// </summary>
    [Serializable]
    internal sealed class RepeatingCharCompactor : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public FSharpFunc<char, bool> Predicate;

        [System.Diagnostics.DebuggerNonUserCode]
        internal RepeatingCharCompactor(FSharpFunc<char, bool> predicate) : base()
        {
            Predicate = predicate;
        }

        public override Cell Invoke(Cell cell)
        {
            return FunctionsText.removeRepeatingChar(Predicate, cell);
        }
    }

    /// <summary>
    /// Binds a character array to RemoveChars; SanitizeFields uses it for U+00FE and U+00FF.
    /// </summary>
    [Serializable]
    internal sealed class SpecialCharRemover : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public char[] Chars;

        [System.Diagnostics.DebuggerNonUserCode]
        internal SpecialCharRemover(char[] chars) : base()
        {
            Chars = chars;
        }

        public override Cell Invoke(Cell cell)
        {
            return RemoveChars(Chars, cell);
        }
    }

    /// <summary>
    /// Binds ReplaceCharsWithSpace to a character array; with '\t' each tab becomes exactly one
    /// space, with no alignment to tab stops.
    /// </summary>
    [Serializable]
    internal sealed class TabsToSpacesReplacer : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public char[] Chars;

        [System.Diagnostics.DebuggerNonUserCode]
        internal TabsToSpacesReplacer(char[] chars) : base()
        {
            Chars = chars;
        }

        public override Cell Invoke(Cell cell)
        {
            return ReplaceCharsWithSpace(Chars, cell);
        }
    }

    [Serializable]
    internal sealed class LeadingSpaceTrimmer : FSharpFunc<Cell, Cell>
    {
        [System.Diagnostics.DebuggerNonUserCode]
        internal LeadingSpaceTrimmer() : base()
        {
        }

        internal static readonly LeadingSpaceTrimmer Instance = new LeadingSpaceTrimmer();

        public override Cell Invoke(Cell cell)
        {
            if(cell.Tag != Cell.Tags.Text)
                return cell;
            var text = ((Cell.Text) cell).Item;
            // TrimStart with an empty array strips all leading whitespace as char.IsWhiteSpace
            // defines it, not only spaces.
            return Cell.NewText(text.TrimStart(Array.Empty<char>()));
        }
    }
}
