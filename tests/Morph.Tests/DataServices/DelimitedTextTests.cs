using System.Collections.Generic;
using System.Linq;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Xunit;

namespace Morph.Tests.DataServices;

public class DelimitedTextTests
{
    private sealed class LineCollector : IDelimitedTextValueConsumer
    {
        public readonly List<string[]> Lines = new();
        public readonly List<bool[]> Quoted = new();

        public void ConsumeLine(ref char[] buffer, int length, ReadOnlySpan<ParsedValueSpan> values)
        {
            var line = new string[values.Length];
            var quoted = new bool[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                line[i] = new string(buffer, values[i].Start, values[i].Length);
                quoted[i] = values[i].Quoted;
            }
            Lines.Add(line);
            Quoted.Add(quoted);
        }

        public void NotifyOutOfBounds(int maxStringLength) => throw new InvalidOperationException("line too long");
    }

    private static LineCollector Parse(string text, int chunk, string separator = ",")
    {
        var collector = new LineCollector();
        var parser = new BufferedDelimitedTextParser(collector, separator.ToCharArray());
        for (int i = 0; i < text.Length; i += chunk)
            parser.ParseBuffer(text.AsSpan(i, Math.Min(chunk, text.Length - i)));
        parser.FlushLine(true);
        return collector;
    }

    // Text fed in small chunks, with quoted separators, doubled quotes and CRLF breaks; then the
    // date column's format is detected from its values.
    [Fact]
    public void Parses_lines_and_detects_the_date_format_of_a_column()
    {
        const string text =
            "id,when,note\r\n" +
            "1,2024-01-31 10:15,\"a, b\"\r\n" +
            "2,2024-02-05 23:40,\"say \"\"hi\"\"\"\r\n" +
            "3,2024-12-01 07:05,plain\r\n";

        foreach (int chunk in new[] { 3, 7, text.Length })
        {
            var lines = Parse(text, chunk).Lines;

            Assert.Equal(4, lines.Count);
            Assert.Equal(new[] { "id", "when", "note" }, lines[0]);
            Assert.Equal(new[] { "1", "2024-01-31 10:15", "a, b" }, lines[1]);
            Assert.Equal(new[] { "2", "2024-02-05 23:40", "say \"hi\"" }, lines[2]);
            Assert.Equal(new[] { "3", "2024-12-01 07:05", "plain" }, lines[3]);

            var dates = lines.Skip(1).Select(l => l[1]).ToArray();
            var result = DateTimeFormatDetector.DetectFormat(dates, true, out var format);
            Assert.Equal(FormatDetectionResult.Success, result);
            Assert.Equal("yyyy-MM-dd HH:mm", format);
        }
    }

    [Fact]
    public void Marks_quoted_values_and_splits_on_a_multichar_separator()
    {
        var collector = Parse("a||\"b||c\"||d\n", 4, "||");

        Assert.Equal(new[] { "a", "b||c", "d" }, collector.Lines.Single());
        Assert.Equal(new[] { false, true, false }, collector.Quoted.Single());
    }

    // A value's trailing spaces go as before a line break also at the end of the input, and without
    // a separator a line keeps its spaces wherever the chunks end.
    [Fact]
    public void Values_read_the_same_at_the_end_of_input_and_in_any_chunking()
    {
        foreach (int chunk in new[] { 4, 100 })
        {
            Assert.Equal(new[] { "d", "e" }, Parse("a,b  \nd  ,e  ", chunk).Lines[1]);
            Assert.Equal("abc   ", Parse("abc   \nx\n", chunk, "").Lines[0].Single());
        }
    }

    [Fact]
    public void Refuses_a_separator_with_a_line_break()
    {
        Assert.ThrowsAny<Exception>(() => new BufferedDelimitedTextParser(new LineCollector(), new[] { ';', '\n' }));
    }

    // 01/02/2024 reads as 1 February and as 2 January; strict detection must not pick one.
    [Fact]
    public void Day_and_month_that_both_fit_make_the_format_ambiguous()
    {
        var result = DateTimeFormatDetector.DetectFormat(new[] { "01/02/2024", "03/04/2024" }, true, out _);
        Assert.Equal(FormatDetectionResult.FailAmbiguous, result);

        result = DateTimeFormatDetector.DetectFormat(new[] { "01/02/2024", "25/04/2024" }, true, out var format);
        Assert.Equal(FormatDetectionResult.Success, result);
        Assert.Equal("dd/MM/yyyy", format);
    }

    [Fact]
    public void Samples_of_different_shapes_fail()
    {
        Assert.Equal(FormatDetectionResult.Fail, DateTimeFormatDetector.DetectFormat(new[] { "2024-01-31", "31.01.2024 10:00" }, true, out _));
        Assert.Equal(FormatDetectionResult.Fail, DateTimeFormatDetector.DetectFormat(new[] { "hello" }, true, out _));
    }
}
