/*
 * Implements the text functions of a cell formula engine. Each method reads its arguments either
 * through ReadAsText or by matching Cell.Text and Cell.Number. It returns a new text, number or
 * boolean cell, Cell.Nothing, the untouched input cell, or an error cell whose message comes from
 * Strings.Get. Count and position arguments must be Cell.Number values that ConvertToInteger
 * accepts; otherwise the method returns an error cell. The regex functions are curried:
 * RegexIsMatch, RegexExtract and RegexReplace take the pattern cell, build one compiled Regex, and
 * return an FSharpFunc object that is then invoked on the input cell or cells. Clean is likewise
 * handed out as a CleanFunc instance that filters characters against ControlCharacterSet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static partial class FunctionsText
    {
        /// https://www.w3schools.com/Excel/excel_len.asp
        internal static Cell Len(
            Cell a)
        {
            // Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
            // adds 2.
            var text = a.ReadAsText();
            return Cell.NewNumber(Convert.ToDecimal(text.Length));
        }
        
        /// https://www.w3schools.com/Excel/excel_left.asp
        internal static Cell Left(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            // A non-number count, a count that ConvertToInteger rejects (null), or a negative
            // count all fall through to the error below.
            if (b is Cell.Number value)
            {
                var count = value.Item.ConvertToInteger();
                if (count != null && count.Value >= 0)
                {
                    int n = count.Value;
                    int num = 0;
                    int length = text.Length;
                    // The count is clamped to the text length: "abc" with 5 gives "abc", and with
                    // 0 gives "".
                    return Cell.NewText(text.Substring(num, (n < length) ? n : length));
                }
            }

            return Cell.NewError(Strings.Get(744120300));
        }

        internal static Cell Right(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            if (b is Cell.Number value)
            {
                var count = value.Item.ConvertToInteger();
                if (count != null && count.Value >= 0)
                {
                    int n = count.Value;
                    // num is the start index of the kept suffix; "hello" with 2 gives num 3 and
                    // "lo". A count past the length makes num negative, and the clamp to 0 then
                    // returns the whole text.
                    int num = text.Length - n;
                    return Cell.NewText(text.Substring((0 < num) ? num : 0));
                }
            }
            return Cell.NewError(Strings.Get(744120223));
        }
        
        internal static Cell Lower(
            Cell a)
        {
            var text = a.ReadAsText();
            // Invariant-culture casing gives the same result whatever the current thread culture
            // is.
            return Cell.NewText(text.ToLowerInvariant());
        }
        
        internal static Cell Upper(
            Cell a)
        {
            var text = a.ReadAsText();
            return Cell.NewText(text.ToUpperInvariant());
        }
        
        internal static Cell Trim(
            Cell a)
        {
            var text = a.ReadAsText();
            // The .NET Trim overload without arguments strips every Unicode whitespace character
            // from both ends.
            return Cell.NewText(text.Trim());
        }
        internal static Cell TrimStart(
            Cell a)
        {
            var text = a.ReadAsText();
            return Cell.NewText(text.TrimStart());
        }
        internal static Cell TrimEnd(
            Cell a)
        {
            var text = a.ReadAsText();
            return Cell.NewText(text.TrimEnd());
        }
        internal static Cell Mid(
            Cell a, 
            Cell b, 
            Cell c)
        {                   
            // Start is 1-based and must be at least 1, and count must be non-negative; other
            // inputs give the error at the end.
            var text = a.ReadAsText();
            if (b is Cell.Number value1)
            {
                var start = value1.Item.ConvertToInteger();
                if (start != null && c is Cell.Number value2)
                {
                    var count = value2.Item.ConvertToInteger();
                    if (count != null)
                    {
                        int int1 = start.Value;
                        int num1 = count.Value;
                        if (int1 >= 1 && num1 >= 0)
                        {
                            // startIndex is min(start - 1, length), so a start past the end yields
                            // an empty result instead of an out-of-range Substring.
                            var text2 = text;
                            var n = start.Value - 1;
                            var length = text.Length;
                            int num2;
                            if (n >= length)
                            {
                                num2 = length;
                            }
                            else
                            {
                                num2 = n;
                            }
                                
                            var startIndex = num2;
                            var num3 = text.Length;
                            var n1 = start.Value - 1;
                            var num4 = num3;
                            int num5;
                            if (num4 >= n1)
                            {
                                num5 = n1;
                            }
                            else
                            {
                                num5 = num4;
                            }
                            // num6 is how many characters remain after startIndex, and num8 =
                            // min(count, num6). For "hello", start 2, count 10: startIndex 1, num6
                            // 4, result "ello". For start 9: startIndex 5, num6 0, result "".
                            var num6 = num3 - num5;
                            var num7 = count.Value;
                            int num8;
                            if (num7 >= num6)
                            {
                                num8 = num6;
                            }
                            else
                            {
                                num8 = num7;
                            }

                            return Cell.NewText(text2.Substring(startIndex, num8));
                        }
                    }
                }
            }

            return Cell.NewError(Strings.Get(744120145));
        }
        
        /// https://www.w3schools.com/Excel/excel_search.asp
        internal static Cell Search(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            var oldValue = b.ReadAsText();
            // The result is 1-based, and a missing substring gives -1 + 1 = 0. IndexOf(string)
            // without a comparison type is case-sensitive and uses the current culture. An empty
            // search text is found at index 0, so it returns 1.
            return Cell.NewNumber(Convert.ToDecimal(text.IndexOf(oldValue) + 1));
        }
                
        internal static Cell Contains(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            var value = b.ReadAsText();
            // string.Contains(string) is an ordinal comparison, and an empty b yields true.
            return Cell.NewBoolean(text.Contains(value));
        }
       
        internal static Cell Substitute(
            Cell a, 
            Cell b, 
            Cell c)
        {
            var text = a.ReadAsText();
            var oldValue = b.ReadAsText();
            var newValue = c.ReadAsText();
            // string.Replace rejects an empty oldValue, so an empty search text returns the
            // original cell as it was given rather than its text form.
            if (oldValue.Length > 0)
            {
                // Every occurrence is replaced, not only the first.
                return Cell.NewText(text.Replace(oldValue, newValue));
            }
            return a;
        }
        internal static Cell RemoveRange(
            Cell a, 
            Cell b, 
            Cell c)
        {
            
            // Start is 1-based, like Mid; start below 1 or a negative count gives the error.
            var text = a.ReadAsText();
            if (b is Cell.Number value1)
            {
                var start = value1.Item.ConvertToInteger();
                if (start != null && c is Cell.Number value2)
                {
                    var count = value2.Item.ConvertToInteger();
                    if (count != null)
                    {
                        var int1 = start.Value;
                        var num2 = count.Value;
                        if (int1 >= 1 && num2 >= 0)
                        {
                            var text2 = text;
                            var int2 = start.Value;
                            var num3 = count.Value;
                            // Removing zero characters, or starting past the last character,
                            // returns the original cell unchanged.
                            if (num3 == 0 || int2 - 1 >= text2.Length)
                            {
                                return a;
                            }
                            // Only start 1 with a count strictly greater than the length gives
                            // Nothing; a count equal to the length falls through and yields empty
                            // text.
                            if (int2 == 1 && num3 > text2.Length)
                            {
                                return Cell.Nothing;
                            }
                            var startIndex = int2 - 1;
                            // num4 is the number of characters from startIndex to the end, and the
                            // removal count is clamped to it. For "hello", start 2, count 10: 4
                            // characters are removed, giving "h"; with count 2 the result is
                            // "hlo".
                            var num4 = text2.Length - (int2 - 1);
                            int num6;
                            if (num3 >= num4)
                            {
                                num6 = num4;
                            }
                            else
                            {
                                num6 = num3;
                            }
                            return Cell.NewText(text2.Remove(startIndex, num6));
                        }
                    }
                }
            }

            return Cell.NewError(Strings.Get(744120078));
        }
        internal static Cell EndsWith(
            Cell a,
            Cell b)
        {
            var left = a.ReadAsText();
            var right = b.ReadAsText();
            // Trailing whitespace of the text is ignored but b is not trimmed. EndsWith(string)
            // compares with the current culture.
            var ret = left.TrimEnd().EndsWith(right);
            return Cell.NewBoolean(ret);
        }
        internal static Cell StartsWith(
            Cell a, 
            Cell b)
        {
            var left = a.ReadAsText();
            var right = b.ReadAsText();
            // Leading whitespace of the text is ignored but b is not trimmed. StartsWith(string)
            // compares with the current culture.
            var ret = left.TrimStart().StartsWith(right);
            return Cell.NewBoolean(ret);
        }
        internal static Cell DropLeft(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            if (b is Cell.Number value)
            {               
                var start = value.Item.ConvertToInteger();
                // n is the number of leading characters to drop. "hello" with 2 gives "llo"; n
                // equal to the length gives empty text, and n greater than the length gives
                // Nothing.
                if (start != null && start.Value >= 0)
                {
                    var startIndex = start.Value;
                    var length = text.Length;
                    if (startIndex == length)
                    {
                        return Cell.NewText(string.Empty);
                    }
                    if (startIndex > length)
                    {
                        return Cell.Nothing;
                    }
                    return Cell.NewText(text.Substring(startIndex, length - startIndex));    
                }
            }
            return Cell.NewError(Strings.Get(744119498));
        }

        internal static Cell DropRight(
            Cell a, 
            Cell b)
        {
            var text = a.ReadAsText();
            if (b is Cell.Number value)
            {
                var n = value.Item.ConvertToInteger();
                // n is the number of trailing characters to drop. "hello" with 2 gives "hel"; n
                // equal to the length gives empty text, and n greater than the length gives
                // Nothing. An invalid count shares DropLeft's error message.
                if (n != null && n.Value >= 0)
                {
                    var n2 = n.Value;
                    var length = text.Length;
                    if (n2 == length)
                    {
                        return Cell.NewText(string.Empty);
                    }
                    if (n2 > length)
                    {
                        return Cell.Nothing;
                    }
                    var num = 0;
                    return Cell.NewText(
                        text.Substring(num,length - n2));
                }
            }
            return Cell.NewError(Strings.Get(744119498));
        }
        internal static Cell Before(
            Cell a, 
            Cell b)
        {                       
            var text = a.ReadAsText();
            var delimiter = b.ReadAsText();          
            // An empty delimiter is an error rather than a match at index 0.
            if (delimiter.Length > 0)
            {                    
                var text2 = text;
                var digest = delimiter;
                var index = text2.IndexOf(digest);
                // When the delimiter is absent, the original cell is returned, whereas After
                // returns Nothing in that case.
                if (index < 0)    
                {
                    return a;
                }
                if (index <= 0)    
                {
                    return Cell.NewText(string.Empty);
                }
                // The result is the prefix before the first occurrence: "key=value" with "=" gives
                // "key".
                return Cell.NewText(text2.Substring(0, index));
            }
            return Cell.NewError(Strings.Get(744119426));
        }
        internal static Cell After(Cell a, Cell b)
        {
            var text = a.ReadAsText();
            var delimiter = b.ReadAsText();
            // An empty delimiter is an error.
            if (delimiter.Length > 0)
            {
                var text2 = text;
                var text3 = delimiter;
                var num = text2.IndexOf(text3);
                // num2 is the index just past the first occurrence. "a=b=c" with "=" gives num 1,
                // num2 2 and the result "b=c".
                var num2 = num + text3.Length;
                if (num == -1)
                {
                    return Cell.Nothing;
                }
                    
                // A delimiter whose first occurrence ends the text leaves nothing after it, so the
                // result is empty text rather than Nothing.
                if (num == text2.Length - text3.Length)
                {
                    return Cell.NewText(string.Empty);
                }                        
                return Cell.NewText(text2.Substring(num2, text2.Length - num2));
            }
        
            return Cell.NewError(Strings.Get(744119480));
        }
        internal static Cell Between(
            Cell a, 
            Cell b, 
            Cell c)
        {
            var text = a.ReadAsText();
            var startingDelimiter = b.ReadAsText();
            var endingDelimiter = c.ReadAsText();
            // Both delimiters must be non-empty, or the method returns an error.
            if (startingDelimiter.Length > 0 && endingDelimiter.Length > 0)
            {                        
                var text2 = text;
                var text3 = endingDelimiter;
                var sD = startingDelimiter;
                var num = text2.IndexOf(sD);
                // A missing start delimiter makes the scan begin at index 0, so the text is taken
                // from the beginning.
                var num2 = (num == -1) ? 0 : num + sD.Length;   // after starting
                // num3 is the absolute index of the first end delimiter at or after num2. When
                // that delimiter is missing, IndexOf returns -1 and num3 becomes num2 - 1.
                var num3 = num2 + text2.Substring(num2, text2.Length - num2).IndexOf(text3);
                // num4 is the last index included: just before the end delimiter, or the last
                // character when there is no end delimiter. "[abc]" gives num2 1, num3 4, num4 3
                // and the result "abc"; "x[abc" gives num2 2 and num4 4, so the result is "abc".
                var num4 = (num3 < num2) ? (text2.Length - 1) : (num3 - 1);  // at end
                // An empty span gives Nothing, as does the case where neither delimiter is found.
                // "[]" gives num2 1 and num4 0.
                if (num2 > num4 || (num == -1 && num3 < num2))
                {
                    return Cell.Nothing;
                }
                    
                return Cell.NewText(text2.Substring(num2, num4 - num2 + 1));
            }
        
            return Cell.NewError(Strings.Get(744119407));
        }
        internal static Cell Character(Cell a)
        {
            if (a is Cell.Number value)
            {
                var code = value.Item.ConvertToUnsignedInteger();
                // Codes above 65535 do not fit one UTF-16 char and give the error. Code values in
                // that range convert to the single char with that value.
                if (code != null && code.Value <= 65535u)
                {
                    var value2 = Convert.ToChar(code.Value);
                    return Cell.NewText(value2.ToString());
                }
            }
            return Cell.NewError(Strings.Get(744119340));
        }
        internal static Cell CollapseWhitespace(Cell a)
        {
            // Non-text cells, and text of length 0 or 1, are returned unchanged.
            if (a is Cell.Text value)
            {
                var text = value.Item;
                if (text.Length > 1)
                {
                    text = value.Item;
                    var text2 = new StringBuilder(text.Length);
                    // num5 holds the index of the last character appended. A character is skipped
                    // only when it is whitespace and equal to that character, so "a   b" becomes
                    // "a b". A mixed run such as space-tab-space is kept, because each character
                    // differs from the one before it.
                    int num5 = 0;
                    text2.Append(text[num5]);
                    for (int i = 1; i <= text.Length - 1; i++)
                    {
                        var c = text[num5];
                        var c2 = text[i];
                        if (c2 != c || !char.IsWhiteSpace(c2))
                        {
                            text2.Append(c2);
                            num5 = i;
                        }
                    }
                    return Cell.NewText(text2.ToString());
                }
            }
            return a;
        }
        internal static Cell Reverse(Cell a)
        {
            var text = a.ReadAsText();
            // Reversing text elements rather than chars keeps surrogate pairs and combining
            // sequences together, so they stay intact in the reversed result.
            var elements = TextElements(StringInfo.GetTextElementEnumerator(text)).ToArray();
            Array.Reverse(elements);
            return Cell.NewText(string.Join(string.Empty, elements));
        }

        /// <summary>
        /// Turns the non-generic enumerator into a string sequence; a null Current becomes an empty
        /// string.
        /// </summary>
        private static IEnumerable<string> TextElements(TextElementEnumerator enumerator)
        {
            while (enumerator.MoveNext())
            {
                var element = enumerator.Current;
                yield return element == null ? string.Empty : element.ToString();
            }
        }

        internal static Cell PadLeft(Cell a, Cell b, Cell c)
        {
            var text = a.ReadAsText();
            var oldValue = b.ReadAsText();
            if (c is Cell.Number value)
            {
                var instanceNum = value.Item.ConvertToInteger();
                // The width must be positive and the pad argument exactly one character long, or
                // the method returns an error.
                if (instanceNum != null && instanceNum.Value > 0 && oldValue.Length == 1)
                {
                    var text4 = text;
                    var delim = oldValue;
                    // string.PadLeft only adds characters: "7", "0", 3 gives "007", while text
                    // already at or beyond the width comes back unchanged.
                    return Cell.NewText(text4.PadLeft(instanceNum.Value, delim[0]));
                }
            }

            return Cell.NewError(Strings.Get(744119694));
        }
        internal static Cell PadRight(Cell a, Cell b, Cell c)
        {
            var text = a.ReadAsText();
            var oldValue = b.ReadAsText();
            if (c is Cell.Number value)
            {
                var instanceNum = value.Item.ConvertToInteger();
                // Same rules as PadLeft. "ab", ".", 4 gives "ab..".
                if (instanceNum != null && instanceNum.Value > 0 && oldValue.Length == 1)
                {
                    var text4 = text;
                    var delim = oldValue;
                    return Cell.NewText(text4.PadRight(instanceNum.Value, delim[0]));
                }
            }
            return Cell.NewError(Strings.Get(744119618));
        }
        internal static Cell RemoveText(Cell a, Cell b)
        {
            var text = a.ReadAsText();
            var oldValue = b.ReadAsText();
            // If either the text or the piece to remove is empty, the original cell is returned.
            if (text.Length > 0 && oldValue.Length > 0)
            {                
                // Every occurrence of b is deleted with an ordinal replace, so "a--b" with "-"
                // gives "ab".
                return Cell.NewText((new Func<string, string, string>((x, y) => x.Replace(y, string.Empty))(text, oldValue)));
            }
            return a;
        }
        
        internal static Cell RemoveChars(Cell a, Cell b)
        {
            var text = a.ReadAsText();
            var chars = b.ReadAsText();
            if (text.Length > 0 && chars.Length > 0)
            {
                var text2 = text;
                // The loop walks the source text (chars2 is the text, not the character list) one
                // character at a time.
                var chars2 = text2;
                var stringBuilder = new StringBuilder();
                var num = 0;
                var num2 = chars2.Length - 1;
                if (num2 >= num)
                {
                    do
                    {
                        var text3 = chars2.Substring(num, 1);
                        // A character is dropped when it appears anywhere in b, so "a-b_c" with
                        // "-_" gives "abc".
                        if (!chars.Contains(text3))
                        {
                            stringBuilder.Append(text3);
                        }

                        num++;
                    } while (num != num2 + 1);
                }

                return Cell.NewText(stringBuilder.ToString());
            }
            return a;
        }
        internal static Cell KeepChars(Cell a, Cell b)
        {            
            var text = a.ReadAsText();
            var chars = b.ReadAsText();
            if (text.Length > 0 && chars.Length > 0)
            {                        
                var chars2 = text;
                var stringBuilder = new StringBuilder();
                var num = 0;
                var num2 = chars2.Length - 1;
                if (num2 >= num)
                {
                    do
                    {
                        var text3 = chars2.Substring(num, 1);
                        // The inverse of RemoveChars: only characters listed in b survive, so
                        // "a1b2" with "0123456789" gives "12".
                        if (chars.Contains(text3))
                        {
                            stringBuilder.Append(text3);
                        }

                        num++;
                    } while (num != num2 + 1);
                }

                return Cell.NewText(stringBuilder.ToString());
            }
            
            // This is reached only when the text or b is empty. An empty b means nothing can be
            // kept, giving Nothing; otherwise the text was empty and the original cell is
            // returned.
            var text2 = b.ReadAsText();                
            if (text2.Length == 0)
            {
                return Cell.Nothing;
            }
            return a;
        }
        internal static Cell CountOccurrences(Cell a, Cell b)
        {
            var text = a.ReadAsText();
            var text2 = b.ReadAsText();
            // An empty pattern is an error, since it would both fail Replace and divide by zero.
            if (text2.Length > 0)
            {
                var text3 = text;
                var value = text2;
                // Counts non-overlapping occurrences from the length lost by deleting them.
                // "banana" with "an" leaves "ba", so (6 - 2) / 2 = 2. "aaa" with "aa" leaves "a",
                // so (3 - 1) / 2 = 1.
                return Cell.NewNumber(Convert.ToDecimal((text3.Length - text3.Replace(value, string.Empty).Length) / value.Length));
            }
            return Cell.NewError(Strings.Get(744119764));
        }

        internal static Cell Distance(Cell a, Cell b)
        {
            var text = a.ReadAsText();
            var other = b.ReadAsText();
            // The integer from EditDistance.DamerauLevenshtein is converted to a decimal number
            // cell.
            return Cell.NewNumber(Convert.ToDecimal(EditDistance.DamerauLevenshtein(text, other, 100)));
        }

        internal static Cell Value(Cell a)
        {
            var text = a.ReadAsText();
            decimal number;
            // NumberStyles.Float with the invariant culture accepts surrounding whitespace, a
            // leading sign, '.' as the decimal point and an exponent, but no thousands separators.
            // "1.5e3" parses to 1500.
            if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return Cell.NewNumber(number);
            }
            // On failure, the input text is inserted into an F# printf format taken from
            // Strings.Get, and the resulting message becomes the error.
            var format = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(Strings.Get(744099199));
            return Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(format).Invoke(text));
        }
     
        internal static Cell Proper(Cell a)
        {
            var text = a.ReadAsText();
            // ToTitleCase leaves all-uppercase words unchanged, so "hello WORLD" becomes "Hello
            // WORLD".
            return Cell.NewText(CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text));
        }
        
        /// <summary>
        /// Hands out the shared function object so callers can apply it as an F# function value.
        /// </summary>
        internal static FSharpFunc<Cell, Cell> Clean =>
            clean;

        /// <summary>
        /// Membership set consulted by CleanFunc for every character other than tab and newline.
        /// </summary>
        internal static HashSet<char> ControlCharacterSet =>
            controlCharacterSet;

        internal static IEnumerable<char> ControlCharacters =>
            controlCharacters;

        internal static Cell StripEnds(Cell a)
        {
            // Removes the first and last characters: "[x]" gives "x", and two characters give
            // Nothing. Shorter text and non-text cells are returned unchanged.
            if (a is Cell.Text value)
            {
                var text = value.Item;
                if (text.Length > 2)
                {
                    return Cell.NewText(text.Substring(1, text.Length - 2));
                }
                if (text.Length == 2)
                {
                    return Cell.Nothing;
                }
            }
            return a;
        }

        internal static Cell Code(Cell a)
        {
            if (a is Cell.Text value)
            {
                var text = value.Item;
                if (text.Length > 0)
                {
                    // Only the first UTF-16 code unit is encoded. A lone surrogate is encoded by
                    // UTF-8 as the 3-byte replacement character and so reaches the error branch.
                    var bytes = Encoding.UTF8.GetBytes(text.Substring(0, 1));
                    switch (bytes.Length)
                    {
                        // One UTF-8 byte means U+0000 to U+007F, and the byte is the code.
                        case 1:
                            return Cell.NewNumber(Convert.ToDecimal(bytes[0]));
                        // Two bytes means U+0080 to U+07FF, so the UTF-16 value is returned: "é"
                        // gives 233. Three or more bytes give the error.
                        case 2:
                            return Cell.NewNumber(Convert.ToDecimal((ushort)text[0]));
                        default:
                            return Cell.NewError(Strings.Get(744119673));
                    }
                }
                // Empty text and non-text cells each have their own error message.
                return Cell.NewError(Strings.Get(744119566));
            }
            return Cell.NewError(Strings.Get(744119837));
        }

        internal static FSharpFunc<Cell, Cell> RegexIsMatch(Cell a)
        {
            // The Regex is built once here and reused on every call of the returned function. A
            // malformed pattern string makes the Regex constructor throw ArgumentException instead
            // of producing an error cell.
            if (a is Cell.Text value)
            {
                // An empty pattern, and a non-text pattern below, produce functions that return
                // the same error for every input.
                if (string.Equals(value.Item, string.Empty))
                {
                    return new EmptyIsMatchPattern();
                }

                var pattern = value.Item;
                var System = new Regex(pattern, RegexOptions.Compiled);
                return new IsMatchFunc(System);
            }

            return new InvalidIsMatchPattern();
        }
        internal static FSharpFunc<Cell, Cell> RegexExtract(Cell a)
        {
            // Same pattern handling as RegexIsMatch, but the returned function extracts the
            // matched text.
            if (a is Cell.Text value)
            {
                if (string.Equals(value.Item, string.Empty))
                {
                    return new EmptyExtractPattern();
                }

                var pattern = value.Item;
                var System = new Regex(pattern, RegexOptions.Compiled);
                return new ExtractFunc(System);
            }

            return new InvalidExtractPattern();
        }
        internal static FSharpFunc<Tuple<Cell, Cell>, Cell> RegexReplace(Cell a)
        {
            // Same pattern handling as RegexIsMatch; the returned function takes the input and
            // replacement cells as a tuple.
            if (a is Cell.Text value)
            {
                if (string.Equals(value.Item, string.Empty))
                {
                    return new EmptyReplacePattern();
                }
                var pattern = value.Item;
                var System = new Regex(pattern, RegexOptions.Compiled);
                return new ReplaceFunc(System);
            }

            return new InvalidReplacePattern();
        }

        internal static string Description()
        {
            return Strings.Get(744103896);
        }

        internal static Regex TextPattern =>
            textPattern;
         
        internal static Cell MatchesTextPattern(Cell a)
        {
            if (a is Cell.Text value)
            {
                // True only when the first match found is non-empty, so a pattern whose first
                // match has zero length counts as no match. Non-text cells give false.
                return Cell.NewBoolean(TextPattern.Match(value.Item).Length > 0);
            }
            return Cell.NewBoolean(false);
        }

        /// <summary>
        /// Converts an int to a char by explicit cast, with none of the 65535 range check that
        /// Character applies.
        /// </summary>
        internal sealed class IntToChar : FSharpFunc<int, char>
        {
            internal IntToChar()
            {
            }

            public override char Invoke(int a)
            {
                return (char)a;
            }
        }

        /// <summary>
        /// Returned for an empty pattern. It ignores its argument and returns the error shared by
        /// all three empty-pattern classes.
        /// </summary>
        internal sealed class EmptyIsMatchPattern : FSharpFunc<Cell, Cell>
        {
            internal EmptyIsMatchPattern()
            {
            }

            public override Cell Invoke(Cell a)
            {
                return Cell.NewError(Strings.Get(744119934));
            }
        }

        internal sealed class IsMatchFunc : FSharpFunc<Cell, Cell>
        {
            /// <summary>
            /// The compiled regex supplied at construction; Regex matching methods may be used from
            /// several threads on one instance.
            /// </summary>
            public Regex regex;

            internal IsMatchFunc(Regex a)
            {
                regex = a;
            }

            public override Cell Invoke(Cell a)
            {
                // Non-text input gives the same error message that Code uses for a non-text cell.
                if (a is Cell.Text value)
                {
                    // True when the pattern matches anywhere in the text.
                    return Cell.NewBoolean(regex.IsMatch(value.Item));
                }
                return Cell.NewError(Strings.Get(744119837));
            }
        }

        /// <summary>
        /// Returned for a non-text pattern. Every input gets the error shared by all three
        /// invalid-pattern classes.
        /// </summary>
        internal sealed class InvalidIsMatchPattern : FSharpFunc<Cell, Cell>
        {
            internal InvalidIsMatchPattern()
            {
            }

            public override Cell Invoke(Cell a)
            {
                return Cell.NewError(Strings.Get(744120261));
            }
        }

        internal sealed class EmptyExtractPattern : FSharpFunc<Cell, Cell>
        {
            internal EmptyExtractPattern()
            {
            }

            public override Cell Invoke(Cell a)
            {
                return Cell.NewError(Strings.Get(744119934));
            }
        }

        internal sealed class ExtractFunc : FSharpFunc<Cell, Cell>
        {
            public Regex regex;

            internal ExtractFunc(Regex a)
            {
                regex = a;
            }

            public override Cell Invoke(Cell a)
            {
                if (a is Cell.Text value)
                {
                    var match = regex.Match(value.Item);
                    if (match.Success)
                    {
                        // Only the whole text of the first match is returned, not its groups; no
                        // match gives Nothing.
                        return Cell.NewText(match.Value);
                    }
                    return Cell.Nothing;
                }
                return Cell.NewError(Strings.Get(744119837));
            }
        }

        internal sealed class InvalidExtractPattern : FSharpFunc<Cell, Cell>
        {
            internal InvalidExtractPattern()
            {
            }

            public override Cell Invoke(Cell a)
            {
                return Cell.NewError(Strings.Get(744120261));
            }
        }

        internal sealed class EmptyReplacePattern : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal EmptyReplacePattern()
            {
            }

            public override Cell Invoke(Tuple<Cell, Cell> a)
            {
                return Cell.NewError(Strings.Get(744119934));
            }
        }

        internal sealed class ReplaceFunc : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            public Regex regex;

            internal ReplaceFunc(Regex a)
            {
                regex = a;
            }

            public override Cell Invoke(Tuple<Cell, Cell> a)
            {
                // Both the input and the replacement must be text; any other combination gives the
                // non-text error.
                if (a.Item1 is Cell.Text input && a.Item2 is Cell.Text replacement)
                {
                    // Every match is replaced, and the replacement may use .NET substitutions such
                    // as $1 for group 1.
                    return Cell.NewText(regex.Replace(input.Item, replacement.Item));
                }
                return Cell.NewError(Strings.Get(744119837));
            }
        }

        internal sealed class InvalidReplacePattern : FSharpFunc<Tuple<Cell, Cell>, Cell>
        {
            internal InvalidReplacePattern()
            {
            }

            public override Cell Invoke(Tuple<Cell, Cell> a)
            {
                return Cell.NewError(Strings.Get(744120261));
            }
        }

        internal sealed class CleanFunc : FSharpFunc<Cell, Cell>
        {
            internal CleanFunc()
            {
            }

            public override Cell Invoke(Cell a)
            {
                if (a is Cell.Text value)
                {
                    var text = value.Item;
                    if (text.Length > 0)
                    {
                        var builder = new StringBuilder();
                        foreach (var c in text)
                        {
                            // Tab and newline are tested before the set, so they become spaces
                            // even if ControlCharacterSet contains them. Any other character in
                            // the set is dropped, and all remaining characters are kept.
                            if (c == '\t' || c == '\n')
                            {
                                builder.Append(' ');
                            }
                            else if (!ControlCharacterSet.Contains(c))
                            {
                                builder.Append(c);
                            }
                        }
                        return Cell.NewText(builder.ToString());
                    }
                }
                // Empty text and non-text cells come back unchanged.
                return a;
            }
        }
    }
}
