/*
 * Splits delimited text from a TextReader into rows, one string array per row, using a
 * per-character state machine. LineStart marks the start of a field, Unquoted and Quoted collect
 * field text, and AfterQuote skips input after a closing quote. A row is yielded at each line
 * break that ends pending fields, and once more at end of input for any leftover fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace Morph.CSContracts.Util
{
    public partial class CsvUtil
    {
        /// <summary>
        /// Characters are read only while the caller enumerates, so the reader must stay open until
        /// enumeration ends. Cancellation is checked before each character and surfaces from
        /// MoveNext as OperationCanceledException. Each yielded array is a copy, so clearing parts
        /// does not change it.
        /// </summary>
        public IEnumerable<string[]> SplitLine(TextReader fs, CancellationToken ctoken = default(CancellationToken))
        {
            int charCode = -1;
            ParserState aState = ParserState.LineStart;
            StringBuilder builder = new StringBuilder();
            List<string> parts = new List<string>();
            while ((charCode = fs.Read()) != -1)
            {
                ctoken.ThrowIfCancellationRequested();
                switch (aState)
                {
                    case ParserState.LineStart:
                        if (charCode == this.Delimiter)
                        {
                            parts.Add(string.Empty);
                            break;
                        }
                        if (!CsvUtil.IsLineBreak(charCode))
                        {
                            if (charCode != this.Quote)
                            {
                                aState = ParserState.Unquoted;
                                builder.Append((char)charCode);
                            }
                            else
                            {
                                aState = ParserState.Quoted;
                            }
                            break;
                        }
                        // A line break with nothing pending, as in a blank line or consecutive
                        // line-break characters, yields no row.
                        if ((builder.Length == 0) && !parts.Any<string>())
                        {
                            break;
                        }
                        // This point is reached after a trailing delimiter, so the row gets an
                        // empty last field: a,b, then a line break yields a, b and an empty
                        // string.
                        parts.Add(builder.ToString());
                        builder.Clear();
                        if (!parts.Any<string>())
                        {
                            break;
                        }
                        yield return parts.ToArray();
                        parts.Clear();
                        aState = ParserState.LineStart;
                        break;

                    // Characters, including any quote, are taken literally until a delimiter or
                    // line break, with no trimming.
                    case ParserState.Unquoted:
                        if (charCode == this.Delimiter)
                        {
                            parts.Add(builder.ToString());
                            builder.Clear();
                            aState = ParserState.LineStart;
                            break;
                        }
                        if (!CsvUtil.IsLineBreak(charCode))
                        {
                            builder.Append((char)charCode);
                            break;
                        }
                        parts.Add(builder.ToString());
                        builder.Clear();
                        if (parts.Any<string>())
                        {
                            yield return parts.ToArray();
                            parts.Clear();
                        }
                        aState = ParserState.LineStart;
                        break;

                    case ParserState.Quoted:
                        if (charCode == this.Quote)
                        {
                            // A doubled quote is one literal quote, and any other quote closes the
                            // field, which is stored at once. Delimiters and line breaks inside
                            // quotes are kept as text.
                            if (fs.Peek() == this.Quote)
                            {
                                fs.Read();
                                builder.Append(this.Quote);
                            }
                            else
                            {
                                aState = ParserState.AfterQuote;
                                parts.Add(builder.ToString());
                                builder.Clear();
                            }
                            break;
                        }
                        builder.Append((char)charCode);
                        break;

                    // Anything between a closing quote and the next delimiter or line break is
                    // dropped, so "ab"x,c gives ab and c.
                    case ParserState.AfterQuote:
                        if (CsvUtil.IsLineBreak(charCode))
                        {
                            if (parts.Any<string>())
                            {
                                yield return parts.ToArray();
                                parts.Clear();
                            }
                            aState = ParserState.LineStart;
                        }
                        else if (charCode == this.Delimiter)
                        {
                            aState = ParserState.LineStart;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Flushes an unfinished field, or the empty last field left by a trailing delimiter,
            // so the final row is kept even when the input lacks a closing line break.
            if ((builder.Length != 0) || ((aState == ParserState.LineStart) && parts.Any<string>()))
            {
                parts.Add(builder.ToString());
                builder.Clear();
            }
            if (parts.Any<string>())
            {
                yield return parts.ToArray();
            }
        }
    }
}
