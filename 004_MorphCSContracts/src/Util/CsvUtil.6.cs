/*
 * Parses CSV text from a TextReader one character at a time with a four-state machine, yielding
 * each completed row as a string array. Results are produced lazily, so reading and cancellation
 * happen only as the caller enumerates. Delimiter, Quote and IsNewLine decide how each character
 * is classified, and a row is emitted on a newline or at end of stream.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.FSContracts.Base;

namespace Morph.CSContracts.Util
{
    public partial class CsvUtil
    {
        /// <summary>
        /// <para>Reads the parsed field values from a CSV formatted stream in C#</para>
        /// </summary>
        /// <param name="stream">an input stream defined as a TextReader</param>
        /// <param name="cancellationToken">stops the reading when cancellation is requested</param>
        /// <returns></returns>
        public IEnumerable<string[]> ReadCsv(TextReader stream, CancellationToken cancellationToken)
        {
            var state = ParserState.Start;
            var curField = new StringBuilder();
            var fields = new List<string>();

            for (var c = stream.Read(); c != -1; c = stream.Read())
            {
                // Checked before every character, so cancellation can stop mid-row; rows already
                // yielded stay with the caller.
                cancellationToken.ThrowIfCancellationRequested();
                switch (state)
                {
                    // A delimiter at the start of a field means that field is empty, as in "a,,b",
                    // which gives ["a","","b"].
                    case ParserState.Start when (c == Delimiter):
                        fields.Add(string.Empty);
                        continue;
                    case ParserState.Start when (IsNewLine(c)):
                        // A newline with nothing pending is skipped as a blank line. After a
                        // trailing delimiter it adds an empty last field, so "a,\n" yields
                        // ["a",""].
                        if (curField.Length == 0 && !fields.Any()) continue;
                        fields.Add(curField.ToString());
                        curField.Clear();
                        if (!fields.Any()) continue;

                        yield return fields.ToArray();
                        fields.Clear();
                        continue;
                    case ParserState.Start when (c == Quote):
                        state = ParserState.InQuotedField;
                        continue;
                    case ParserState.Start:
                        state = ParserState.InField;
                        curField.Append((char)c);
                        continue;
                    case ParserState.InField when (c == Delimiter):
                        fields.Add(curField.ToString());
                        curField.Clear();
                        state = ParserState.Start;
                        continue;
                    case ParserState.InField:
                        // In an unquoted field, a quote character is kept as plain text, and only
                        // a newline or delimiter ends the field.
                        if (IsNewLine(c))
                        {
                            fields.Add(curField.ToString());
                            curField.Clear();

                            if (fields.Any())
                            {
                                yield return fields.ToArray();
                                fields.Clear();
                            }
                            state = ParserState.Start;
                        }
                        else curField.Append((char)c);
                        continue;
                    case ParserState.InQuotedField when (c == Quote):
                        // A doubled quote inside quotes becomes one literal quote. For example,
                        // "x""y" reads as x"y.
                        if (stream.Peek() == Quote)
                        {
                            stream.Read();
                            curField.Append(Quote);
                            continue;
                        }
                        // The closing quote commits the field right away. Characters after it are
                        // dropped until a delimiter or newline.
                        state = ParserState.InQuotedFieldEscape;
                        fields.Add(curField.ToString());
                        curField.Clear();
                        continue;
                    case ParserState.InQuotedField:
                        curField.Append((char)c);
                        continue;
                    case ParserState.InQuotedFieldEscape when IsNewLine(c):
                        if (fields.Any())
                        {
                            yield return fields.ToArray();
                            fields.Clear();
                        }
                        state = ParserState.Start;
                        continue;
                    case ParserState.InQuotedFieldEscape:
                        if (c == Delimiter) state = ParserState.Start;
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // Flushes a partial field at end of stream. For "a,b" this adds "b", and for "a," it
            // adds a trailing "".
            if (curField.Length != 0 || (state == ParserState.Start && fields.Any()))
            {
                fields.Add(curField.ToString());
                curField.Clear();
            }
            if (fields.Any()) yield return fields.ToArray();
        }
    }
}
