/*
 * Implements the text functions of an expression evaluator. Each public fun* method takes Cell
 * arguments, reads their text through Shared.CellText or by matching the Text case, and returns a
 * new Cell holding text, a number, a boolean, Nothing or an error message; the argument checks
 * shown end in an error cell rather than an exception. Integer arguments come from Number cells
 * through Shared.ToOptionalInt, whose None result sends the call to the error path. The
 * occurrence-based functions share FindOccurrenceIndex and findAllOccurrences, where a positive n
 * counts from the start and a negative n from the end. The set functions treat a text as
 * separator-delimited tags that are split, trimmed, stripped of blanks and deduplicated, with the
 * small FSharpFunc subclasses at the end serving as the predicates and callbacks handed to the F#
 * array helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Utils;
using Morph.DataServices.Expressions.Library.Evaluation;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    public static partial class FunctionsText
    {
        /// <summary>
        /// Counts UTF-16 code units of the cell's text, so a character outside the Basic
        /// Multilingual Plane counts as 2; the int length is widened to decimal for the Number
        /// cell.
        /// </summary>
        public static Cell funLen(Cell _arg1) => Cell.NewNumber(Convert.ToDecimal(Shared.CellText(_arg1).Length));

        /// <summary>
        /// Keeps the first n characters of the text. n must be a Number cell that ToOptionalInt
        /// turns into an int of at least 0; anything else gives the error cell. A count past the
        /// end is clamped, so "abc" with 10 gives "abc", and n = 0 gives an empty text.
        /// </summary>
        public static Cell funLeft(Cell _arg1_0, Cell _arg1_1)
        {
            // Stays null until the Number case is matched; null is how F# represents None, the
            // case tested below.
            FSharpOption<int> FSharpOpt_int_ = null;
            if (_arg1_1.IsNumber)
            {
                var FullNumber = (Cell.Number)_arg1_1;
                FSharpOpt_int_ = Shared.ToOptionalInt(FullNumber.Item);
                if (FSharpOpt_int_ != null)
                {
                    if (FSharpOpt_int_.Value >= 0)
                    {
                        var clean = Shared.CellText(_arg1_0);
                        var num = FSharpOpt_int_.Value;
                        var str = clean;
                        var startIndex = 0;
                        var length = clean.Length;
                        // Clamps the count to the text length so Substring never runs past the
                        // end: "hello" with n = 3 gives length2 = 3, with n = 9 gives 5.
                        var length2 = (num < length) ? num : length;

                        return Cell.NewText(str.Substring(startIndex, length2));
                    }
                }
            }
            // Reached for a non-number, a None from ToOptionalInt, or a negative count; zero
            // passes the checks above.
            return Cell.NewError("The numbers of letters being displayed is wrong, it only takes positive numbers.");
        }

        /// <summary>
        /// Keeps the last n characters, with the same argument rules and error message as funLeft.
        /// </summary>
        public static Cell funRight(Cell _arg1_0, Cell _arg1_1)
        {
            FSharpOption<int> FSharpOpt_int_ = null;
            if (_arg1_1.IsNumber)
            {
                var FullNumber = (Cell.Number)_arg1_1;
                FSharpOpt_int_ = Shared.ToOptionalInt(FullNumber.Item);
                if (FSharpOpt_int_ != null)
                {
                    if (FSharpOpt_int_.Value >= 0)
                    {
                        int num = FSharpOpt_int_.Value;
                        var clean = Shared.CellText(_arg1_0);
                        var str = clean;
                        // The start index is the length minus n, floored at 0: "hello" with n = 2
                        // gives num2 = 3 and "lo"; with n = 9, num2 = -4 becomes 0 and the whole
                        // text is returned.
                        var num2 = clean.Length - num;
                        var length = (0 < num2) ? num2 : 0;

                        return Cell.NewText(str.Substring(length));
                    }
                }
            }
            return Cell.NewError("The numbers of letters being displayed is wrong, it only takes positive numbers.");
        }

        /// <summary>
        /// Invariant casing makes the result independent of the current thread culture, so
        /// culture-specific mappings such as the Turkish dotted and dotless i do not apply.
        /// </summary>
        public static Cell funLower(Cell _arg1) => Cell.NewText(Shared.CellText(_arg1).ToLowerInvariant());

        public static Cell funUpper(Cell _arg1) => Cell.NewText(Shared.CellText(_arg1).ToUpperInvariant());

        /// <summary>
        /// Trim with no arguments removes all leading and trailing Unicode white space.
        /// </summary>
        public static Cell funTrim(Cell _arg1) => Cell.NewText(Shared.CellText(_arg1).Trim());

        /// <summary>
        /// An empty char array makes TrimStart remove white space, the same as calling it with no
        /// arguments.
        /// </summary>
        public static Cell funTrimStart(Cell _arg1) => Cell.NewText(Shared.CellText(_arg1).TrimStart(Array.Empty<char>()));

        /// <summary>
        /// As with TrimStart, an empty char array means white space is trimmed, here only from the
        /// end.
        /// </summary>
        public static Cell funTrimEnd(Cell _arg1) => Cell.NewText(Shared.CellText(_arg1).TrimEnd(Array.Empty<char>()));

        /// <summary>
        /// Extracts count characters starting at a 1-based position. Both numbers must convert to
        /// ints, the start must be at least 1 and the count at least 0; anything else gives the
        /// error cell. A start past the end gives an empty text rather than an error.
        /// </summary>
        public static Cell funMid(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            FSharpOption<int> FSharpOpt_int_ = null;
            if (_arg1_1.IsNumber)
            {
                var FullNumber = (Cell.Number)_arg1_1;
                FSharpOpt_int_ = Shared.ToOptionalInt(FullNumber.Item);
                if (FSharpOpt_int_ != null)
                {
                    if (_arg1_2.IsNumber)
                    {
                        var FullNumber2 = (Cell.Number)_arg1_2;
                        var FSharpOpt_int_Value = Shared.ToOptionalInt(FullNumber2.Item);
                        if (FSharpOpt_int_Value != null)
                        {
                            var startPosition = FSharpOpt_int_.Value;
                            var count = FSharpOpt_int_Value.Value;
                            if (startPosition >= 1 && count >= 0)
                            {
                                var clean2 = Shared.CellText(_arg1_0);
                                var num = FSharpOpt_int_.Value;
                                var num2 = FSharpOpt_int_Value.Value;
                                var str = clean2;
                                // num5 is the 0-based start clamped to the text length, so
                                // Substring's start always lies within 0..Length.
                                var num3 = num - 1;
                                var num4 = clean2.Length;
                                var num5 = ((num3 < num4) ? num3 : num4);
                                var num6 = clean2.Length;
                                var length = clean2.Length;
                                // num7 repeats the same clamp as num5, and length2 is how many
                                // characters remain from that clamped start.
                                var num7 = num - 1;
                                num7 = ((length < num7) ? length : num7);
                                var length2 = num6 - num7;
                                // Trace: "hello", start 2, count 3 gives num5 = 1, length2 = 4 and
                                // Substring(1, 3) = "ell"; start 9 gives num5 = 5, length2 = 0 and
                                // an empty text.
                                return Cell.NewText(str.Substring(num5, (num2 < length2) ? num2 : length2));
                            }
                        }
                    }
                }
            }
            // Reached for a non-number or non-int argument, a start below 1 or a negative count;
            // the text is not read on these paths.
            return Cell.NewError("The starting index must be at least 1 and the numbers of processed characters must be at least 0");
        }

        /// <summary>
        /// Returns the 0-based index of the nth match of target, scanning forward from startIndex,
        /// or -1 when there are fewer matches. Each pass consumes one match and resumes just after
        /// it, so matches do not overlap: in "aaaa" the second "aa" is at 2, not 1. nth is expected
        /// to be at least 1, which FindOccurrenceIndex provides.
        /// </summary>
        internal static int IndexOfNthOccurrence(int startIndex, string text, string target, int nth)
        {
            while (true)
            {
                var x = text.IndexOf(target, startIndex);
                // x2 is how many matches are still needed after this one, and num the first index
                // after this match.
                var x2 = nth - 1;
                var num = x + target.Length;
                // Stops on a miss or when this is the wanted match; a miss returns -1 whatever
                // count was left.
                if (x == -1 || x2 == 0)
                {
                    return x;
                }
                // A match that ends the text leaves nothing more to search. Trace for "a,b,c",
                // ",", nth 2: the first pass finds x = 1 with x2 = 1 and num = 2; the second pass
                // starts at 2, finds x = 3 with x2 = 0 and returns 3.
                if (num >= text.Length)
                {
                    return -1;
                }

                nth = x2;
                startIndex = num;
            }
        }

        /// <summary>
        /// Backward counterpart of IndexOfNthOccurrence: target is the text searched and str the
        /// text looked for, and nth is negative, -1 meaning the last match. Each pass adds 1 to nth
        /// and returns when it reaches 0, so nth = -2 returns the second match from the end, and a
        /// miss returns -1.
        /// </summary>
        internal static int LastIndexOfNthOccurrence(int index, string target, string str, int nth)
        {
            while (true)
            {
                var x = target.LastIndexOf(str, index);
                var x2 = nth + 1;
                // The next backward search starts at x - 1, so any further match found lies wholly
                // before this one and matches do not overlap.
                var num = x - 1;
                if (x == -1 || x2 == 0)
                {
                    return x;
                }
                // A match at index 0 leaves nothing before it to search.
                if (num < 0)
                {
                    return -1;
                }

                nth = x2;
                index = num;
            }
        }

        /// <summary>
        /// Dispatches on the sign of nth: positive counts from the start of text, anything else
        /// from the end. The callers here reject nth = 0 before calling, so the backward branch
        /// sees negative values. The backward search begins at text.Length so that a match ending
        /// at the last character is found.
        /// </summary>
        internal static int FindOccurrenceIndex(string text, string target, int nth)
        {
            if (nth > 0)
            {
                return IndexOfNthOccurrence(0, text, target, nth);
            }
            return LastIndexOfNthOccurrence(text.Length, text, target, nth);
        }

        /// <summary>
        /// Returns the 1-based position of the nth occurrence of the second text in the first, or 0
        /// when it is missing, because the -1 from the search plus 1 is 0. n must be a non-zero
        /// int; a negative n counts from the end. Example: "a,b,c" with "," gives 2 for n = 1, 4
        /// for n = 2 and 4 for n = -1.
        /// </summary>
        public static Cell funFind(Cell _arg1, Cell _arg2, Cell n)
        {
            string target = Shared.CellText(_arg2);
            if (n.IsNumber)
            {
                var text = Shared.CellText(_arg1);
                var value = (Cell.Number)n;
                var FSharpOpt_int_ = Shared.ToOptionalInt(value.Item);
                if (FSharpOpt_int_ != null && FSharpOpt_int_.Value != 0)
                {
                    var nth = FSharpOpt_int_.Value;
                    // An empty target counts as found at once: forward searches report position 1,
                    // backward ones report text.Length, and an empty text reports 1 for either
                    // sign.
                    var num = (target.Length == 0 ? ((nth <= 0 && text.Length != 0) ? text.Length : 1) : (FindOccurrenceIndex(text, target, nth) + 1));
                    return Cell.NewNumber(Convert.ToDecimal(num));
                }
            }
            // Reached when n is zero, not a Number cell, or a number ToOptionalInt cannot turn
            // into an int.
            return Cell.NewError("Nth occurrence argument must be a valid non-zero integer");
        }

        /// <summary>
        /// Ordinal, case-sensitive substring test; an empty second text is contained in every text,
        /// so it yields true.
        /// </summary>
        public static Cell funContains(Cell _arg1, Cell _arg2)
        {
            string value = Shared.CellText(_arg1);
            string value2 = Shared.CellText(_arg2);
            return Cell.NewBoolean(value.Contains(value2));
        }

        /// <summary>
        /// Replaces every non-overlapping occurrence of the second text with the third, scanning
        /// left to right; the comparison is ordinal. String.Replace throws on an empty old value,
        /// so that case is routed around it.
        /// </summary>
        public static Cell funReplace(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            string value = Shared.CellText(_arg1_0);
            string value2 = Shared.CellText(_arg1_1);
            string value3 = Shared.CellText(_arg1_2);
            if (value2.Length > 0)
            {
                var text = value;
                var newValue = value3;
                var oldValue = value2;
                return Cell.NewText(text.Replace(oldValue, newValue));
            }
            // The first argument is returned as the Cell it was, so a Number cell stays a Number
            // instead of becoming text.
            return _arg1_0;
        }

        /// <summary>
        /// Deletes count characters from a 1-based start position. Both must convert to ints, with
        /// the start at least 1 and the count at least 0, else the error cell. A zero count or a
        /// start beyond the text returns the input cell itself; starting at position 1 with a count
        /// larger than the text returns Nothing.
        /// </summary>
        public static Cell funRemove(Cell textCell, Cell startCell, Cell countCell)
        {
            if (startCell.IsNumber)
            {
                var value1 = (Cell.Number)startCell;
                var fSharpOpt_int_ = Shared.ToOptionalInt(value1.Item);
                if (fSharpOpt_int_ != null)
                {
                    if (countCell.IsNumber)
                    {
                        var value2 = (Cell.Number)countCell;
                        var fSharpOpt_int_2 = Shared.ToOptionalInt(value2.Item);
                        if (fSharpOpt_int_2 != null)
                        {
                            var num5 = fSharpOpt_int_.Value;
                            var num6 = fSharpOpt_int_2.Value;
                            if (num5 >= 1 && num6 >= 0)
                            {
                                var text = Shared.CellText(textCell);
                                if (num6 == 0 || num5 - 1 >= text.Length)
                                {
                                    return textCell;
                                }
                                // Only a count strictly greater than the length gives Nothing:
                                // with "abc", start 1 and count 3 falls through and yields an
                                // empty text, while count 4 yields Nothing.
                                if (num5 == 1 && num6 > text.Length)
                                {
                                    return Cell.Nothing;
                                }
                                var str = text;
                                var startIndex = num5 - 1;
                                // num is what remains from the start, and the count is clamped to
                                // it: "hello", start 4, count 10 gives num = 2, removes "lo" and
                                // leaves "hel".
                                var num = text.Length - (num5 - 1);
                                var count = (num6 < num) ? num6 : num;
                                return Cell.NewText(str.Remove(startIndex, count));
                            }
                        }
                    }
                }
            }
            return Cell.NewError("the starting position and the number of letters must be above 1");
        }

        /// <summary>
        /// Trailing white space on both texts is ignored, so "abc  " ends with "c ".
        /// EndsWith(string) without a comparison argument is culture-sensitive, so the result can
        /// depend on the current culture; an empty suffix matches any text.
        /// </summary>
        public static Cell funEndsWith(Cell _arg1, Cell _arg2)
        {
            string value = Shared.CellText(_arg1);
            string value2 = Shared.CellText(_arg2);
            return Cell.NewBoolean(value.TrimEnd(Array.Empty<char>()).EndsWith(value2.TrimEnd(Array.Empty<char>())));
        }

        /// <summary>
        /// Mirror of funEndsWith: leading white space on both texts is ignored before the
        /// culture-sensitive StartsWith, so "  abc" starts with " a", and an empty prefix matches
        /// any text.
        /// </summary>
        public static Cell funStartsWith(Cell _arg1, Cell _arg2)
        {
            string value = Shared.CellText(_arg1);
            string value2 = Shared.CellText(_arg2);
            return Cell.NewBoolean(value.TrimStart(Array.Empty<char>()).StartsWith(value2.TrimStart(Array.Empty<char>())));
        }

        /// <summary>
        /// Drops the first k characters. k must be an int of at least 0; removing exactly every
        /// character gives an empty text, while asking for more than the text holds gives Nothing.
        /// Example: "hello" with k = 2 gives "llo", k = 5 gives "" and k = 6 gives Nothing.
        /// </summary>
        public static Cell funRemoveStart(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_1.IsNumber)
            {
                var value = (Cell.Number)_arg1_1;
                var fSharpOpt_int_ = Shared.ToOptionalInt(value.Item);
                if (fSharpOpt_int_ != null)
                {
                    var k = fSharpOpt_int_.Value;
                    if (k >= 0)
                    {
                        var cleanedThing = Shared.CellText(_arg1_0);
                        var num = k;
                        var s = cleanedThing;
                        var length = s.Length;
                        if (num == length)
                        {
                            return Cell.NewText("");
                        }
                        if (num > length)
                        {
                            return Cell.Nothing;
                        }
                        var str = s;
                        var startIndex = num;
                        var num2 = length;
                        // Takes the text from index k with the remaining length; k = 0 returns the
                        // whole text.
                        return Cell.NewText(str.Substring(startIndex, num2 - num));
                    }
                }
            }
            return Cell.NewError("The number of characters stripped must be at least 1");
        }

        /// <summary>
        /// Drops the last k characters, with the same rules as funRemoveStart: "hello" with k = 2
        /// gives "hel", k = 5 gives "" and k = 6 gives Nothing.
        /// </summary>
        public static Cell funRemoveEnd(Cell _arg1_0, Cell _arg1_1)
        {
            if (_arg1_1.IsNumber)
            {
                var value = (Cell.Number)_arg1_1;
                var fSharpOpt_int_ = Shared.ToOptionalInt(value.Item);
                if (fSharpOpt_int_ != null)
                {
                    var num = fSharpOpt_int_.Value;
                    if (num >= 0)
                    {
                        var cleanedThing = Shared.CellText(_arg1_0);
                        var num2 = num;
                        var str = cleanedThing;
                        var length = str.Length;
                        if (num2 == length)
                        {
                            return Cell.NewText("");
                        }
                        if (num2 > length)
                        {
                            return Cell.Nothing;
                        }
                        var str2 = str;
                        var startIndex = 0;
                        var num3 = length;
                        // Keeps the first length - k characters.
                        return Cell.NewText(str2.Substring(startIndex, num3 - num2));
                    }
                }
            }
            return Cell.NewError("The number of characters stripped must be at least 1");
        }

        /// <summary>
        /// Returns the text before the nth occurrence of the marker, with n counted from the end
        /// when negative. The marker must be non-empty and n a non-zero int. When the marker is not
        /// found, a positive n returns the whole input cell and a negative n returns Nothing.
        /// </summary>
        public static Cell funKeepBefore(Cell textCell, Cell _arg1, Cell n)
        {
            FSharpOption<int> fSharpOpt_int_ = null;
            var clean = Shared.CellText(_arg1);
            var cleanedThing = Shared.CellText(textCell);
            if (clean.Length > 0)
            {
                if (n.IsNumber)
                {
                    var value = (Cell.Number)n;
                    fSharpOpt_int_ = Shared.ToOptionalInt(value.Item);
                    if (fSharpOpt_int_ != null)
                    {
                        if (fSharpOpt_int_.Value != 0)
                        {
                            int nth = fSharpOpt_int_.Value;
                            int num = FindOccurrenceIndex(cleanedThing, clean, nth);
                            // Switches on num + 1: case 0 is a miss (num = -1), and case 1 a match
                            // at index 0, which leaves nothing before it.
                            switch (num - -1)
                            {
                                case 0:
                                    if (nth > 0)
                                    {
                                        return textCell;
                                    }
                                    return Cell.Nothing;
                                case 1:
                                    return Cell.NewText("");
                                default:
                                    // Example: "a/b/c" with "/" gives "a" for n = 1 and "a/b" for
                                    // n = -1.
                                    return Cell.NewText(cleanedThing.Substring(0, num));
                            }
                        }
                    }
                }
                // Reached when n is zero, not a number or not an int, but only after the marker
                // passed its check, so an empty marker reports the marker error first.
                return Cell.NewError("Nth occurrence argument must be a valid non-zero integer");
            }
            return Cell.NewError("Empty target argument");
        }

        /// <summary>
        /// Returns the text after the nth occurrence of the marker. Its miss handling is the
        /// reverse of funKeepBefore: a positive n that finds nothing returns Nothing, while a
        /// negative n returns the whole input cell. The marker and n rules are the same.
        /// </summary>
        public static Cell funKeepAfter(Cell textCell, Cell _arg1, Cell n)
        {
            var text = Shared.CellText(_arg1);
            var text2 = Shared.CellText(textCell);
            if (text.Length > 0)
            {
                if (n.IsNumber)
                {
                    var value = (Cell.Number)n;
                    var fSharpOpt_int_ = Shared.ToOptionalInt(value.Item);
                    if (fSharpOpt_int_ != null)
                    {
                        if (fSharpOpt_int_.Value != 0)
                        {
                            int nth = fSharpOpt_int_.Value;
                            int num = FindOccurrenceIndex(text2, text, nth);
                            if (num == -1)
                            {
                                if (nth > 0)
                                {
                                    return Cell.Nothing;
                                }
                                return textCell;
                            }
                            // A match that ends the text leaves nothing after it, giving an empty
                            // text rather than Nothing.
                            if (num == text2.Length - text.Length)
                            {
                                return Cell.NewText("");
                            }
                            int num2 = num + text.Length;
                            // Example: "a/b/c" with "/" gives "b/c" for n = 1 and "c" for n = -1.
                            return Cell.NewText(text2.Substring(num2, text2.Length - num2));
                        }
                    }
                }
                return Cell.NewError("Nth occurrence argument must be a valid non-zero integer");
            }
            return Cell.NewError("Empty target argument");
        }

        /// <summary>
        /// Returns the text between the first start marker and the first end marker after it. A
        /// missing start marker makes the content start at 0, and a missing end marker makes it run
        /// to the end of the text; if both are missing, or the content would be empty, the result
        /// is Nothing. Both markers must be non-empty.
        /// </summary>
        public static Cell funKeepBetween(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            var cleanedThing = Shared.CellText(_arg1_0);						// textEx
            var text = Shared.CellText(_arg1_1);								// startMark
            var text2 = Shared.CellText(_arg1_2);								// endMark
            if (text.Length > 0 && text2.Length > 0)
            {
                var str = cleanedThing; var str2 = text2; var value = text;

                var num = str.IndexOf(value);
                // num2 is the first content index: just past the start marker, or 0 when there is
                // none.
                var num2 = num == -1 ? 0 : num + value.Length;
                // The end marker is searched only in the rest after num2; a miss adds -1 to num2,
                // so num3 < num2 flags it.
                var num3 = num2 + str.Substring(num2).IndexOf(str2);
                // num4 is the last content index, inclusive: the character before the end marker,
                // or the last character when the end marker is missing.
                var num4 = (num3 < num2) ? (str.Length - 1) : (num3 - 1);
                // Adjacent markers such as "[]" give num2 > num4 and so Nothing, as does an empty
                // text, where num4 = -1.
                if (num2 > num4 || ((num == -1) && (num3 < num2)))
                {
                    return Cell.Nothing;
                }

                // Trace: "a[bc]d" with "[" and "]" gives num = 1, num2 = 2, num3 = 4, num4 = 3 and
                // Substring(2, 2) = "bc"; "bc]d" with no start marker gives num2 = 0, num4 = 1 and
                // also "bc".
                return Cell.NewText(str.Substring(num2, num4 - num2 + 1));
            }
            return Cell.NewError("Empty mark argument");
        }

        /// <summary>
        /// Lists the non-overlapping start/end marker pairs from left to right as (start marker
        /// index, first content index, end marker index). After a pair the search resumes past its
        /// end marker, and it stops at the first start marker with no end marker after it. Example:
        /// "x[a]y[b]" with "[" and "]" gives (1, 2, 3) and (5, 6, 7). The callers here pass only
        /// non-empty markers.
        /// </summary>
        public static (int, int, int)[] findAllOccurrences(string t, string startMark, string endMark)
        {
            var result = new List<(int, int, int)>();   
            int searchFromIndex = 0;
            bool continueLooping = true;

            while (continueLooping)
            {
                int startIndex = t.IndexOf(startMark, searchFromIndex);
                if (startIndex == -1)
                {
                    continueLooping = false;
                }
                else
                {
                    int startIndex_af = startIndex + startMark.Length;
                    // The end marker is searched only after the start marker, so one marker cannot
                    // serve as both: with "|" for both, "|a|" yields the single pair (0, 1, 2).
                    int endIndex = t.IndexOf(endMark, startIndex_af);
                    if (endIndex == -1)
                    {
                        continueLooping = false;
                    }
                    else
                    {
                        result.Add((startIndex, startIndex_af, endIndex) );
                        searchFromIndex = endIndex + endMark.Length;
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Replaces the content between one start/end marker pair, keeping the markers. The fifth
        /// argument picks the pair: 0 returns the text unchanged, 1 uses a single first-match
        /// search, and any other value is truncated to an int and counts pairs from the start, or
        /// from the end when negative. Empty markers or a non-number selector give the error cell.
        /// </summary>
        public static Cell funReplaceBetween(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2, Cell _arg1_3, Cell _arg1_4)
        {
            var textEx = Shared.CellText(_arg1_0);
            var startMark = Shared.CellText(_arg1_1);
            var replacement = Shared.CellText(_arg1_2);
            var endMark = Shared.CellText(_arg1_3);
            if (_arg1_4.IsNumber)
            {
                var value3 = (Cell.Number)_arg1_4;
                var value2 = value3.Item;
                // value2 is a decimal, so a fraction such as 1.5 matches neither 0 nor 1 and goes
                // to the nth branch, where the cast truncates it to 1.
                if ((startMark.Length > 0 && endMark.Length > 0) && value2 == 0)
                {
                    return Cell.NewText(textEx);
                }
                if ((startMark.Length > 0 && endMark.Length > 0) && value2 == 1)
                {
                    // Single occurrence
                    var str4 = textEx;
                    // Without a start marker contentStart becomes 0; the check below then returns
                    // the text unchanged.
                    var startIndex = str4.IndexOf(startMark);
                    int contentStart;

                    if (startIndex == -1)
                    {
                        contentStart = 0;
                    }
                    else
                    {
                        contentStart = startIndex + startMark.Length;
                    }

                    // Searches for the end marker only after the content start; a miss gives
                    // contentEnd = contentStart - 1.
                    var contentEnd = contentStart + str4.Substring(contentStart).IndexOf(endMark);
                    // Replacement happens only when the start marker exists, does not sit at the
                    // very end of the text, and has an end marker after it.
                    if (!(startIndex < 0 || startIndex == str4.Length - startMark.Length || contentStart > contentEnd))
                    {
                        var prefix = str4.Substring(0, contentStart);

                        string suffix;
                        if (contentEnd < contentStart)
                        {
                            suffix = "";
                        }
                        else
                        {
                            suffix = str4.Substring(contentEnd);
                        }

                        // Example: "x[a]y" with "[", "Z" and "]" gives prefix "x[" and suffix
                        // "]y", so the result is "x[Z]y".
                        return Cell.NewText(prefix + replacement + suffix);
                    }
                    // Any failed condition returns the text in a new Text cell rather than the
                    // input cell.
                    return Cell.NewText(str4);
                }
                if (startMark.Length > 0 && endMark.Length > 0)
                {
                    // Nth occurrence, counted from the end when negative
                    var nth = (int)value2;
                    (int, int, int)[] tuples = findAllOccurrences(textEx, startMark, endMark);

                    // An n beyond the number of pairs, in either direction, leaves the text
                    // unchanged, as does a text with no complete pair.
                    if (tuples.Length == 0 || Math.Abs(nth) > tuples.Length)
                        return Cell.NewText(textEx);

                    // A negative n indexes from the end: with 3 pairs, n = -1 picks index 2 and n
                    // = -3 picks index 0.
                    var index = nth > 0 ? nth - 1 : tuples.Length + nth;
                    var (_, val2, val3) = tuples[index];
                    var stringBuilder = new StringBuilder();
                    // Copies up to the content start, then the replacement, then everything from
                    // the end marker on, so both markers survive.
                    stringBuilder.Append(textEx, 0, val2);
                    stringBuilder.Append(replacement);
                    stringBuilder.Append(textEx, val3, textEx.Length - val3);

                    return Cell.NewText(stringBuilder.ToString());
                }
            }
            // Also reached when the selector is a number but a marker is empty.
            return Cell.NewError("the number must be an valid non-zero integer");
        }

        /// <summary>
        /// Replaces the content of several pairs at once: a positive n takes the first n pairs and
        /// a negative n the last |n|, both capped at the number of pairs. The chosen pair indices
        /// go into a set, and IndexedOccurrenceReplacer walks all pairs, copying the text around
        /// them and swapping in the replacement for the chosen ones. No pairs, or an n that
        /// truncates to 0, returns the text unchanged.
        /// </summary>
        internal static Cell ReplaceBetweenOccurrences(string text, string startMark, decimal nth, string endMark, string replacement, Unit unit)
        {
            var tuples = findAllOccurrences(text, startMark, endMark);
            var num = tuples.Length;
            if (tuples.Length == 0 || (int)nth == 0)
            {
                return Cell.NewText(text);
            }
            var n = (int)nth;
            int first;
            int count;
            if (n >= 0)
            {
                count = (n < num) ? n : num;
                first = 0;
            }
            else
            {
                var absolute = Math.Abs(n);
                count = (absolute < num) ? absolute : num;
                // Example: 3 pairs and n = -2 give count = 2 and first = 1, so pairs 1 and 2 are
                // replaced.
                first = num - count;
            }
            var indicesToReplace = new FSharpSet<int>(Enumerable.Range(first, count));
            var outputBuilder = new StringBuilder();
            // lastIndex is shared with the replacer by reference; after the walk it holds the
            // index of the last end marker, where the tail copy starts.
            var lastIndex = new FSharpRef<int>(0);

            // IterateIndexed calls the replacer once per pair in array order with its 0-based
            // index, which is what the index set is matched against.
            ArrayModule.IterateIndexed<ValueTuple<int, int, int>>(new IndexedOccurrenceReplacer(text, replacement, indicesToReplace, outputBuilder, lastIndex), tuples);

            // Appends the text from the last end marker on, which includes that marker itself.
            if (text.Length - lastIndex.contents > 0)
            {
                outputBuilder.Append(text, lastIndex.contents, text.Length - lastIndex.contents);
            }

            // Trace: "x[a]y[b]" with n = 1 and "Z" selects index 0; pair 0 appends "x[" and "Z",
            // pair 1 appends "]y[" and "b", and the tail adds "]", giving "x[Z]y[b]".
            return Cell.NewText(outputBuilder.ToString());
        }

        /// <summary>
        /// Checks arguments for ReplaceBetweenOccurrences; the cells are text, start marker,
        /// replacement, end marker and count. A count of 0 returns the text unchanged, while empty
        /// markers or a non-number count give the error cell.
        /// </summary>
        public static Cell funReplaceBetweenMany(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2, Cell _arg1_3, Cell _arg1_4)
        {
            var cleanedThing = Shared.CellText(_arg1_0);
            var text = Shared.CellText(_arg1_1);
            var text2 = Shared.CellText(_arg1_2);
            var text3 = Shared.CellText(_arg1_3);
            if (_arg1_4.IsNumber)
            {
                var value = (Cell.Number)_arg1_4;
                var value2 = value.Item;		// value2 = Nth occurrence
                if ((text.Length > 0 && text3.Length > 0) && value2 == 0)
                {
                    return Cell.NewText(cleanedThing);
                }
                if (text.Length > 0 && text3.Length > 0)
                {
                    // Passes the arguments in the order ReplaceBetweenOccurrences expects: text,
                    // start marker, count, end marker, replacement.
                    return ReplaceBetweenOccurrences(cleanedThing, text, value2, text3, text2, null);
                }
            }
            return Cell.NewError("the number must be an valid non-zero integer");
        }

        /// <summary>
        /// Turns a code number into a one-character text. The value must convert to an unsigned int
        /// no larger than 65535, the range of one UTF-16 code unit, so 65 gives "A" and 65536 gives
        /// the error cell.
        /// </summary>
        public static Cell funChar(Cell _arg1)
        {
            if (_arg1.IsNumber)
            {
                var value = (Cell.Number)_arg1;
                var fSharpOpt_uint = Shared.ToOptionalUInt(value.Item);
                if (fSharpOpt_uint != null)
                {
                    if (fSharpOpt_uint.Value <= 65535u)
                    {
                        var num = fSharpOpt_uint.Value;
                        var num2 = Convert.ToChar(num);
                        return Cell.NewText(num2.ToString());
                    }
                }
            }
            return Cell.NewError("Error code must be a valid positive integer code");
        }

        /// <summary>
        /// Collapses each run of a repeated character into one when charFn accepts that character;
        /// runs of rejected characters are kept whole. Non-text cells and texts of length 0 or 1
        /// are returned as given. Example with the white-space predicate: "a   b" becomes "a b",
        /// while "aab" stays "aab".
        /// </summary>
        [CompilationArgumentCounts(new[]
        {
            1,
            1
        })]
        public static Cell removeRepeatingChar(FSharpFunc<char, bool> charFn, Cell _arg1)
        {
            if (_arg1.IsText)
            {
                var value = (Cell.Text)_arg1;
                var item = value.Item;
                if (item.Length > 1)
                {
                    var str = value.Item;
                    var stringBuilder = new StringBuilder(str.Length);
                    var ch = str[0];
                    stringBuilder.Append(ch);
                    for (var i = 1; i < str.Length; i = i + 1)
                    {
                        var ch3 = str[i];
                        // A character is dropped only when it equals the last kept character and
                        // passes charFn; ch tracks the last kept one.
                        if (ch3 != ch || !charFn.Invoke(ch3))
                        {
                            stringBuilder.Append(ch3);
                            ch = ch3;
                        }
                    }
                    return Cell.NewText(stringBuilder.ToString());
                }
            }
            return _arg1;
        }

        /// <summary>
        /// Collapses each run of back-to-back copies of token into one copy. searchFrom is where
        /// the next token search starts, -1 once no more can be found, and copyFrom is the start of
        /// text not yet copied into builder; removeRepeatingString starts both at 0 with an empty
        /// builder. When no run is found the original string is returned and the builder is not
        /// used.
        /// </summary>
        internal static string CollapseRepeats(string text, string token, int searchFrom, int copyFrom, StringBuilder builder)
        {
            while (true)
            {
                var num = ((searchFrom == -1) ? -1 : text.IndexOf(token, searchFrom));
                if (num == -1)
                {
                    break;
                }
                var num2 = num + token.Length;
                // num3 is the index of the next token after this one, or -1 when this one ends the
                // text.
                var num3 = (num2 == text.Length) ? -1 : text.IndexOf(token, num2);
                // A lone token: the search jumps to the next occurrence, which may itself start a
                // run.
                if (num3 != num2)
                {
                    searchFrom = num3;
                    continue;
                }
                // Copies everything up to the second copy in the run, which keeps the first copy.
                var value = text.Substring(copyFrom, num3 - copyFrom);
                builder.Append(value);
                var num4 = num2;
                var num5 = num3;
                // Advances past each further copy that begins exactly where the previous one
                // ended.
                while (num4 == num5)
                {
                    num4 = num5 + token.Length;
                    num5 = ((num4 == text.Length) ? -1 : text.IndexOf(token, num4));
                }
                // The uncopied text now starts after the run; num5 is the next token beyond it, or
                // -1.
                copyFrom = num4;
                searchFrom = num5;
            }
            // copyFrom is still 0 only if no run was found, in which case nothing was appended.
            if (copyFrom == 0)
            {
                return text;
            }
            builder.Append(text, copyFrom, text.Length - copyFrom);
            // Trace for "a--b" with "-": the match at 1 is followed by one at 2, so "a-" is
            // copied, the inner loop ends with num4 = 3, and the tail "b" gives "a-b".
            return builder.ToString();
        }

        /// <summary>
        /// Applies CollapseRepeats to a text cell. A text shorter than two copies of the token
        /// cannot contain a repeat, so it is returned unchanged, as is any non-text cell.
        /// </summary>
        [CompilationArgumentCounts(new[]
        {
            1,
            1
        })]
        public static Cell removeRepeatingString(string lookupStr, Cell _arg1)
        {
            if (_arg1.IsText)
            {
                var value = (Cell.Text)_arg1;
                var item = value.Item;
                if (item.Length >= lookupStr.Length * 2)
                {
                    var text = value.Item;
                    return Cell.NewText(CollapseRepeats(text, lookupStr, 0, 0, new StringBuilder()));
                }
            }
            return _arg1;
        }

        /// <summary>
        /// Collapses runs of one repeated white-space character into a single one, so "a  b" gives
        /// "a b"; a run mixing spaces and tabs such as " \t " is not a run of one character and
        /// stays as it is.
        /// </summary>
        public static Cell funCompact(Cell cell) => removeRepeatingChar(WhitespaceCharPredicate.Instance, cell);

        /// <summary>
        /// Counts non-overlapping occurrences as the length removed by deleting them all, divided
        /// by the length of the searched text. "banana" with "an" gives (6 - 2) / 2 = 2; "aaa" with
        /// "aa" gives (3 - 1) / 2 = 1.
        /// </summary>
        public static Cell funSubstringCount(Cell _arg1_0, Cell _arg1_1)
        {
            var value = Shared.CellText(_arg1_0);
            var value2 = Shared.CellText(_arg1_1);
            if (value2.Length > 0)
            {
                var str = value;
                var substring = value2;
                var item0 = (str.Length - str.Replace(substring, "").Length) / substring.Length;
                return Cell.NewNumber(Convert.ToDecimal(item0));
            }
            // An empty search text is refused, since Replace would throw on it and the division
            // would be by zero.
            return Cell.NewError("Error you can't count an empty string");
        }

        /// <summary>
        /// Left-pads the text to a total width with one pad character. The width must be an int of
        /// at least 0 and the pad text exactly one character, else the error cell. A width at or
        /// below the current length returns the text unchanged; "7" padded to 3 with "0" gives
        /// "007".
        /// </summary>
        public static Cell funPadStart(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            FSharpOption<int> fSharpOpt_int_ = null;
            var char_str = Shared.CellText(_arg1_1);
            var str = Shared.CellText(_arg1_0);
            if (_arg1_2.IsNumber)
            {
                var fullNumber = (Cell.Number)_arg1_2;
                fSharpOpt_int_ = Shared.ToOptionalInt(fullNumber.Item);
                if (fSharpOpt_int_ != null && fSharpOpt_int_.Value >= 0 && char_str.Length == 1)
                {
                    return Cell.NewText(str.PadLeft(fSharpOpt_int_.Value, char_str[0]));
                }
            }
            return Cell.NewError("Wrong number of characters specified");
        }

        /// <summary>
        /// Right-pads the first text to the width in the third cell with the single character of
        /// the second cell, under the same checks as funPadStart: "7" padded to 3 with "0" gives
        /// "700".
        /// </summary>
        public static Cell funPadEnd(Cell _arg1_0, Cell _arg1_1, Cell _arg1_2)
        {
            if (_arg1_2.IsNumber)
            {
                var fullNumber = (Cell.Number)_arg1_2;
                var fSharpOpt_Int = Shared.ToOptionalInt(fullNumber.Item);
                var input = Shared.CellText(_arg1_1);
                var clean = Shared.CellText(_arg1_0);
                if (fSharpOpt_Int != null && fSharpOpt_Int.Value >= 0 && input.Length == 1)
                {
                    return Cell.NewText(clean.PadRight(fSharpOpt_Int.Value, input[0]));
                }
            }
            return Cell.NewError("Wrong number of characters specified");
        }

        /// <summary>
        /// Deletes every ordinal occurrence of the second text from the first; if either text is
        /// empty the first cell is returned as given.
        /// </summary>
        public static Cell funRemoveText(Cell _arg1_0, Cell _arg1_1)
        {
            var text = Shared.CellText(_arg1_0);
            var text2 = Shared.CellText(_arg1_1);
            if (text.Length > 0 && text2.Length > 0)
            {
                return Cell.NewText(text.Replace(text2, ""));
            }
            return _arg1_0;
        }

        /// <summary>
        /// Drops every character that appears anywhere in the second text, treating that text as a
        /// set of characters, one UTF-16 code unit at a time. "hello" with "lo" gives "he". An
        /// empty text or an empty set returns the first cell unchanged.
        /// </summary>
        public static Cell funRemoveChars(Cell _arg1_0, Cell _arg1_1)
        {
            var clean = Shared.CellText(_arg1_0);
            var chars = Shared.CellText(_arg1_1);
            if (clean.Length > 0 && chars.Length > 0)
            {
                var str = clean;
                var chars2 = chars;
                var stringBuilder = new StringBuilder();
                for (var i = 0; i < str.Length; i = i + 1)
                {
                    var item = str.Substring(i, 1);
                    // string.Contains on a one-character string is an ordinal test, so "L" in the
                    // set does not remove "l".
                    if (!chars2.Contains(item))
                    {
                        stringBuilder.Append(item);
                    }
                }
                return Cell.NewText(stringBuilder.ToString());
            }
            return _arg1_0;
        }

        /// <summary>
        /// Keeps only the characters found in the second text, in their original order; "hello"
        /// with "lo" gives "llo". Matching is per UTF-16 code unit and case-sensitive.
        /// </summary>
        public static Cell funKeepChars(Cell _arg1_0, Cell _arg1_1)
        {
            var clean = Shared.CellText(_arg1_0);
            var clean2 = Shared.CellText(_arg1_1);
            if (clean.Length > 0 && clean2.Length > 0)
            {
                var str = clean;
                var chars = clean2;
                var stringBuilder = new StringBuilder();
                for (var i = 0; i < str.Length; i = i + 1)
                {
                    var item = str.Substring(i, 1);
                    if (chars.Contains(item))
                    {
                        stringBuilder.Append(item);
                    }
                }
                return Cell.NewText(stringBuilder.ToString());
            }
            // Checked after the main branch, so an empty character set gives Nothing for any text,
            // including an empty one, while an empty text with a non-empty set returns the first
            // cell.
            if (clean2.Length == 0)
            {
                return Cell.Nothing;
            }
            return _arg1_0;
        }

        /// <summary>
        /// Compares the texts of both cells with EditDistance.DamerauLevenshtein and returns its
        /// int result as a Number; 100 is passed as its third argument as it stands.
        /// </summary>
        public static Cell funDistance(Cell _arg1_0, Cell _arg1_1)
        {
            var a = Shared.CellText(_arg1_0);
            var b = Shared.CellText(_arg1_1);
            var num = EditDistance.DamerauLevenshtein(a, b, 100);
            return Cell.NewNumber(Convert.ToDecimal(num));
        }

        /// <summary>
        /// Parses with invariant culture and NumberStyles.Float. '.' is the decimal point, and a
        /// sign, an exponent and surrounding whitespace are allowed, but thousands separators are
        /// not. "1.5e3" gives 1500. A text that is no number gives an error cell holding that text
        /// (the format had two holes for the one text it is given; the first part stands nowhere).
        /// </summary>
        public static Cell funParseFloat(Cell _arg1)
        {
            var str = Shared.CellText(_arg1);
            // Parsing into decimal also fails for values beyond decimal's range of about ±7.9e28,
            // so "1e30" gives the error cell too.
            if (decimal.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out var num))
            {
                return Cell.NewNumber(num);
            }
            return Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s")).Invoke(str));
        }

        /// <summary>
        /// Uses invariant TextInfo.ToTitleCase, which capitalises the first letter of each word and
        /// lowercases the rest but leaves words written wholly in capitals as they are, so "hello
        /// WORLD" gives "Hello WORLD".
        /// </summary>
        public static Cell funProper(Cell _arg1) => Cell.NewText(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Shared.CellText(_arg1)));

        /// <summary>
        /// Passes non-empty text through Sanitizer.sanitizeString; non-text cells and empty texts
        /// are returned as given.
        /// </summary>
        public static Cell funSanitize(Cell cell)
        {
            if (cell.IsText)
            {
                var value = (Cell.Text)cell;
                var item = value.Item;
                if (item.Length > 0)
                {
                    var item2 = value.Item;

                    return Cell.NewText(Sanitizer.sanitizeString(item2));
                }
            }
            return cell;
        }

        /// <summary>
        /// Removes the first and last character, so "\"ab\"" gives "ab"; what those characters are
        /// is not checked. A two-character text gives Nothing, while shorter texts and non-text
        /// cells are returned as given.
        /// </summary>
        public static Cell funStrip(Cell _arg1)
        {
            if (_arg1.IsText)
            {
                var value = (Cell.Text)_arg1;
                var item = value.Item;
                if (item.Length > 2)
                {
                    var str = value.Item;
                    var startIndex = 1;
                    var item2 = value.Item;
                    var length = item2.Length - 2;
                    return Cell.NewText(str.Substring(startIndex, length));
                }
                item = value.Item;
                if (item.Length == 2)
                {
                    return Cell.Nothing;
                }
            }
            return _arg1;
        }

        /// <summary>
        /// Returns the numeric code of the first character. The character is encoded as UTF-8 only
        /// to decide its range: one byte means U+0000 to U+007F and the byte is the code, two bytes
        /// mean U+0080 to U+07FF and the UTF-16 value is returned, and characters needing more
        /// bytes give the error cell. "A" gives 65 and "é" gives 233.
        /// </summary>
        public static Cell funCode(Cell _arg1)
        {
            if (_arg1.IsText)
            {
                var value = (Cell.Text)_arg1;
                var item = value.Item;
                if (item.Length > 0)
                {
                    var item2 = value.Item;
                    // Substring(0, 1) takes one UTF-16 code unit, so for a surrogate pair only the
                    // high surrogate is encoded; Encoding.UTF8 replaces a lone surrogate with
                    // U+FFFD, three bytes, so it lands in the error case.
                    var str = item2.Substring(0, 1);
                    var bytes = Encoding.UTF8.GetBytes(str);
                    switch (bytes.Length)
                    {
                        case 1:
                            {
                                var num = bytes[0];
                                return Cell.NewNumber(Convert.ToDecimal(num));
                            }
                        case 2:
                            {
                                var c = item2[0];
                                var num2 = c;
                                return Cell.NewNumber(Convert.ToDecimal((ushort)num2));
                            }
                        default:
                            return Cell.NewError("ASCII code error");
                    }
                }
                // Empty texts and non-text cells both give the same message.
                item = value.Item;
                if (item.Length == 0)
                {
                    return Cell.NewError("Attempted to get ASCII code of nonexistent text");
                }
            }
            return Cell.NewError("Attempted to get ASCII code of nonexistent text");
        }

        /// <summary>
        /// Bounds every match and replace below; when it expires the regex engine throws
        /// RegexMatchTimeoutException, which each function turns into an error cell.
        /// </summary>
        private static readonly TimeSpan RegexMatchTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// True when the pattern matches anywhere in the text; IsMatch is unanchored unless the
        /// pattern uses anchors such as ^ and $. The pattern is checked first: a non-text pattern
        /// gives the type error and an empty one the pattern error, and only then must the text be
        /// a Text cell.
        /// </summary>
        public static Cell funIsRegexMatch(Cell textCell, Cell patternCell)
        {
            if (patternCell.IsText)
            {
                var val = (Cell.Text)patternCell;
                var val2 = val.Item;
                if (!string.Equals(val2, string.Empty))
                {
                    if (textCell.IsText)
                    {
                        var val3 = (Cell.Text)textCell;
                        var val4 = val3.Item;
                        // A new Regex is built per call with default options, so matching is
                        // case-sensitive and "." does not match a newline.
                        var regex = new Regex(val2, RegexOptions.None, RegexMatchTimeout);
                        try
                        {
                            return Cell.NewBoolean(regex.IsMatch(val4));
                        }
                        catch (RegexMatchTimeoutException)
                        {
                            return Cell.NewError("Failed to process regex pattern.");
                        }
                    }
                    else
                    {
                        return Cell.NewError("IS_REGEX_MATCH should only handle texts.");
                    }
                }
                else
                {
                    return Cell.NewError("Failed to process regex pattern.");
                }
            }
            else
            {
                return Cell.NewError("IS_REGEX_MATCH should only handle texts.");
            }
        }

        /// <summary>
        /// Returns the text of the first match, or Nothing when there is none, with the same
        /// argument checks as funIsRegexMatch.
        /// </summary>
        public static Cell funRegexMatch(Cell textCell, Cell patternCell)
        {
            if (patternCell.IsText)
            {
                var val = (Cell.Text)patternCell;
                var val2 = val.Item;
                if (!string.Equals(val2, string.Empty))
                {
                    if (textCell.IsText)
                    {
                        var val3 = (Cell.Text)textCell;
                        var val4 = val3.Item;
                        var regex = new Regex(val2, RegexOptions.None, RegexMatchTimeout);
                        Match match;
                        try
                        {
                            match = regex.Match(val4);
                        }
                        catch (RegexMatchTimeoutException)
                        {
                            return Cell.NewError("Failed to process regex pattern.");
                        }
                        // Success is also true for a zero-length match, so "a*" on "b" yields an
                        // empty text rather than Nothing.
                        if (match.Success)
                        {
                            return Cell.NewText(match.Value);
                        }
                        else
                        {
                            return Cell.Nothing;
                        }
                    }
                    else
                    {
                        return Cell.NewError("REGEX_MATCH should only handle texts.");
                    }
                }
                else
                {
                    return Cell.NewError("Failed to process regex pattern.");
                }
            }
            else
            {
                return Cell.NewError("REGEX_MATCH should only handle texts.");
            }
        }

        /// <summary>
        /// Replaces every match in the searched text with the replacement text. The replacement
        /// follows .NET substitution syntax, so "$1" inserts the first group and "$$" a literal
        /// dollar sign. The pattern is checked first, then both other cells must be Text.
        /// </summary>
        public static Cell funRegexReplace(Cell searchedCell, Cell replacedCell, Cell patternCell)
        {
            if (patternCell.IsText)
            {
                var val = (Cell.Text)patternCell;
                var val2 = val.Item;
                if (!string.Equals(val2, string.Empty))
                {
                    if (searchedCell.IsText)
                    {
                        var val3 = (Cell.Text)searchedCell;
                        if (replacedCell.IsText)
                        {
                            var val4 = (Cell.Text)replacedCell;
                            var val5 = val3.Item;
                            var val6 = val4.Item;
                            var regex = new Regex(val2, RegexOptions.None, RegexMatchTimeout);
                            try
                            {
                                return Cell.NewText(regex.Replace(val5, val6));
                            }
                            catch (RegexMatchTimeoutException)
                            {
                                return Cell.NewError("Failed to process regex pattern.");
                            }
                        }
                    }
                    // Reached when either the searched cell or the replacement cell is not text.
                    return Cell.NewError("REGEX_REPLACE should only handle texts.");
                }
                else
                {
                    return Cell.NewError("Failed to process regex pattern.");
                }
            }
            else
            {
                return Cell.NewError("REGEX_REPLACE should only handle texts.");
            }
        }

        /// <summary>
        /// Returns a text made of one double-quote character.
        /// </summary>
        public static Cell funQuote() => Cell.NewText("\"");

        /// <summary>
        /// Environment.NewLine is "\r\n" on Windows and "\n" elsewhere, so the result depends on
        /// the host platform.
        /// </summary>
        public static Cell funLinebreak() => Cell.NewText(Environment.NewLine);

        /// <summary>
        /// Builds an email pattern whose part before "@" allows letters, digits and ._%+-, and
        /// which accepts white space around "@" and inside the domain, an optional "&lt;" before
        /// "@" and an optional "&gt;" at the end. Group 1 spans the whole match and group 2 the
        /// part before "@".
        /// </summary>
        [DebuggerNonUserCode]
        internal static string GetEmailPattern() => "(([A-Z0-9a-z._%+-]+)(\\s+<)?\\s*@" +
            "(\\s*[A-Z-0-9a-z.-][\\s]*)+\\.(\\s*" +
            "[A-Z0-9a-z-][\\s]*)+(>)?)";

        public static Regex emailRegex => SharedState.EmailRegex;

        /// <summary>
        /// Counts as an email when Match finds a non-empty match; a failed Match has Length 0.
        /// Whether the whole string must be an address depends on how the shared pattern is
        /// anchored.
        /// </summary>
        public static bool isStrAnEmail(string str) => emailRegex.Match(str).Length > 0;

        /// <summary>
        /// Non-text cells give false rather than an error; &amp;&amp; keeps the cast from running
        /// for them.
        /// </summary>
        public static Cell funIsEmail(Cell input) =>
            Cell.NewBoolean(input.IsText && emailRegex.Match(((Cell.Text)input).Item).Length > 0);

        internal static bool IsWebAddress(string address)
        {
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                if (string.Equals(uri.Scheme, Uri.UriSchemeHttp) || string.Equals(uri.Scheme, Uri.UriSchemeHttps))
                {
                    return true;
                }
                return string.Equals(uri.Scheme, Uri.UriSchemeFtp);
            }
            return false;
        }

        public static Cell funIsUrl(Cell input) =>
            Cell.NewBoolean(input.IsText && IsWebAddress(((Cell.Text)input).Item));

        /// <summary>
        /// Counts words in one pass without allocating. A word starts at a character that is not
        /// white space, not in wordSeparators and not one of the listed symbols; white space or a
        /// separator ends it. The listed symbols neither start nor end a word, so "a-b" is one word
        /// and " # x" is one word, unless '-' is a separator, which makes "a-b" two.
        /// </summary>
        [CompilationArgumentCounts(new[]
        {
            1,
            1
        })]
        public static int countWordsNoAlloc(string str, char[] wordSeparators)
        {
            var num = 0;
            // flag is true while inside a word, so only a word's first counted character
            // increments num.
            var flag = false;
            var num2 = str.Length - 1;
            for (var i = 0; i <= num2; i = i + 1)
            {
                var val = str[i];
                if (!char.IsWhiteSpace(val))
                {
                    // The null check runs only once a non-white-space character is reached, so a
                    // null array with an all-white-space text returns 0 without throwing.
                    if (wordSeparators == null)
                    {
                        throw new ArgumentNullException("Word separators cannot be null.");
                    }
                    var flag2 = false;
                    // Linear scan of the separators; flag2 ends it at the first match.
                    for (var j = 0; (j < wordSeparators.Length) && !flag2; j = j + 1)
                    {
                        flag2 = val == wordSeparators[j];
                    }
                    if (!flag2)
                    {
                        // These symbols break out without touching flag, so they neither start nor
                        // end a word.
                        switch (val)
                        {
                            case '#':
                            case '%':
                            case '&':
                            case '\'':
                            case '(':
                            case ')':
                            case '*':
                            case '-':
                            case '/':
                            case '<':
                            case '>':
                            case '@':
                            case '\\':
                            case '~':
                                break;
                            default:
                                if (!flag)
                                {
                                    num = num + 1;
                                    flag = true;
                                    break;
                                }
                                break;
                        }
                    }
                    else if (flag)
                    {
                        flag = false;
                    }
                }
                else if (flag)
                {
                    flag = false;
                }
            }
            // Example: "hi, you" with ',' as separator: 'h' starts word 1, ',' ends it, the space
            // keeps it ended and 'y' starts word 2, giving 2.
            return num;
        }

        public static char[] defaultWordSeparators => SharedState.Separators;

        public static Cell defaultWordSeparatorsCell => SharedState.DefaultCell;

        internal static object DefaultSeparatorsHandle => SharedState.LockObject;

        /// <summary>
        /// A null or empty separator text falls back to the default set; otherwise each character
        /// of the text is one separator.
        /// </summary>
        internal static char[] SeparatorsFor(string separators) => string.IsNullOrEmpty(separators) ? defaultWordSeparators : separators.ToCharArray();

        /// <summary>
        /// Counts words in the first text using the characters of the second as separators. Both
        /// cells must be Text and the separator text non-empty, else the error cell; an empty input
        /// text counts 0 words. A separator cell equal to the default separator cell uses the
        /// default array directly; any other is turned into its distinct characters.
        /// </summary>
        public static Cell funCountWords(Cell input, Cell separators)
        {
            if (input.IsText)
            {
                var val = (Cell.Text)input;
                if (separators.IsText)
                {
                    var val2 = (Cell.Text)separators;
                    var val3 = val2.Item;
                    if (!string.IsNullOrEmpty(val3))
                    {
                        var val4 = val.Item;
                        var val5 = val2.Item;
                        decimal res;

                        if (string.IsNullOrEmpty(val4))
                        {
                            res = new decimal(0, 0, 0, false, 0);
                        }
                        else if (separators.Equals(defaultWordSeparatorsCell, LanguagePrimitives.GenericEqualityComparer))
                        {
                            res = Convert.ToDecimal(countWordsNoAlloc(val4, defaultWordSeparators));
                        }
                        else
                        {
                            // Repeated characters in the separator text, as in ",,;", are reduced
                            // to one each before counting.
                            res = Convert.ToDecimal(countWordsNoAlloc(val4, ArrayModule.Distinct(SeparatorsFor(val5))));
                        }

                        return Cell.NewNumber(res);
                    }
                }
            }
            return Cell.NewError("Wrong number of argument or argument type.");
        }

        /// <summary>
        /// Supplies the separator for the set functions: an empty Text cell stands for a newline
        /// separator, a non-empty one for its own text, and any other cell for an empty string,
        /// which the callers reject with an error.
        /// </summary>
        internal static string CellTextOrEmpty(Cell cell)
        {
            if (cell.IsText)
            {
                var value = (Cell.Text)cell;
                if (string.Equals(value.Item, string.Empty))
                {
                    return "\n";
                }
                return value.Item;
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits text on the whole separator string, trims each piece and drops pieces that were
        /// only white space; duplicates are kept. "a, b,, ,c" with "," gives ["a", "b", "c"].
        /// </summary>
        [CompilationArgumentCounts(new[]
        {
            1,
            1
        })]
        internal static string[] SplitTrimmedTokens(string separator, string text)
        {
            var array = text.Split(new[]
            {
                separator
            }, StringSplitOptions.RemoveEmptyEntries);
            var array2 = new string[array.Length];
            for (var i = 0; i < array2.Length; i = i + 1)
            {
                array2[i] = array[i].Trim();
            }
            // RemoveEmptyEntries only drops empty pieces; this filter removes pieces such as " "
            // that became empty after trimming.
            return ArrayModule.Filter(NonBlankFilter16.Instance, array2);
        }

        /// <summary>
        /// Runs a binary tag operation on two tag cells, where operation is curried, taking the
        /// first list and then the second. The separator comes from CellTextOrEmpty, and a missing
        /// one gives the error cell; otherwise a DeferredTagOperation closure is built and invoked
        /// at once with unit, so its Cell is returned directly.
        /// </summary>
        [CompilationArgumentCounts(new[]
        {
            1,
            3
        })]
        internal static Cell ApplyTagOperation(FSharpFunc<string[], FSharpFunc<string[], string[]>> operation, Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                FSharpFunc<Unit, Cell> fSharpFunc = new DeferredTagOperation(operation, tags1Cell, tags2Cell, separator);
                return fSharpFunc.Invoke(null);
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Merges two tag texts: the tokens of firstText, then those of secondText, each split,
        /// trimmed and stripped of blanks, with later duplicates removed and the result joined with
        /// the separator. The parameter order puts secondText before firstText. "a, b" and "b,c"
        /// with "," give "a,b,c"; an empty merge gives Nothing.
        /// </summary>
        internal static Cell UnionTagTexts(string separator, string secondText, string firstText, Unit unit)
        {
            var func = NonBlankFilter11.Instance;
            var array = firstText.Split(new[]
            {
                separator
            }, StringSplitOptions.RemoveEmptyEntries);
            var array2 = new string[array.Length];
            FSharpFunc<string, bool> fSharpFunc = func;
            for (var i = 0; i < array2.Length; i = i + 1)
            {
                array2[i] = array[i].Trim();
            }
            var array3 = ArrayModule.Filter(fSharpFunc, array2);
            var func2 = NonBlankFilter12.Instance;
            array = secondText.Split(new[]
            {
                separator
            }, StringSplitOptions.RemoveEmptyEntries);
            var array4 = new string[array.Length];
            fSharpFunc = func2;
            for (var j = 0; j < array4.Length; j = j + 1)
            {
                array4[j] = array[j].Trim();
            }
            var array5 = ArrayModule.Filter(fSharpFunc, array4);
            fSharpFunc = NonBlankFilter13.Instance;
            // Distinct keeps the first occurrence of each tag in order, and comparison is exact,
            // so "A" and "a" are both kept.
            array2 = ArrayModule.Filter(fSharpFunc, ArrayModule.Distinct(ArrayModule.Append(array3, array5)));
            if (array2.Length != 0)
            {
                return Cell.NewText(string.Join(separator, array2));
            }
            return Cell.Nothing;
        }

        /// <summary>
        /// Dispatches on the cell cases: Nothing with Nothing gives Nothing, Nothing with Text or
        /// Text with Nothing gives the deduplicated tags of the one text, Text with Text goes to
        /// UnionTagTexts, and any other case, such as a Number cell, gives the error cell.
        /// </summary>
        internal static Cell UnionTagCells(Cell tags1Cell, Cell tags2Cell, string separator, Unit unit)
        {
            switch (tags1Cell.Tag)
            {
                case Cell.Tags.Nothing:
                    {
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                return Cell.Nothing;
                            case Cell.Tags.Text:
                                {
                                    var text = ((Cell.Text)tags2Cell).Item;
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter14.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var i = 0; i < array2.Length; i = i + 1)
                                    {
                                        array2[i] = array[i].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    // Deduplicates the single list; a text holding only separators
                                    // or blanks ends up empty and gives Nothing.
                                    var array4 = ArrayModule.Distinct(ArrayModule.Append(Array.Empty<string>(), array3));
                                    if (array4.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array4));
                                    }
                                    return Cell.Nothing;
                                }
                        }
                        break;
                    }
                case Cell.Tags.Text:
                    {
                        var text = ((Cell.Text)tags1Cell).Item;
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                {
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter15.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var i = 0; i < array2.Length; i = i + 1)
                                    {
                                        array2[i] = array[i].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    // Same single-list path as above, for a text first argument
                                    // and a Nothing second.
                                    var array4 = ArrayModule.Distinct(ArrayModule.Append(array3, Array.Empty<string>()));
                                    if (array4.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array4));
                                    }
                                    return Cell.Nothing;
                                }
                            case Cell.Tags.Text:
                                {
                                    var text2 = ((Cell.Text)tags2Cell).Item;
                                    return UnionTagTexts(separator, text2, text, null);
                                }
                        }
                        break;
                    }
            }
            return Cell.NewError("Only valid texts are allowed.");
        }

        /// <summary>
        /// Set union of two tag cells. The separator cell is read with CellTextOrEmpty, so an empty
        /// text means newline and a non-text separator gives the error cell.
        /// </summary>
        public static Cell funSetUnion(Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                return UnionTagCells(tags1Cell, tags2Cell, separator, null);
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Returns the distinct tags not present in excluded, in first-seen order. The exclusion
        /// set is a HashSet with the default ordinal comparer, so matching is case-sensitive.
        /// </summary>
        internal static string[] SubtractTags(string[] tags, string[] excluded)
        {
            var func = new HashSet<string>(excluded);
            var array = ArrayModule.Distinct(tags);
            return ArrayModule.Filter(new SetExclusionFilter(func), array);
        }

        /// <summary>
        /// Same case dispatch as UnionTagCells, for first minus second. With Nothing first there is
        /// nothing to keep, so the result is Nothing; with Nothing second the first list is only
        /// deduplicated. Other cell cases give the error cell.
        /// </summary>
        internal static Cell SubtractTagCells(Cell tags1Cell, Cell tags2Cell, string separator, Unit unit)
        {
            switch (tags1Cell.Tag)
            {
                case Cell.Tags.Nothing:
                    {
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                return Cell.Nothing;
                            case Cell.Tags.Text:
                                {
                                    var text = ((Cell.Text)tags2Cell).Item;
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter04.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var i = 0; i < array2.Length; i = i + 1)
                                    {
                                        array2[i] = array[i].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    // The first list is empty here, so the difference is empty and
                                    // Nothing is returned below.
                                    array3 = SubtractTags(Array.Empty<string>(), array3);
                                    if (array3.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array3));
                                    }
                                    return Cell.Nothing;
                                }
                        }
                        break;
                    }
                case Cell.Tags.Text:
                    {
                        var text = ((Cell.Text)tags1Cell).Item;
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                {
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter05.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var i = 0; i < array2.Length; i = i + 1)
                                    {
                                        array2[i] = array[i].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    array3 = SubtractTags(array3, Array.Empty<string>());
                                    if (array3.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array3));
                                    }
                                    return Cell.Nothing;
                                }
                            case Cell.Tags.Text:
                                {
                                    var text2 = ((Cell.Text)tags2Cell).Item;
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter01.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array6 = new string[array.Length];
                                    for (var k = 0; k < array6.Length; k = k + 1)
                                    {
                                        array6[k] = array[k].Trim();
                                    }
                                    var array2 = ArrayModule.Filter(fSharpFunc, array6);
                                    fSharpFunc = NonBlankFilter02.Instance;
                                    array = text2.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array7 = new string[array.Length];
                                    for (var l = 0; l < array7.Length; l = l + 1)
                                    {
                                        array7[l] = array[l].Trim();
                                    }
                                    var array4 = ArrayModule.Filter(fSharpFunc, array7);
                                    fSharpFunc = NonBlankFilter03.Instance;
                                    // Example: "a,b,c,a" minus "b" with "," gives "a,c".
                                    array6 = ArrayModule.Filter(fSharpFunc, SubtractTags(array2, array4));
                                    if (array6.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array6));
                                    }
                                    return Cell.Nothing;
                                }
                        }
                        break;
                    }
            }
            return Cell.NewError("Only valid texts are allowed.");
        }

        /// <summary>
        /// Set difference of two tag cells, first minus second, with the same separator handling as
        /// funSetUnion.
        /// </summary>
        public static Cell funSetDifference(Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                return SubtractTagCells(tags1Cell, tags2Cell, separator, null);
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Keeps the distinct tags of the first list that occur in allowed, in first-list order;
        /// matching is ordinal and case-sensitive.
        /// </summary>
        internal static string[] IntersectTags(string[] tags, string[] allowed)
        {
            var func = ArrayModule.Distinct(tags);
            var func2 = new HashSet<string>(allowed);
            return ArrayModule.Filter(new SetInclusionFilter(func2), func);
        }

        /// <summary>
        /// Same case dispatch as UnionTagCells for the intersection. With either side Nothing the
        /// intersection is empty and Nothing is returned, while any cell that is neither Nothing
        /// nor Text gives the error cell.
        /// </summary>
        internal static Cell IntersectTagCells(Cell tags1Cell, Cell tags2Cell, string separator, Unit unit)
        {
            switch (tags1Cell.Tag)
            {
                case Cell.Tags.Nothing:
                    {
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                return Cell.Nothing;
                            case Cell.Tags.Text:
                                {
                                    var text = ((Cell.Text)tags2Cell).Item;
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter09.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var i = 0; i < array2.Length; i = i + 1)
                                    {
                                        array2[i] = array[i].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    array3 = IntersectTags(Array.Empty<string>(), array3);
                                    if (array3.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array3));
                                    }
                                    return Cell.Nothing;
                                }
                        }
                        break;
                    }
                case Cell.Tags.Text:
                    {
                        var text = ((Cell.Text)tags1Cell).Item;
                        switch (tags2Cell.Tag)
                        {
                            case Cell.Tags.Nothing:
                                {
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter10.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array2 = new string[array.Length];
                                    for (var l = 0; l < array2.Length; l = l + 1)
                                    {
                                        array2[l] = array[l].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array2);
                                    array3 = IntersectTags(array3, Array.Empty<string>());
                                    if (array3.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array3));
                                    }
                                    return Cell.Nothing;
                                }
                            case Cell.Tags.Text:
                                {
                                    var text2 = ((Cell.Text)tags2Cell).Item;
                                    FSharpFunc<string, bool> fSharpFunc = NonBlankFilter06.Instance;
                                    var array = text.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array4 = new string[array.Length];
                                    for (var j = 0; j < array4.Length; j = j + 1)
                                    {
                                        array4[j] = array[j].Trim();
                                    }
                                    var array2 = ArrayModule.Filter(fSharpFunc, array4);
                                    fSharpFunc = NonBlankFilter07.Instance;
                                    array = text2.Split(new[]
                                    {
                                        separator
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    var array5 = new string[array.Length];
                                    for (var k = 0; k < array5.Length; k = k + 1)
                                    {
                                        array5[k] = array[k].Trim();
                                    }
                                    var array3 = ArrayModule.Filter(fSharpFunc, array5);
                                    fSharpFunc = NonBlankFilter08.Instance;
                                    // Example: "a,b,c" and "c, a, d" with "," give "a,c", in the
                                    // order of the first text.
                                    var array6 = IntersectTags(array2, array3);
                                    array6 = ArrayModule.Filter(fSharpFunc, array6);
                                    if (array6.Length != 0)
                                    {
                                        return Cell.NewText(string.Join(separator, array6));
                                    }
                                    return Cell.Nothing;
                                }
                        }
                        break;
                    }
            }
            return Cell.NewError("Only valid texts are allowed.");
        }

        /// <summary>
        /// Set intersection of two tag cells, with the same separator handling as funSetUnion.
        /// </summary>
        public static Cell funSetIntersection(Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                return IntersectTagCells(tags1Cell, tags2Cell, separator, null);
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// True when every tag of the second text also appears in the first. A Nothing or empty
        /// list on either side gives false, so an empty second list does not count as contained.
        /// Cell cases other than Nothing and Text, and a missing separator, give the error cell.
        /// </summary>
        public static Cell funSetContainsAll(Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                switch (tags1Cell.Tag)
                {
                    case Cell.Tags.Nothing:
                        {
                            if (tags2Cell.Tag == Cell.Tags.Nothing || tags2Cell.Tag == Cell.Tags.Text)
                            {
                                return Cell.NewBoolean(false);
                            }
                            break;
                        }
                    case Cell.Tags.Text:
                        {
                            switch (tags2Cell.Tag)
                            {
                                case Cell.Tags.Nothing:
                                    return Cell.NewBoolean(false);
                                case Cell.Tags.Text:
                                    {
                                        var text = ((Cell.Text)tags1Cell).Item;
                                        var text2 = ((Cell.Text)tags2Cell).Item;

                                        FSharpFunc<string, bool> value10 = NonBlankFilter20.Instance;
                                        string[] array = text.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        string[] array3 = new string[array.Length];
                                        var num = 0;

                                        while (num < array3.Length)
                                        {
                                            array3[num] = array[num].Trim();
                                            num++;
                                        }

                                        var array_Filtered = ArrayModule.Filter(value10, array3);

                                        FSharpFunc<string, bool> func = NonBlankFilter24.Instance;
                                        array = text2.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array6 = new string[array.Length];
                                        var num2 = 0;
                                        while (num2 < array6.Length)
                                        {
                                            array6[num2] = array[num2].Trim();
                                            num2++;
                                        }
                                        array = ArrayModule.Filter(func, array6);
                                        // Checked before the ForAll, which would return true for
                                        // an empty second list.
                                        if (array_Filtered.Length == 0 || array.Length == 0)
                                        {
                                            return Cell.NewBoolean(false);
                                        }

                                        var func3 = new HashSet<string>(array_Filtered);
                                        // Example: first "a,b,c" with second "c, a" gives true;
                                        // with second "a,d" it gives false.
                                        return Cell.NewBoolean(ArrayModule.ForAll(new SetMembershipFilter(func3), array));
                                    }
                            }
                            break;
                        }
                }
                return Cell.NewError("Only valid tags are allowed.");
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// True when at least one tag of the first text appears in the second. A Nothing or empty
        /// list on either side gives false, and other cell cases or a missing separator give the
        /// error cell.
        /// </summary>
        public static Cell funSetContainsAny(Cell tags1Cell, Cell tags2Cell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                switch (tags1Cell.Tag)
                {
                    case Cell.Tags.Nothing:
                        {
                            if (tags2Cell.Tag == Cell.Tags.Nothing || tags2Cell.Tag == Cell.Tags.Text)
                            {
                                return Cell.NewBoolean(false);
                            }
                            break;
                        }
                    case Cell.Tags.Text:
                        {
                            switch (tags2Cell.Tag)
                            {
                                case Cell.Tags.Nothing:
                                    return Cell.NewBoolean(false);
                                case Cell.Tags.Text:
                                    {
                                        var text = ((Cell.Text)tags1Cell).Item;
                                        var text2 = ((Cell.Text)tags2Cell).Item;
                                        FSharpFunc<string, bool> func2 = NonBlankFilter21.Instance;
                                        var array = text.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array5 = new string[array.Length];
                                        for (var i = 0; i < array5.Length; i = i + 1)
                                        {
                                            array5[i] = array[i].Trim();
                                        }
                                        var array2 = ArrayModule.Filter(func2, array5);
                                        func2 = NonBlankFilter25.Instance;
                                        array = text2.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array6 = new string[array.Length];
                                        for (var j = 0; j < array6.Length; j = j + 1)
                                        {
                                            array6[j] = array[j].Trim();
                                        }
                                        var array3 = ArrayModule.Filter(func2, array6);
                                        if (array2.Length == 0 || array3.Length == 0)
                                        {
                                            return Cell.NewBoolean(false);
                                        }
                                        var tagSet = new HashSet<string>(array3);
                                        // Any stops at the first shared tag: "a,b" and "x, b" give
                                        // true.
                                        return Cell.NewBoolean(array2.Any(tag => tagSet.Contains(tag)));
                                    }
                            }
                            break;
                        }
                }
                return Cell.NewError("Only valid tags are allowed.");
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Counts distinct non-blank tags; Nothing counts as 0 and an all-blank text also gives 0.
        /// "a, b, a,," with "," gives 2. Other cell cases or a missing separator give the error
        /// cell.
        /// </summary>
        public static Cell funSetLength(Cell tagsCell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                switch (tagsCell.Tag)
                {
                    case Cell.Tags.Nothing:
                        {
                            return Cell.NewNumber(new decimal(0, 0, 0, false, 0));
                        }
                    case Cell.Tags.Text:
                        {
                            var text = ((Cell.Text)tagsCell).Item;
                            FSharpFunc<string, bool> func2 = NonBlankFilter26.Instance;
                            var array = text.Split(new[]
                            {
                                separator
                            }, StringSplitOptions.RemoveEmptyEntries);
                            var array3 = new string[array.Length];
                            for (var i = 0; i < array3.Length; i = i + 1)
                            {
                                array3[i] = array[i].Trim();
                            }
                            var array2 = ArrayModule.Filter(func2, array3);
                            return Cell.NewNumber(Convert.ToDecimal(new HashSet<string>(array2).Count));
                        }
                }
                return Cell.NewError("Only valid tags are allowed.");
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Returns the distinct non-blank tags sorted and joined by the separator, or Nothing when
        /// none remain. F# array sorting compares strings ordinally, so upper case sorts first: "b,
        /// a, B" with "," gives "B,a,b".
        /// </summary>
        public static Cell funSetSort(Cell tagsCell, Cell separatorCell)
        {
            var separator = CellTextOrEmpty(separatorCell);

            if (!string.IsNullOrEmpty(separator))
            {
                switch (tagsCell.Tag)
                {
                    case Cell.Tags.Nothing:
                        {
                            return Cell.Nothing;
                        }
                    case Cell.Tags.Text:
                        {
                            var text = ((Cell.Text)tagsCell).Item;
                            FSharpFunc<string, bool> func2 = NonBlankFilter27.Instance;
                            var array = text.Split(new[]
                            {
                                separator
                            }, StringSplitOptions.RemoveEmptyEntries);
                            var array3 = new string[array.Length];
                            for (var i = 0; i < array3.Length; i = i + 1)
                            {
                                array3[i] = array[i].Trim();
                            }
                            var array2 = ArrayModule.Sort(ArrayModule.Distinct(ArrayModule.Filter(func2, array3)));
                            if (array2.Length != 0)
                            {
                                return Cell.NewText(string.Join(separator, array2));
                            }
                            return Cell.Nothing;
                        }
                }
                return Cell.NewError("Only valid tags are allowed.");
            }
            return Cell.NewError("Only valid tags are allowed.");
        }

        /// <summary>
        /// Returns the longest common substring found by StringUtils.FindLongestCommonSubstring.
        /// Nothing is returned when either text is empty or the result is empty; a non-text
        /// argument gives the error cell.
        /// </summary>
        public static Cell funCommonSubstring(Cell first, Cell second)
        {
            if (first.IsText)
            {
                var item = (Cell.Text)first;
                if (second.IsText)
                {
                    var item2 = (Cell.Text)second;
                    if (!string.IsNullOrEmpty(item.Item) && !string.IsNullOrEmpty(item2.Item))
                    {
                        var str = item.Item;
                        var str2 = item2.Item;
                        var text = StringUtils.FindLongestCommonSubstring(str, str2);
                        if (text.Length > 0)
                        {
                            return Cell.NewText(text);
                        }
                        return Cell.Nothing;
                    }
                    else
                    {
                        return Cell.Nothing;
                    }
                }

                return Cell.NewError("Couldn't parse the input as a non-empty text");
            }
            return Cell.NewError("Couldn't parse the input as a non-empty text");
        }

        /// <summary>
        /// F# function object wrapping char.IsWhiteSpace; funCompact passes its single Instance to
        /// removeRepeatingChar.
        /// </summary>
        [Serializable]
        internal sealed class WhitespaceCharPredicate : FSharpFunc<char, bool>
        {
            internal static readonly WhitespaceCharPredicate Instance = new WhitespaceCharPredicate();

            [DebuggerNonUserCode]
            internal WhitespaceCharPredicate()
            {
            }

            public override bool Invoke(
                char ch
            )
            {
                return char.IsWhiteSpace(ch);
            }
        }

        /// <summary>
        /// Callback for ArrayModule.IterateIndexed in ReplaceBetweenOccurrences. Each call gets a
        /// pair's index and its (start, content start, end) tuple, appends the source text from
        /// lastIndex up to the content start, then either the replacement or the original content,
        /// and moves lastIndex to the end marker. Pairs must arrive in increasing order, as
        /// findAllOccurrences produces them, so the appended ranges do not overlap.
        /// </summary>
        [Serializable]
        internal sealed class IndexedOccurrenceReplacer : OptimizedClosures.FSharpFunc<int, ValueTuple<int, int, int>, Unit>
        {

            /// <summary>
            /// Holds the replacement text; the constructor stores its second argument here.
            /// </summary>
            public string contents;
            public string sourceText;
            /// <summary>
            /// 0-based pair indices whose content is replaced.
            /// </summary>
            public FSharpSet<int> indicesToReplace;

            public StringBuilder outputBuilder;

            /// <summary>
            /// Shared with the caller by reference; the caller reads its final value to copy the
            /// remaining tail.
            /// </summary>
            public FSharpRef<int> lastIndex;

            [DebuggerNonUserCode]
            internal IndexedOccurrenceReplacer(
                string sourceText,
                string contents,
                FSharpSet<int> indicesToReplace,
                StringBuilder outputBuilder,
                FSharpRef<int> lastIndex
            )
            {
                this.sourceText = sourceText;
                this.contents = contents;
                this.indicesToReplace = indicesToReplace;
                this.outputBuilder = outputBuilder;
                this.lastIndex = lastIndex;
            }

            public override Unit Invoke(
                int index,
                ValueTuple<int, int, int> occurrence
            )
            {
                int val3 = occurrence.Item3;
                int val2 = occurrence.Item2;
                // Copies the text since the previous end marker, which includes that end marker
                // and this pair's start marker.
                outputBuilder.Append(sourceText, lastIndex.contents, val2 - lastIndex.contents);
                if (SetModule.Contains(index, indicesToReplace))
                {
                    outputBuilder.Append(contents);
                }
                else
                {
                    outputBuilder.Append(sourceText, val2, val3 - val2);
                }
                lastIndex.contents = val3;
                return null;
            }
        }

        /// <summary>
        /// Predicate that accepts strings in the given set; funSetContainsAll runs it over the
        /// second list with ForAll.
        /// </summary>
        [Serializable]
        internal sealed class SetMembershipFilter : FSharpFunc<string, bool>
        {
            public HashSet<string> allowedValues;

            [DebuggerNonUserCode]
            internal SetMembershipFilter(
                HashSet<string> allowedValues
            )
            {
                this.allowedValues = allowedValues;
            }

            public override bool Invoke(
                string s
            )
            {
                return allowedValues.Contains(s);
            }
        }

        /// <summary>
        /// Rejects null, empty and white-space-only strings; SubtractTagCells uses it on the first
        /// text's tokens when both cells are text. Each NonBlankFilter class holds this same test
        /// in its own singleton Instance.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter01 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter01 Instance = new NonBlankFilter01();

            [DebuggerNonUserCode]
            internal NonBlankFilter01()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by SubtractTagCells on the second text's tokens when both cells
        /// are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter02 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter02 Instance = new NonBlankFilter02();

            [DebuggerNonUserCode]
            internal NonBlankFilter02()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter applied by SubtractTagCells to the result of SubtractTags before
        /// joining.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter03 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter03 Instance = new NonBlankFilter03();

            [DebuggerNonUserCode]
            internal NonBlankFilter03()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by SubtractTagCells on the second text when the first cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter04 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter04 Instance = new NonBlankFilter04();

            [DebuggerNonUserCode]
            internal NonBlankFilter04()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by SubtractTagCells on the first text when the second cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter05 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter05 Instance = new NonBlankFilter05();

            [DebuggerNonUserCode]
            internal NonBlankFilter05()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Predicate that rejects members of the set; SubtractTags filters the distinct first list
        /// with it.
        /// </summary>
        [Serializable]
        internal sealed class SetExclusionFilter : FSharpFunc<string, bool>
        {
            public HashSet<string> excludedValues;

            [DebuggerNonUserCode]
            internal SetExclusionFilter(
                HashSet<string> excludedValues
            )
            {
                this.excludedValues = excludedValues;
            }

            public override bool Invoke(
                string s
            )
            {
                return !excludedValues.Contains(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by IntersectTagCells on the first text's tokens when both cells
        /// are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter06 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter06 Instance = new NonBlankFilter06();

            [DebuggerNonUserCode]
            internal NonBlankFilter06()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by IntersectTagCells on the second text's tokens when both cells
        /// are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter07 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter07 Instance = new NonBlankFilter07();

            [DebuggerNonUserCode]
            internal NonBlankFilter07()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter applied by IntersectTagCells to the result of IntersectTags before
        /// joining.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter08 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter08 Instance = new NonBlankFilter08();

            [DebuggerNonUserCode]
            internal NonBlankFilter08()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by IntersectTagCells on the second text when the first cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter09 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter09 Instance = new NonBlankFilter09();

            [DebuggerNonUserCode]
            internal NonBlankFilter09()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by IntersectTagCells on the first text when the second cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter10 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter10 Instance = new NonBlankFilter10();

            [DebuggerNonUserCode]
            internal NonBlankFilter10()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Predicate that accepts members of the set; IntersectTags filters the distinct first list
        /// with it.
        /// </summary>
        [Serializable]
        internal sealed class SetInclusionFilter : FSharpFunc<string, bool>
        {
            public HashSet<string> allowedValues;

            [DebuggerNonUserCode]
            internal SetInclusionFilter(
                HashSet<string> allowedValues
            )
            {
                this.allowedValues = allowedValues;
            }

            public override bool Invoke(
                string s
            )
            {
                return allowedValues.Contains(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by UnionTagTexts on the tokens of firstText.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter11 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter11 Instance = new NonBlankFilter11();

            [DebuggerNonUserCode]
            internal NonBlankFilter11()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by UnionTagTexts on the tokens of secondText.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter12 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter12 Instance = new NonBlankFilter12();

            [DebuggerNonUserCode]
            internal NonBlankFilter12()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter applied by UnionTagTexts to the merged, deduplicated list.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter13 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter13 Instance = new NonBlankFilter13();

            [DebuggerNonUserCode]
            internal NonBlankFilter13()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by UnionTagCells on the second text when the first cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter14 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter14 Instance = new NonBlankFilter14();

            [DebuggerNonUserCode]
            internal NonBlankFilter14()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by UnionTagCells on the first text when the second cell is
        /// Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter15 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter15 Instance = new NonBlankFilter15();

            [DebuggerNonUserCode]
            internal NonBlankFilter15()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by SplitTrimmedTokens on the trimmed pieces.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter16 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter16 Instance = new NonBlankFilter16();

            [DebuggerNonUserCode]
            internal NonBlankFilter16()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter applied by DeferredTagOperation to the operation's output when both
        /// cells are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter17 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter17 Instance = new NonBlankFilter17();

            [DebuggerNonUserCode]
            internal NonBlankFilter17()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by DeferredTagOperation on the first text's tokens when both
        /// cells are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter18 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter18 Instance = new NonBlankFilter18();

            [DebuggerNonUserCode]
            internal NonBlankFilter18()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by DeferredTagOperation on the first text when the second cell
        /// is Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter19 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter19 Instance = new NonBlankFilter19();

            [DebuggerNonUserCode]
            internal NonBlankFilter19()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetContainsAll on the first text's tokens.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter20 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter20 Instance = new NonBlankFilter20();

            [DebuggerNonUserCode]
            internal NonBlankFilter20()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetContainsAny on the first text's tokens.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter21 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter21 Instance = new NonBlankFilter21();

            [DebuggerNonUserCode]
            internal NonBlankFilter21()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by DeferredTagOperation on the second text's tokens when both
        /// cells are text.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter22 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter22 Instance = new NonBlankFilter22();

            [DebuggerNonUserCode]
            internal NonBlankFilter22()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by DeferredTagOperation on the second text when the first cell
        /// is Nothing.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter23 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter23 Instance = new NonBlankFilter23();

            [DebuggerNonUserCode]
            internal NonBlankFilter23()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetContainsAll on the second text's tokens.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter24 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter24 Instance = new NonBlankFilter24();

            [DebuggerNonUserCode]
            internal NonBlankFilter24()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetContainsAny on the second text's tokens.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter25 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter25 Instance = new NonBlankFilter25();

            [DebuggerNonUserCode]
            internal NonBlankFilter25()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetLength before the tokens are counted in a HashSet.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter26 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter26 Instance = new NonBlankFilter26();

            [DebuggerNonUserCode]
            internal NonBlankFilter26()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Blank-token filter used by funSetSort before deduplication and sorting.
        /// </summary>
        [Serializable]
        internal sealed class NonBlankFilter27 : FSharpFunc<string, bool>
        {
            internal static readonly NonBlankFilter27 Instance = new NonBlankFilter27();

            [DebuggerNonUserCode]
            internal NonBlankFilter27()
            {
            }

            public override bool Invoke(
                string s
            )
            {
                return !string.IsNullOrWhiteSpace(s);
            }
        }

        /// <summary>
        /// Closure over an operation, two tag cells and a separator, built and invoked once by
        /// ApplyTagOperation. Invoke parses each Text cell into trimmed non-blank tokens, passes
        /// the two lists to the curried operation through InvokeFast, which applies both arguments
        /// in one call, and joins a non-empty result with the separator. A Nothing cell supplies an
        /// empty list, Nothing with Nothing gives Nothing, and any other cell case gives the error
        /// cell.
        /// </summary>
        [Serializable]
        internal sealed class DeferredTagOperation : FSharpFunc<Unit, Cell>
        {
            /// <summary>
            /// Curried operation taking the first tag list and then the second and returning the
            /// resulting list.
            /// </summary>
            public FSharpFunc<string[], FSharpFunc<string[], string[]>> operation;

            public Cell tags1Cell;

            public Cell tags2Cell;

            /// <summary>
            /// Non-empty, since ApplyTagOperation only builds the closure after checking it.
            /// </summary>
            public string separator;

            [DebuggerNonUserCode]
            internal DeferredTagOperation(
                FSharpFunc<string[], FSharpFunc<string[], string[]>> operation,
                Cell tags1Cell,
                Cell tags2Cell,
                string separator
            )
            {
                this.operation = operation;
                this.tags1Cell = tags1Cell;
                this.tags2Cell = tags2Cell;
                this.separator = separator;
            }

            public override Cell Invoke(
                Unit unit
            )
            {
                switch (tags1Cell.Tag)
                {
                    case Cell.Tags.Nothing:
                        {
                            switch (tags2Cell.Tag)
                            {
                                case Cell.Tags.Nothing:
                                    return Cell.Nothing;
                                case Cell.Tags.Text:
                                    {
                                        var text2 = ((Cell.Text)tags2Cell).Item;
                                        FSharpFunc<string, bool> func2 = NonBlankFilter23.Instance;
                                        var array = text2.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array4 = new string[array.Length];
                                        for (var j = 0; j < array4.Length; j = j + 1)
                                        {
                                            array4[j] = array[j].Trim();
                                        }
                                        var array2 = ArrayModule.Filter(func2, array4);
                                        // A Nothing first cell is passed as an empty first list,
                                        // so the operation decides the result.
                                        var array5 = FSharpFunc<string[], string[]>.InvokeFast(operation, Array.Empty<string>(), array2);
                                        if (array5.Length != 0)
                                        {
                                            return Cell.NewText(string.Join(separator, array5));
                                        }
                                        return Cell.Nothing;
                                    }
                            }
                            break;
                        }

                    case Cell.Tags.Text:
                        {
                            var text = ((Cell.Text)tags1Cell).Item;
                            switch (tags2Cell.Tag)
                            {
                                case Cell.Tags.Nothing:
                                    {
                                        FSharpFunc<string, bool> func2 = NonBlankFilter19.Instance;
                                        var array = text.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array3 = new string[array.Length];
                                        for (var i = 0; i < array3.Length; i = i + 1)
                                        {
                                            array3[i] = array[i].Trim();
                                        }
                                        var array2 = ArrayModule.Filter(func2, array3);
                                        // A Text first cell with a Nothing second passes an empty
                                        // second list.
                                        var array5 = FSharpFunc<string[], string[]>.InvokeFast(operation, array2, Array.Empty<string>());
                                        if (array5.Length != 0)
                                        {
                                            return Cell.NewText(string.Join(separator, array5));
                                        }
                                        return Cell.Nothing;
                                    }
                                case Cell.Tags.Text:
                                    {
                                        var text2 = ((Cell.Text)tags2Cell).Item;
                                        FSharpFunc<string, bool> func2 = NonBlankFilter18.Instance;
                                        var array = text.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array3 = new string[array.Length];
                                        for (var i = 0; i < array3.Length; i = i + 1)
                                        {
                                            array3[i] = array[i].Trim();
                                        }

                                        var array2 = ArrayModule.Filter(func2, array3);
                                        func2 = NonBlankFilter22.Instance;
                                        array = text2.Split(new[]
                                        {
                                            separator
                                        }, StringSplitOptions.RemoveEmptyEntries);
                                        var array4 = new string[array.Length];

                                        for (var j = 0; j < array4.Length; j = j + 1)
                                        {
                                            array4[j] = array[j].Trim();
                                        }

                                        array = ArrayModule.Filter(func2, array4);

                                        func2 = NonBlankFilter17.Instance;
                                        // The operation's output is filtered for blanks again
                                        // before it is joined.
                                        var array5 = ArrayModule.Filter(func2, FSharpFunc<string[], string[]>.InvokeFast(operation, array2, array));
                                        if (array5.Length != 0)
                                        {
                                            return Cell.NewText(string.Join(separator, array5));
                                        }
                                        return Cell.Nothing;
                                    }
                            }
                            break;
                        }
                }
                return Cell.NewError("Only valid tags are allowed.");
            }
        }
    }
}
