/*
 * Streams CSV rows from a TextReader as string arrays, reading one character at a time through a
 * four-state parser. A row is yielded as soon as its line end is seen, so large inputs need not be
 * held in memory. Cancellation is checked before each character is handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;




namespace Morph.CSContracts.Util
{
    public partial class CsvUtil
    {

       
        

        
        /// <summary>
        /// StartOfCell comes before a cell's first character and NonQuotedCell gathers plain text.
        /// QuotedCell is inside quotes, and QuotedCellDoubleQuote follows the closing quote, where
        /// characters are dropped until a delimiter or line end.
        /// </summary>
        enum CsvParseState
        {
            StartOfCell,
            NonQuotedCell,
            QuotedCell,
            QuotedCellDoubleQuote,
        }
        
        /// <summary>
        /// Nothing is read until the result is enumerated, and the reader is consumed as
        /// enumeration proceeds.
        /// </summary>
        public IEnumerable<string[]> Deserialize(TextReader reader, CancellationToken cancellationToken = default)
        {
            var state = CsvParseState.StartOfCell;
            var builder = new StringBuilder();
            var cells = new List<string>();
            int rawChar;
            var c = '\0';
            while ((rawChar = reader.Read()) != -1)
            {
                cancellationToken.ThrowIfCancellationRequested();
                c = (char)rawChar;
                switch (state)
                {
                    case CsvParseState.StartOfCell:
                        if (c == Delimiter)
                        {
                            // Consecutive delimiters give empty cells: "a,,b" yields ["a","","b"].
                            cells.Add(string.Empty);
                        }
                        else if (IsLineEnd(c))
                        {
                            // A line end with nothing pending is skipped, so repeated line-end
                            // characters yield no empty rows.
                            if (builder.Length == 0 && !cells.Any())
                            {
                                continue;
                            }
                            // Reached after a delimiter, so the row gets a trailing empty cell:
                            // "a,\n" yields ["a",""].
                            cells.Add(builder.ToString());
                            builder.Clear();
                            if (cells.Any())
                            {
                                yield return cells.ToArray();
                                cells.Clear();
                            }
                        }
                        else if (c == Quote)
                        {
                            // The opening quote is not part of the cell text.
                            state = CsvParseState.QuotedCell;
                        }
                        else
                        {
                            state = CsvParseState.NonQuotedCell;
                            builder.Append(c);
                        }
                        break;
                    case CsvParseState.NonQuotedCell:
                        if (c == Delimiter)
                        {
                            cells.Add(builder.ToString());
                            builder.Clear();
                            state = CsvParseState.StartOfCell;
                        }
                        else if (IsLineEnd(c))
                        {
                            cells.Add(builder.ToString());
                            builder.Clear();
                            if (cells.Any())
                            {
                                yield return cells.ToArray();
                                cells.Clear();
                            }
                            state = CsvParseState.StartOfCell;
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                    case CsvParseState.QuotedCell:
                        if (c == Quote)
                        {
                            // Peek looks ahead without consuming, so a doubled quote inside quotes
                            // becomes one literal quote: "a""b" gives a"b.
                            if (reader.Peek() == Quote)
                            {
                                reader.Read();
                                builder.Append(Quote);
                            }
                            else
                            {
                                // The closing quote ends the cell at once, so the following
                                // delimiter must not add it again.
                                state = CsvParseState.QuotedCellDoubleQuote;
                                cells.Add(builder.ToString());
                                builder.Clear();
                            }
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                    case CsvParseState.QuotedCellDoubleQuote:
                        // Characters between the closing quote and the next delimiter or line end
                        // are discarded: "ab"x,c yields ["ab","c"].
                        if (IsLineEnd(c))
                        {
                            if (cells.Any())
                            {
                                yield return cells.ToArray();
                                cells.Clear();
                            }
                            state = CsvParseState.StartOfCell;
                        }
                        else if (c == Delimiter)
                        {
                            state = CsvParseState.StartOfCell;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // At end of input, pending text is flushed. A trailing delimiter leaves StartOfCell
            // with cells, so "a," yields ["a",""].
            if (builder.Length != 0 || (state == CsvParseState.StartOfCell && cells.Any()))
            {
                cells.Add(builder.ToString());
                builder.Clear();
            }
            if (cells.Any())
            {
                yield return cells.ToArray();
            }
        }

    }
}
