using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.DataServices.Aux.Text.DelimitedTextParsing;

/// <summary>
/// What to assume where a sample of delimited text does not tell.
/// </summary>
public sealed class FallbackParsingOptions
{
    public char FallbackDelimiter { get; set; } = ',';
    public char FallbackDecimalSeparator { get; set; } = '.';
    public char FallbackDecimalGroupSeparator { get; set; } = ',';
}

/// <summary>
/// The parsing options found in a sample of delimited text.
/// </summary>
public sealed class DetectedParsingArgs
{
    public char TextDelimiter { get; set; }
    public char DecimalSeparator { get; set; }
    public char DecimalGroupSeparator { get; set; }
    public int NumLeadingEmptyLines { get; set; }
    public bool ColumnsHaveHeaders { get; set; }
}

/// <summary>
/// Finds the parsing options of delimited text from a sample of its start: the empty lines before the first
/// line, the delimiter (the candidate that splits the lines into the same number of values most often), the
/// decimal and group separators of the numbers, and whether the first line holds column names (no number in it).
/// </summary>
public static class DelimitedTextUtils
{
    private const int MaxSampleLines = 100;

    public static DetectedParsingArgs DetectParsingOptions(ReadOnlySpan<char> text, FallbackParsingOptions fallback, char[] delimiterCandidates, CancellationToken cancellationToken)
    {
        List<string> lines = SplitLines(text);
        int leadingEmpty = 0;
        while (leadingEmpty < lines.Count && lines[leadingEmpty].Trim(' ').Length == 0)
        {
            leadingEmpty++;
        }

        List<string> sample = lines.Skip(leadingEmpty).Where(l => l.Length > 0).Take(MaxSampleLines).ToList();
        cancellationToken.ThrowIfCancellationRequested();

        char delimiter = DetectDelimiter(sample, fallback.FallbackDelimiter, delimiterCandidates ?? Array.Empty<char>());
        List<string[]> rows = sample.Select(l => SplitValues(l, delimiter)).ToList();
        cancellationToken.ThrowIfCancellationRequested();

        DetectSeparators(rows.Skip(1).SelectMany(r => r), delimiter, fallback, out char decimalSeparator, out char groupSeparator);

        bool headers = rows.Count > 0
            && rows[0].All(v => v.Trim().Length > 0 && !IsNumber(v.Trim(), decimalSeparator, groupSeparator))
            && rows[0].Distinct().Count() == rows[0].Length;

        return new DetectedParsingArgs
        {
            TextDelimiter = delimiter,
            DecimalSeparator = decimalSeparator,
            DecimalGroupSeparator = groupSeparator,
            NumLeadingEmptyLines = leadingEmpty,
            ColumnsHaveHeaders = headers,
        };
    }

    private static List<string> SplitLines(ReadOnlySpan<char> text)
    {
        var lines = new List<string>();
        int start = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '\n' || text[i] == '\r')
            {
                lines.Add(text.Slice(start, i - start).ToString());
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }

                start = i + 1;
            }
        }

        if (start < text.Length)
        {
            lines.Add(text.Slice(start).ToString());
        }

        return lines;
    }

    private static int CountOutsideQuotes(string line, char c)
    {
        int count = 0;
        bool quoted = false;
        foreach (char ch in line)
        {
            if (ch == '"')
            {
                quoted = !quoted;
            }
            else if (ch == c && !quoted)
            {
                count++;
            }
        }

        return count;
    }

    private static char DetectDelimiter(List<string> lines, char fallback, char[] candidates)
    {
        char best = fallback;
        int bestLines = 0;
        int bestCount = 0;
        foreach (char candidate in candidates)
        {
            int[] counts = lines.Select(l => CountOutsideQuotes(l, candidate)).ToArray();
            if (counts.Length == 0 || counts[0] == 0)
            {
                continue;
            }

            // the lines that split into as many values as the first line
            int matching = counts.Count(c => c == counts[0]);
            if (matching > bestLines || (matching == bestLines && counts[0] > bestCount))
            {
                best = candidate;
                bestLines = matching;
                bestCount = counts[0];
            }
        }

        return best;
    }

    private static string[] SplitValues(string line, char delimiter)
    {
        var values = new List<string>();
        var current = new System.Text.StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (ch == '"')
            {
                if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                }
                else
                {
                    quoted = !quoted;
                }
            }
            else if (ch == delimiter && !quoted)
            {
                values.Add(current.ToString());
                current.Clear();
            }
            else
            {
                current.Append(ch);
            }
        }

        values.Add(current.ToString());
        return values.ToArray();
    }

    /// <summary>
    /// A value with both '.' and ',' has its decimal separator last; a value with one of them once, not
    /// followed by exactly three digits, has it as the decimal separator. The delimiter is never a separator.
    /// </summary>
    private static void DetectSeparators(IEnumerable<string> values, char delimiter, FallbackParsingOptions fallback, out char decimalSeparator, out char groupSeparator)
    {
        int dotVotes = 0;
        int commaVotes = 0;
        char group = '\0';
        foreach (string raw in values)
        {
            string v = raw.Trim();
            if (v.Length == 0 || !v.All(c => char.IsDigit(c) || c == '.' || c == ',' || c == ' ' || c == '-') || !v.Any(char.IsDigit))
            {
                continue;
            }

            int lastDot = v.LastIndexOf('.');
            int lastComma = v.LastIndexOf(',');
            if (lastDot >= 0 && lastComma >= 0)
            {
                if (lastDot > lastComma) { dotVotes++; group = ','; } else { commaVotes++; group = '.'; }
            }
            else if (lastDot >= 0 && v.IndexOf('.') == lastDot && v.Length - lastDot - 1 != 3)
            {
                dotVotes++;
            }
            else if (lastComma >= 0 && v.IndexOf(',') == lastComma && v.Length - lastComma - 1 != 3)
            {
                commaVotes++;
            }
            else if (v.Trim('-').Contains(' '))
            {
                group = ' ';
            }
        }

        if (delimiter == ',') commaVotes = 0;
        if (delimiter == '.') dotVotes = 0;

        decimalSeparator = dotVotes > commaVotes ? '.' : commaVotes > dotVotes ? ',' : fallback.FallbackDecimalSeparator;
        if (group != '\0' && group != decimalSeparator && group != delimiter)
        {
            groupSeparator = group;
        }
        else if (fallback.FallbackDecimalGroupSeparator != decimalSeparator && fallback.FallbackDecimalGroupSeparator != delimiter)
        {
            groupSeparator = fallback.FallbackDecimalGroupSeparator;
        }
        else
        {
            groupSeparator = decimalSeparator == ',' ? ' ' : ',';
        }
    }

    private static bool IsNumber(string value, char decimalSeparator, char groupSeparator)
    {
        string v = value.Replace(groupSeparator.ToString(), string.Empty).Replace(decimalSeparator, '.');
        return decimal.TryParse(v, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
            System.Globalization.CultureInfo.InvariantCulture, out _);
    }
}
