/*
 * Implements small built-in functions for an expression language whose values are
 * Morph.FSContracts.Cell cases (Nothing, Boolean, Number, Text, Error). Each method takes its
 * arguments as already evaluated Cells and returns a new or passed-through Cell, and most bad
 * input is reported as an Error cell instead of an exception. The list functions funMatch, funIn
 * and funPick all split the list text on the exact delimiter string and keep empty entries, so
 * their positions agree with each other. StringEqualityFunc exists to give funMatch an F#
 * predicate for ArrayModule.TryFindIndex. No method keeps state between calls; only funUser and
 * funGuid depend on something other than their arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Expressions.Library.Evaluation.Functions
{
    /// <summary>
    /// Stateless static container, so functions can be called in any order and from any thread
    /// without setup.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class FunctionsMisc
    {
        /// <summary>
        /// Nothing is the value the emptiness checks below (funIfEmpty, funIsEmpty, funCoalesce,
        /// the path functions) treat as a missing input.
        /// </summary>
        public static global::Morph.FSContracts.Cell funEmpty()
        {
            return global::Morph.FSContracts.Cell.Nothing;
        }

        public static global::Morph.FSContracts.Cell funTrue()
        {
            return global::Morph.FSContracts.Cell.NewBoolean(true);
        }

        public static global::Morph.FSContracts.Cell funFalse()
        {
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        public static global::Morph.FSContracts.Cell funUser()
        {
            return global::Morph.FSContracts.Cell.NewText(string.Concat(Environment.UserDomainName, @"\", Environment.UserName));
        }

        /// <summary>
        /// Both branches arrive already evaluated, so this only selects one of them. There is no
        /// truthiness: a Number such as 1 or a Text "true" as condition gives the error, not a
        /// branch.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIf(global::Morph.FSContracts.Cell condition, global::Morph.FSContracts.Cell a, global::Morph.FSContracts.Cell b)
        {
            if (condition.IsBoolean)
            {
                var flag = (global::Morph.FSContracts.Cell.Boolean)condition;
                if (flag.Item)
                {
                    return a;
                }
                return b;
            }
            return global::Morph.FSContracts.Cell.NewError("First argument is not boolean");
        }

        /// <summary>
        /// Same condition rule as funIf, but a false condition yields Nothing instead of a second
        /// branch.
        /// </summary>
        public static global::Morph.FSContracts.Cell funWhen(global::Morph.FSContracts.Cell condition, global::Morph.FSContracts.Cell a)
        {
            if (condition.IsBoolean)
            {
                var flag = (global::Morph.FSContracts.Cell.Boolean)condition;
                if (flag.Item)
                {
                    return a;
                }
                return global::Morph.FSContracts.Cell.Nothing;
            }
            return global::Morph.FSContracts.Cell.NewError("First argument is not boolean");
        }

        /// <summary>
        /// Nothing and zero-length text count as empty; text of spaces such as " ", zero, false and
        /// Error cells are returned unchanged. Keep this rule in step with funIsEmpty.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIfEmpty(global::Morph.FSContracts.Cell value, global::Morph.FSContracts.Cell fallback)
        {
            if (value.IsNothing)
            {
                return fallback;
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                if (text.Item.Length == 0)
                {
                    return fallback;
                }
                return value;
            }
            return value;
        }

        /// <summary>
        /// Uses exactly the emptiness rule of funIfEmpty, so funIsEmpty(x) is true exactly when
        /// funIfEmpty(x, y) returns y.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIsEmpty(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNothing)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                if (text.Item.Length == 0)
                {
                    return global::Morph.FSContracts.Cell.NewBoolean(true);
                }
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        public static global::Morph.FSContracts.Cell funIsError(global::Morph.FSContracts.Cell value)
        {
            if (value.IsError)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        /// <summary>
        /// Only an Error triggers the fallback; Nothing and empty text are returned as they are.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIfError(global::Morph.FSContracts.Cell a, global::Morph.FSContracts.Cell b)
        {
            if (a.IsError)
            {
                return b;
            }
            return a;
        }

        public static global::Morph.FSContracts.Cell funIsNum(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNumber)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        public static global::Morph.FSContracts.Cell funIsText(global::Morph.FSContracts.Cell value)
        {
            if (value.IsText)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        public static global::Morph.FSContracts.Cell funIsBoolean(global::Morph.FSContracts.Cell value)
        {
            if (value.IsBoolean)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        /// <summary>
        /// Every case is converted through the Cell's Content property, so the exact text for
        /// numbers, booleans and errors is decided by Cell, not here.
        /// </summary>
        public static global::Morph.FSContracts.Cell funAsText(global::Morph.FSContracts.Cell r)
        {
            return global::Morph.FSContracts.Cell.NewText(r.Content);
        }

        /// <summary>
        /// Numbers pass through, text is parsed, booleans are mapped, and everything else becomes
        /// an Error. funIsNumeric must accept exactly the inputs that get a Number here.
        /// </summary>
        public static global::Morph.FSContracts.Cell funAsNumber(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNumber)
            {
                return value;
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var val = text.Item;
                // InvariantCulture with NumberStyles.Number allows surrounding whitespace, a
                // leading or trailing sign, ',' as group separator and '.' as decimal point, but
                // no exponent: "1,234.5" gives 1234.5, while "1e3" and "1.234,5" fail.
                if (decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result))
                {
                    return global::Morph.FSContracts.Cell.NewNumber(result);
                }
                // The failing text is put into the message in place of %s.
                return global::Morph.FSContracts.Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The conversion of the input text '%s' to a numeric value failed.\r\nCheck that the text does have the correct format expected for a number.")).Invoke(val));
            }
            if (value.IsBoolean)
            {
                var flag = (global::Morph.FSContracts.Cell.Boolean)value;
                var item = flag.Item;
                decimal number;
                if (item)
                {
                    // True maps to -1 and false to 0, not to 1 and 0.
                    number = -1.0m;
                }
                else
                {
                    number = 0.0m;
                }
                return global::Morph.FSContracts.Cell.NewNumber(number);
            }
            // Reached for Nothing and Error inputs; the message shows value.ToString() in place of
            // %s.
            return global::Morph.FSContracts.Cell.NewError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("The conversion of the input text '%s' to a numeric value failed.\r\nCheck that the text does have the correct format expected for a number.")).Invoke(value.ToString()));
        }

        /// <summary>
        /// Mirrors the branches of funAsNumber case by case: true for numbers, for text that
        /// decimal.TryParse accepts with the same style and culture, and for any boolean.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIsNumeric(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNumber)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var val = text.Item;
                return global::Morph.FSContracts.Cell.NewBoolean(decimal.TryParse(val, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal _));
            }
            if (value.IsBoolean)
            {
                return global::Morph.FSContracts.Cell.NewBoolean(true);
            }
            return global::Morph.FSContracts.Cell.NewBoolean(false);
        }

        /// <summary>
        /// Turns the cell into a byte buffer according to its case and returns the MurMurHash3 hash
        /// of those bytes as text. Text and Error both use UTF-16 little-endian bytes of their
        /// string, so Text "x" and Error "x" give the same hash.
        /// </summary>
        public static global::Morph.FSContracts.Cell funHash128(global::Morph.FSContracts.Cell r)
        {
            byte[] buffer;
            if (r.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)r;
                var item = text.Item;
                buffer = Encoding.Unicode.GetBytes(item);
            }
            else if (r.IsBoolean)
            {
                var flag = (global::Morph.FSContracts.Cell.Boolean)r;
                int value;
                if (flag.Item)
                {
                    // A boolean is hashed as the four bytes of int.MaxValue or int.MinValue.
                    value = int.MaxValue;
                }
                else
                {
                    value = int.MinValue;
                }
                buffer = BitConverter.GetBytes(value);
            }
            else if (r.IsNothing)
            {
                // Nothing is hashed as a single zero byte.
                buffer = new byte[1];
            }
            else if (r.IsError)
            {
                var error = (global::Morph.FSContracts.Cell.Error)r;
                var remarks = error.Item;
                buffer = Encoding.Unicode.GetBytes(remarks);
            }
            else
            {
                var number = (global::Morph.FSContracts.Cell.Number)r;
                var item2 = number.Item;
                // Dividing by one written with 28 zeros removes trailing zeros from the scale, so
                // 1.50m and 1.5m give the same bits and the same hash. decimal.GetBits returns
                // four ints, which become 16 bytes in the concatenated buffer.
                var bits = decimal.GetBits(item2 / 1.0000000000000000000000000000m);
                var array = new byte[bits.Length][];
                for (var i = 0; i < array.Length; i++)
                {
                    array[i] = BitConverter.GetBytes(bits[i]);
                }
                buffer = ArrayModule.Concat<byte>(array);
            }
            var data = buffer;
            var murMurHash = new MurMurHash3();
            return global::Morph.FSContracts.Cell.NewText(murMurHash.ComputeHash(data));
        }

        /// <summary>
        /// Returns the 1-based position of the first entry that equals the pattern (ordinal,
        /// case-sensitive), or 0 when none does. Example: pattern "b", list "a;b;b", delimiter ";"
        /// finds index 1 and returns 2; pattern "" in "a;;b" returns 2 because empty entries are
        /// kept.
        /// </summary>
        public static global::Morph.FSContracts.Cell funMatch(global::Morph.FSContracts.Cell patternCell, global::Morph.FSContracts.Cell listCell, global::Morph.FSContracts.Cell delimiterCell)
        {
            var pattern = Shared.CellText(patternCell);
            var scopeDelimited = Shared.CellText(listCell);
            var delimiter = Shared.CellText(delimiterCell);
            var fSharpOption = ArrayModule.TryFindIndex<string>(new StringEqualityFunc(pattern), scopeDelimited.Split(new string[1] { delimiter }, StringSplitOptions.None));
            int v;
            // An F# None option is null here, meaning no entry matched.
            if (fSharpOption == null)
            {
                v = 0;
            }
            else
            {
                var instance = fSharpOption.Value;
                v = instance + 1;
            }
            return global::Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(v));
        }

        /// <summary>
        /// Same splitting and ordinal comparison as funMatch; the loop stops at the first equal
        /// entry, so the result is true exactly when funMatch would return a number above 0.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIn(global::Morph.FSContracts.Cell patternCell, global::Morph.FSContracts.Cell listCell, global::Morph.FSContracts.Cell delimiterCell)
        {
            var pattern = Shared.CellText(patternCell);
            var scopeDelimited = Shared.CellText(listCell);
            var delimiter = Shared.CellText(delimiterCell);
            var array = scopeDelimited.Split(new string[1] { delimiter }, StringSplitOptions.None);
            var found = false;
            var index = 0;
            while (!found && index < array.Length)
            {
                found = string.Equals(array[index], pattern);
                index++;
            }
            return global::Morph.FSContracts.Cell.NewBoolean(found);
        }

        /// <summary>
        /// Picks the entry at a 1-based position. Example: position 2 with "a;b;c" and ";" gives
        /// "b", while position 4 gives Nothing. A non-number position, a value that Helper.TryToInt
        /// returns no result for, or a position of zero or below all give the "Input outside scope"
        /// error.
        /// </summary>
        public static global::Morph.FSContracts.Cell funPick(global::Morph.FSContracts.Cell positionCell, global::Morph.FSContracts.Cell listCell, global::Morph.FSContracts.Cell delimiterCell)
        {
            if (positionCell.IsNumber)
            {
                var number = (global::Morph.FSContracts.Cell.Number)positionCell;
                FSharpOption<int> fSharpOption = global::Morph.FSContracts.Helper.TryToInt(number.Item);
                if (fSharpOption != null)
                {
                    var val = Shared.CellText(listCell);
                    var val2 = Shared.CellText(delimiterCell);
                    if (fSharpOption.Value > 0)
                    {
                        var objA = val;
                        var delimiter = val2;
                        var value = fSharpOption.Value;
                        var array = objA.Split(new string[1] { delimiter }, StringSplitOptions.None);
                        // A positive position past the last entry is not an error; it yields
                        // Nothing.
                        if (array.Length >= value)
                        {
                            return global::Morph.FSContracts.Cell.NewText(array[value - 1]);
                        }
                        return global::Morph.FSContracts.Cell.Nothing;
                    }
                }
            }
            return global::Morph.FSContracts.Cell.NewError("Input outside scope");
        }

        /// <summary>
        /// The message text becomes the error text; a blank or all-whitespace message gets the
        /// default text instead.
        /// </summary>
        public static global::Morph.FSContracts.Cell funError(global::Morph.FSContracts.Cell message)
        {
            var val = Shared.CellText(message);
            if (!string.IsNullOrWhiteSpace(val))
            {
                var remainder = val;
                return global::Morph.FSContracts.Cell.NewError(remainder);
            }
            return global::Morph.FSContracts.Cell.NewError("User defined error");
        }

        /// <summary>
        /// Returns the last path part without its extension, e.g. "C:\dir\report.csv" gives
        /// "report". Nothing passes through, and any exception from Path becomes an Error cell.
        /// </summary>
        public static global::Morph.FSContracts.Cell funFileName(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNothing)
            {
                return global::Morph.FSContracts.Cell.Nothing;
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var path = text.Item;
                global::Morph.FSContracts.Cell result;
                try
                {
                    result = global::Morph.FSContracts.Cell.NewText(Path.GetFileNameWithoutExtension(path));
                }
                catch (Exception)
                {
                    result = global::Morph.FSContracts.Cell.NewError("Not a valid format for a file name");
                }
                return result;
            }
            return global::Morph.FSContracts.Cell.NewError("Not a valid format for a file name");
        }

        /// <summary>
        /// Path.Combine joins the parts, or returns the file part alone when it is rooted.
        /// GetFullPath then resolves the result against the process's current directory and
        /// collapses "..": "C:\data" with "..\out.txt" gives "C:\out.txt".
        /// </summary>
        public static global::Morph.FSContracts.Cell funCombinePath(global::Morph.FSContracts.Cell directoryCell, global::Morph.FSContracts.Cell fileCell)
        {
            var val = Shared.CellText(directoryCell);
            var val2 = Shared.CellText(fileCell);
            try
            {
                return global::Morph.FSContracts.Cell.NewText(Path.GetFullPath(Path.Combine(val, val2)));
            }
            catch (Exception)
            {
                return global::Morph.FSContracts.Cell.NewError("Not a valid directory and file name");
            }
        }

        /// <summary>
        /// Path.GetDirectoryName returns null for a root such as "C:\", and that is turned into
        /// empty text; a bare "file.txt" also gives empty text.
        /// </summary>
        public static global::Morph.FSContracts.Cell funDirectory(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNothing)
            {
                return global::Morph.FSContracts.Cell.Nothing;
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var path = text.Item;
                global::Morph.FSContracts.Cell result;
                try
                {
                    result = global::Morph.FSContracts.Cell.NewText(Path.GetDirectoryName(path) ?? string.Empty);
                }
                catch (Exception)
                {
                    result = global::Morph.FSContracts.Cell.NewError("Not a valid directory and name");
                }
                return result;
            }
            return global::Morph.FSContracts.Cell.NewError("Not a valid directory and name");
        }

        /// <summary>
        /// Unlike the other path functions, Nothing is not passed through here; it gets the
        /// text-format error.
        /// </summary>
        public static global::Morph.FSContracts.Cell funIsPathRooted(global::Morph.FSContracts.Cell value)
        {
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var path = text.Item;
                global::Morph.FSContracts.Cell result;
                try
                {
                    result = global::Morph.FSContracts.Cell.NewBoolean(Path.IsPathRooted(path));
                }
                catch (Exception)
                {
                    result = global::Morph.FSContracts.Cell.NewError("Not a valid directory and name");
                }
                return result;
            }
            return global::Morph.FSContracts.Cell.NewError("Not a valid text format for path name");
        }

        /// <summary>
        /// The extension keeps its leading dot, e.g. ".csv"; a path without an extension gives
        /// empty text.
        /// </summary>
        public static global::Morph.FSContracts.Cell funFileExtension(global::Morph.FSContracts.Cell value)
        {
            if (value.IsNothing)
            {
                return global::Morph.FSContracts.Cell.Nothing;
            }
            if (value.IsText)
            {
                var text = (global::Morph.FSContracts.Cell.Text)value;
                var path = text.Item;
                global::Morph.FSContracts.Cell result;
                try
                {
                    result = global::Morph.FSContracts.Cell.NewText(Path.GetExtension(path));
                }
                catch (Exception)
                {
                    result = global::Morph.FSContracts.Cell.NewError("Not a valid format for a file name");
                }
                return result;
            }
            return global::Morph.FSContracts.Cell.NewError("Not a valid format for a file name");
        }

        /// <summary>
        /// Returns the first argument that is not Nothing, checking the longest all-Nothing prefix
        /// first. Empty text and Error cells count as values: with c1 Nothing and c2 empty text, c2
        /// is returned. When all six are Nothing, c6 is returned, which is Nothing.
        /// </summary>
        public static global::Morph.FSContracts.Cell funCoalesce(global::Morph.FSContracts.Cell c1, global::Morph.FSContracts.Cell c2, global::Morph.FSContracts.Cell c3, global::Morph.FSContracts.Cell c4, global::Morph.FSContracts.Cell c5, global::Morph.FSContracts.Cell c6)
        {
            if (c1.IsNothing && c2.IsNothing && c3.IsNothing && c4.IsNothing && c5.IsNothing)
            {
                return c6;
            }
            if (c1.IsNothing && c2.IsNothing && c3.IsNothing && c4.IsNothing)
            {
                return c5;
            }
            if (c1.IsNothing && c2.IsNothing && c3.IsNothing)
            {
                return c4;
            }
            if (c1.IsNothing && c2.IsNothing)
            {
                return c3;
            }
            if (c1.IsNothing)
            {
                return c2;
            }
            return c1;
        }

        /// <summary>
        /// A new random GUID on each call, as text in the default hyphenated 36-character form, so
        /// the result differs between evaluations.
        /// </summary>
        public static global::Morph.FSContracts.Cell funGuid()
        {
            var guid = Guid.NewGuid();
            return global::Morph.FSContracts.Cell.NewText(guid.ToString());
        }

        /// <summary>
        /// F# function object handed to ArrayModule.TryFindIndex by funMatch; it must compare the
        /// same way funIn does, so both functions agree on which entries match.
        /// </summary>
        [Serializable]
        internal sealed class StringEqualityFunc : FSharpFunc<string, bool>
        {
            /// <summary>
            /// The pattern every candidate entry is compared against; set once by the constructor.
            /// </summary>
            public string Expected;

            internal StringEqualityFunc(string expected)
            {
                Expected = expected;
            }

            /// <summary>
            /// string.Equals here is ordinal and case-sensitive, so "B" does not match "b".
            /// </summary>
            public override bool Invoke(string value)
            {
                return string.Equals(value, Expected);
            }
        }
    }
}
