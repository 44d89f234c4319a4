/*
 * Splits a line of text into fixed-width cells. PreprocessLine expands tabs to tab stops and, for
 * display, can also replace control characters. ParseLine calls PreprocessLine first, so widths
 * are counted in expanded positions before the line is cut into trimmed cells.
 */
using System.Globalization;
using System.Text;
using Morph.CSContracts.Actions;
using Morph.FSContracts;

namespace Morph.DataDrivers.Text
{
    public class FixedWidthTextParser
    {
        /// <summary>
        /// A tab moves to the next multiple of tabStopSize, measured on the output built so far.
        /// With size 8, "ab\tc" puts c at position 8, and a tab that is already at position 8 adds
        /// eight spaces.
        /// </summary>
        public static string PreprocessLine(string line, int tabStopSize, bool convertSpecialCharacters)
        {
            var sb = new StringBuilder(line.Length);
            for (int i = 0; i < line.Length; i++)
            {
                // Tabs are tested first because char.IsControl also matches a tab, which would
                // otherwise become a box symbol instead of spaces.
                if (line[i] == '\t')
                {
                    sb.Append(new string(' ', tabStopSize - sb.Length % tabStopSize));
                    continue;
                }
                if (convertSpecialCharacters && char.IsControl(line[i]))
                {
                    sb.Append('□');
                    continue;
                }
                sb.Append(line[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds one entry to each of the first Columns.Count proto columns, plus one more for the
        /// rest of the line when putRemainingSymbolsIntoCell is set, so protoColumns needs at least
        /// that many items. With widths 3 and 4 and the rest kept, "abcdefghij" gives "abc", "defg"
        /// and "hij", and "ab" gives "ab" and two empty cells.
        /// </summary>
        public static void ParseLine(string line, BufferedProtoColumn[] protoColumns, 
            FixedWidthColumnCollection columns, 
            bool putRemainingSymbolsIntoCell, 
            bool treatNumericAsText,
            CultureInfo cultureInfo, 
            char decimalSeparator, 
            int tabSize)
        {
            int j;
            int columnIndex;
            int columnWidth;
            int numberOfColumnsToParse = columns.Count;
            int allColumnsNumber = numberOfColumnsToParse + (putRemainingSymbolsIntoCell ? 1 : 0);
            // A null or whitespace line still adds an empty entry to every column, which keeps all
            // columns at the same row count.
            if (string.IsNullOrWhiteSpace(line))
            {
                for (columnIndex = 0; columnIndex <= allColumnsNumber - 1; columnIndex++)
                {
                    protoColumns[columnIndex].AddNothing();
                }
                return;
            }
            line = PreprocessLine(line, tabSize, false);

            int lineLength = line.Length;

            j = 0;
            for (columnIndex = 0; columnIndex <= allColumnsNumber - 1; columnIndex++)
            {
                if (j > lineLength)
                {
                    protoColumns[columnIndex].AddNothing();
                    continue;
                }
                var lengthFromRight = lineLength - j;
                if (columnIndex < numberOfColumnsToParse)
                {
                    // A column is cut short at the end of the line instead of failing, so short
                    // lines give shorter or empty cells.
                    columnWidth = (lengthFromRight > columns[columnIndex].Width
                         ? columns[columnIndex].Width
                         : lengthFromRight);
                }
                else
                {
                    columnWidth = lengthFromRight;
                }
                var cellString = line.Substring(j, columnWidth);
                // Trimming drops the padding that fills out each fixed width.
                cellString = cellString.Trim();
                // Text goes in through Add when treatNumericAsText is set and through AddCustom
                // otherwise. The processor that handles it comes from the caller's factory.
                if (treatNumericAsText)
                {
                    protoColumns[columnIndex].Add(cellString);
                }
                else
                {
                    protoColumns[columnIndex].AddCustom(cellString);
                }
                j += columnWidth;
            }
        }
    }
}
