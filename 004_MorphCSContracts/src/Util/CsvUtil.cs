/*
 * Parses CSV text from a reader into rows of fields, yielding each row lazily as a string array.
 * One loop reads a character at a time, and the state decides whether that character starts a
 * field, extends an unquoted or quoted field, or is discarded after a closing quote. The buffer
 * holds the field being built and the row list holds finished fields; both are reset after each
 * yielded row and flushed again at end of input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Morph.CSContracts.Util;

/// <summary>
/// Implements CSV utilities.
/// </summary>
public partial class CsvUtil
{
    ///<summary>
    /// Reads a CSV stream with a dialog state machine.
    /// </summary>
    /// <param name="reader">CSV reader.</param>
    /// <param name="token">Cancelation token.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0038:Use pattern matching", Justification = "<Pending>")]
    public IEnumerable<string[]> ReadWithDialogStateMachine(TextReader reader, CancellationToken token)
    {
        // Read returns -1 at end of input. EmptyRow has the same value, 0, as BeforeValue, so
        // assigning it after a yielded row simply restarts field scanning.
        const int Eof = -1;
        const int EmptyRow = 0;
        const int BeforeValue = 0;  // Look for Delimiter, Quote or the start of a simple value
        const int SimpleValue = 1;  // Append all chars until LineBreak or Delimiter found
        const int ComplexValue = 2; // Append all chars until closing quote is found
        const int AfterComplexValue = 3; // Discard all chars until LineBreak or Delimiter found 
                                         // and switch to BeforeValue

        var state = BeforeValue;
        var position = reader.Read();
        var buffer = new StringBuilder();
        var row = new List<string>();

        while (position != Eof)
        {
            // Checked once per character, so a cancellation surfaces as an exception from the
            // enumerator while it is reading input.
            token.ThrowIfCancellationRequested();

            switch (state)
            {
                case BeforeValue:
                    if (position == Delimiter)
                    {
                        row.Add(string.Empty);
                    }
                    else if (IsLineBreak(position))
                    {
                        // A line break with no pending field or row is skipped, so consecutive
                        // line breaks and blank lines produce no rows.
                        if (buffer.Length == 0 && !row.Any())
                        {
                            break;
                        }

                        // Reaching here means a delimiter came before the break, so an empty
                        // trailing field is added: "a,\n" yields ["a", ""].
                        row.Add(buffer.ToString());
                        buffer.Clear();

                        if (row.Any())
                        {
                            yield return row.ToArray();
                            row.Clear();
                            state = EmptyRow;
                        }
                    }
                    else if (position == Quote)
                    {
                        // The opening quote itself is not stored; characters from the next one on
                        // belong to the quoted value.
                        state = ComplexValue;
                    }
                    else
                    {
                        state = SimpleValue;
                        buffer.Append((char)position);
                    }
                    break;

                case SimpleValue:
                    if (position == Delimiter)
                    {
                        row.Add(buffer.ToString());
                        buffer.Clear();
                        state = BeforeValue;
                    }
                    else if (IsLineBreak(position))
                    {
                        row.Add(buffer.ToString());
                        buffer.Clear();

                        if (row.Any())
                        {
                            yield return row.ToArray();
                            row.Clear();
                            state = EmptyRow;
                        }
                        else
                        {
                            state = BeforeValue;
                        }
                    }
                    else
                    {
                        buffer.Append((char)position);
                    }
                    break;

                case ComplexValue:
                    if (position == Quote)
                    {
                        // A doubled quote inside a quoted value stands for one literal quote:
                        // "a""b" becomes a"b.
                        if (reader.Peek() == Quote)
                        {
                            reader.Read(); //Skip/Eat next quote
                            buffer.Append(Quote);
                        }
                        else
                        {
                            // The closing quote ends the value at once, so it is added to the row
                            // here rather than at the next delimiter.
                            state = AfterComplexValue;
                            row.Add(buffer.ToString());
                            buffer.Clear();
                        }
                    }
                    else
                    {
                        buffer.Append((char)position);
                    }
                    break;

                case AfterComplexValue:
                    if (IsLineBreak(position))
                    {
                        if (row.Any())
                        {
                            yield return row.ToArray();
                            row.Clear();
                            state = EmptyRow;
                        }
                        else
                        {
                            state = BeforeValue;
                        }
                    }
                    else
                    {
                        // Text between a closing quote and the next delimiter is dropped: "x"y,z
                        // yields ["x", "z"]. The value was already added, so the delimiter only
                        // changes the state.
                        if (position == Delimiter)
                        {
                            state = BeforeValue;
                        }
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            position = reader.Read();
        }

        // At end of input a non-empty pending value, unquoted or with an unclosed quote, is kept,
        // and input that ends right after a delimiter gets an empty last field: "a,b," yields
        // ["a", "b", ""].
        if (buffer.Length != 0 || (state == BeforeValue && row.Any()))
        {
            row.Add(buffer.ToString());
            buffer.Clear();
        }

        // The final row is yielded even without a trailing line break.
        if (row.Any())
        {
            yield return row.ToArray();
        }

        yield break;
    }
}
