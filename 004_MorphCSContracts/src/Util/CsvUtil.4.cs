/*
 * Reads CSV text from a TextReader as a lazy sequence of rows, each a string array, using a
 * per-character state machine. The state records whether the current cell has not begun, is a
 * plain cell, is inside quotes, or has just closed its quotes; sb gathers the cell's characters
 * and row holds the finished cells. A row is yielded as soon as a line end completes it, so
 * reading and cancellation checks happen only while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts.Resources;

namespace Morph.CSContracts.Util
{
    public partial class CsvUtil
    {
        public IEnumerable<string[]> LoadCsv(TextReader input, CancellationToken token)
        {
            var state = State.CellStart;
            var sb = new StringBuilder();
            var row = new List<string>();

            var ch = -1;
            while (true)
            {
                if ((ch = input.Read()) == -1) break;

                // Cancellation is checked once per character, after that character has been read.
                token.ThrowIfCancellationRequested();

                switch (state)
                {
                    case State.CellStart:
                        // A delimiter at cell start means an empty cell, so a,,b gives a, an empty
                        // cell, then b.
                        if (ch == Delimiter)
                        {
                            row.Add(string.Empty);
                            break;
                        }

                        // sb is always empty in this state, so this adds the trailing empty cell
                        // after a final delimiter; a line end with no pending cells yields
                        // nothing, so blank lines are skipped.
                        if (IsEndRaw((char)ch))
                        {
                            if (sb.Length > 0 || row.Any())
                            {
                                row.Add(sb.ToString());
                                sb.Clear();
                            }
                            if (row.Any())
                            {
                                yield return row.ToArray();
                                row.Clear();
                            }
                            break;
                        }

                        // A quote opens a quoted cell only as the first character; later in a
                        // plain cell it is kept as ordinary text.
                        if (ch == Quote)
                        {
                            state = State.StartedWithQuoteString;
                            break;
                        }
                        state = State.StartedWithRegularString;
                        sb.Append((char)ch);
                        break;

                    case State.StartedWithRegularString:
                        if (ch == Delimiter)
                        {
                            row.Add(sb.ToString());
                            sb.Clear();
                            state = State.CellStart;
                            break;
                        }

                        if (IsEndRaw((char)ch))
                        {
                            row.Add(sb.ToString());
                            sb.Clear();
                            if (row.Any())
                            {
                                yield return row.ToArray();
                                row.Clear();
                            }
                            state = State.CellStart;
                            break;
                        }

                        sb.Append((char)ch);
                        break;

                    // Inside quotes, delimiters and line ends are kept as text.
                    case State.StartedWithQuoteString:
                        if (ch == Quote)
                        {
                            // Peek looks ahead for a doubled quote, which is read as one literal
                            // quote: in a,"b""c" the second cell becomes b"c.
                            if (input.Peek() == Quote)
                            {
                                input.Read();
                                sb.Append(Quote);
                                break;
                            }
                            // The cell is stored at its closing quote, so nothing read after this
                            // can extend it.
                            state = State.QuoteStringEnded;
                            row.Add(sb.ToString());
                            sb.Clear();
                            break;
                        }
                        sb.Append((char)ch);
                        break;

                    case State.QuoteStringEnded:
                        // Characters between the closing quote and the next delimiter or line end
                        // are dropped, so "ab"x,c gives ab and c.
                        if (IsEndRaw((char)ch))
                        {
                            if (row.Any())
                            {
                                yield return row.ToArray();
                                row.Clear();
                            }
                            state = State.CellStart;
                            break;
                        }
                        if (ch == Delimiter)
                        {
                            state = State.CellStart;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }


            }
            // Flushes the last cell and row when input ends without a line break; a trailing empty
            // cell after a final delimiter is added, as it is before a line break.
            if (sb.Length > 0 || (state == State.CellStart && row.Any()))
            {
                row.Add(sb.ToString());
                sb.Clear();
            }
            if (row.Any()) yield return row.ToArray();
        }
    }
}
