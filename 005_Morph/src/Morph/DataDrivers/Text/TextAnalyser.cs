/*
 * Guesses whether a text, read from a file or a string, is fixed-width or delimited by sampling up
 * to 100 non-blank lines. Fixed-width is tested first, so delimited detection only runs when no
 * column positions qualify. Fixed-width detection looks for character positions where a token
 * starts after whitespace on most of the trailing lines; delimited detection picks the candidate
 * separator with the highest average count per line. Both results add the blank lines before the
 * first sampled line to the lines to skip, and any exception during analysis becomes a failure
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text.DelimitedTextParser;
using Morph.DataDrivers.Util;

namespace Morph.DataDrivers.Text;

/// <summary>
/// Analyses text document to see what format it is in.
/// </summary>
public class TextAnalyser
{
    /// <summary>
    /// Outcome of Analyse: at most one format flag is set, and only the options field matching that
    /// flag is filled; a failure leaves both flags false and both options null.
    /// </summary>
    public struct Result
    {
        public bool IsSuccessful;

        public bool IsDelimitedText;

        public bool IsFixedWitdthText;

        public DelimitedTextOptions? DelimitedTextOptions;

        public FixedWidthTextOptions? FixedWithTextOptions;

        public static Result CreateForDelimitedText(DelimitedTextOptions options)
        {
            return new Result{ IsSuccessful = true, IsDelimitedText = true, IsFixedWitdthText = false, DelimitedTextOptions = options };
        }

        public static Result CreateForFixedWidthText(FixedWidthTextOptions options)
        {
            return new Result{ IsSuccessful = true, IsDelimitedText = false, IsFixedWitdthText = true, FixedWithTextOptions = options };   
        }

        public static Result CreateForFailure()
        {
            return new Result{ IsSuccessful = false, IsDelimitedText = false, IsFixedWitdthText = false };   
        }
    }

    private readonly LineReader textReader;

    private readonly Encoding detectedEncoding;

    private readonly CancellationToken tokenForCancel;

    private TextAnalyser(LineReader tReader, Encoding encd, CancellationToken tkn)
    {
        if (tReader == null)
        {
            throw new ArgumentNullException(nameof(tReader));
        }

        if (encd == null)
        {
            throw new ArgumentNullException(nameof(encd));
        }

        textReader = tReader;
        detectedEncoding = encd;
        tokenForCancel = tkn;
    }

    private LineReader getTextReader()
    {
        return textReader;
    }

    private Encoding getDetectedEncoding()
    {
        return detectedEncoding;
    }

    private CancellationToken getTokenForCancel()
    {
        return tokenForCancel;
    }

    public static TextAnalyser CreateForFile(string fileName, CancellationToken token) 
    {
        // The encoding is detected once and used both to open the file and as the encoding
        // reported in the results.
        Encoding enc = DataDriversUtil.DetectEncoding(fileName);
        // The line reader gets CancellationToken.None, so the given token only reaches the
        // delimited line parser.
        return new TextAnalyser(LineReader.OpenFile(fileName, enc, CancellationToken.None), enc, token);
    }

    /// <summary>
    /// Creates <see cref="TextAnalyser"/> for given text.
    /// </summary>
    /// <param name="targetText">Text to be analysed.</param>
    /// <param name="token">Cancellation token</param>
    /// <returns>Instance of <see cref="TextAnalyser"/></returns>
    public static TextAnalyser CreateForString(string targetText, CancellationToken token)
    {
        // Results for strings report Encoding.Unicode.
        return new TextAnalyser(LineReader.FromString(targetText, CancellationToken.None), Encoding.Unicode, token);
    }

    public Result Analyse()
    {
        try
        {
            const int maxLineSamples = 100;

            // The count of blank lines before the first non-blank line is passed to both analyses
            // as leading lines to skip; the total blank count only feeds the sampler's own limit.
            string[] linesSample = this.getSampleLines(maxLineSamples, out var approxSkippedLines, out var approxEmptyLines);

            var fixedWidthOptions = this.analyseAsFixedWidthText(linesSample, approxSkippedLines);
            if (fixedWidthOptions.HasValue)
            {
                return Result.CreateForFixedWidthText(fixedWidthOptions.Value);
            }

            var detlimitedOptions = this.analyseAsDelimitedText(linesSample, approxSkippedLines);
            if (detlimitedOptions.HasValue)
            {
                return Result.CreateForDelimitedText(detlimitedOptions.Value);
            }

            return Result.CreateForFailure();
        }
        catch (Exception)
        {
            return Result.CreateForFailure();
        }
    }

    /// <summary>
    /// Checks if the text is a delimited text, and returns discovered options, if so.
    /// </summary>
    /// <returns>Discovered delimiting options, if the test is delimited.</returns>
    public DelimitedTextOptions? AnalyseAsDelimitedText() 
    {
        // Runs the full analysis, so if the text also qualifies as fixed-width this returns null
        // even when it would parse as delimited.
        Result resu = this.Analyse();

        if (resu.IsDelimitedText)
        {
            return resu.DelimitedTextOptions;
        }

        return null;
    }



    /// <summary>
    /// Checks if the text is a fixed-width text, and returns fixed words column
    /// breaks, if so.
    /// </summary>
    /// <returns>Fixed-text column breaks, if the test is fixed-width.</returns>
    public FixedWidthTextOptions? AnalyseAsFixedWidthText() 
    {
        Result resu = this.Analyse();

        if (resu.IsFixedWitdthText)
        {
            return resu.FixedWithTextOptions;
        }

        return null;
    }

    private string[] getSampleLines(int toSample, out int approxSkippedLines, out int approxEmptyLines) 
    {
        approxSkippedLines = 0;
        approxEmptyLines = 0;
        List<string> samples = new List<string>(toSample);

        while (samples.Count < toSample) 
        {
            string line = this.getTextReader().ReadLine(200000);

            // A null line ends the input, so fewer lines than requested, or none, may be returned.
            if (line == null)
            {
                break;
            }

            if (string.IsNullOrWhiteSpace(line))
            {
                approxEmptyLines++;
                if (samples.Count == 0)
                {
                    // Only blank lines before the first kept line count as skipped, since they sit
                    // above the data; later blank lines are just left out of the sample.
                    approxSkippedLines++;
                }

                // With 100 lines requested, the 101st leading blank line throws.
                if (approxSkippedLines > toSample)
                {
                    throw new Exception($"More than {toSample} empty lines encountered in a text sample, there is something suspicious with this file");
                }

                // Blank lines after the data has started get twice the allowance: with 100
                // requested, the 201st such line throws.
                if (approxEmptyLines - approxSkippedLines > toSample * 2)
                {
                    throw new Exception($"More than {toSample} empty lines encountered in a text sample ({approxEmptyLines} empty lines) with predicted record count to sample of {samples.Count}, there is something suspicious with this file");
                }
            }
            else
            {
                samples.Add(line);
                // The limit stays fixed, so the loop reads up to the requested count and the
                // blank-line limits above use the same value.
            }
        }
        
        return samples.ToArray();
    }

    /// <summary>
    /// Picks column start positions by how many of the last sample lines share them, using the run
    /// counts from getLineBreaks: a run equal to the sample size is dominant, at least 90% is
    /// marginal, and at least 66% is minor.
    /// </summary>
    private FixedWidthTextOptions? analyseAsFixedWidthText(string[] samples, int skippedLines) 
    {
        string[] linesSample = samples;

        var lineBreaks = this.getLineBreaks(linesSample);

        var dominantWhitespaceBreak = lineBreaks.Where(s => s.Value[1] == linesSample.Length); 
        var marginalWhitespaceBreak = lineBreaks.Where(s => s.Value[1] < linesSample.Length && s.Value[1] >= linesSample.Length * 0.9);
        var minorWhitespaceBreak = lineBreaks.Where(s => s.Value[1] < linesSample.Length * 0.9 && s.Value[1] >= linesSample.Length * 0.66);
        
        int[] columnBreaks = null;
        int skipLinesFixed = 0;

        if (dominantWhitespaceBreak.Any() || marginalWhitespaceBreak.Any()) 
        {
            // On a tie the 90% band wins, and the lines before its smallest run count as the
            // number of lines to skip.
            if (dominantWhitespaceBreak.Count() > marginalWhitespaceBreak.Count()) 
            {
                columnBreaks = dominantWhitespaceBreak.Select(s => s.Key).ToArray();
                skipLinesFixed = 0;
            }
            else 
            {
                columnBreaks = marginalWhitespaceBreak.Select(s => s.Key).ToArray();
                // The lines before the smallest trailing run are used here as the header lines to skip.
                skipLinesFixed = linesSample.Length - marginalWhitespaceBreak.Min(s => s.Value[1]);
            }
        }
        else if (minorWhitespaceBreak.Any()) 
        {
            // Minor positions are used only when no dominant or marginal ones exist; e.g. minor
            // runs of 80 and 70 in a 100-line sample give a skip of 30.
            columnBreaks = minorWhitespaceBreak.Select(s => s.Key).ToArray();
            skipLinesFixed = linesSample.Length - minorWhitespaceBreak.Min(s => s.Value[1]);
        }
        
        if (columnBreaks != null) 
        {
            // SkipLines adds the leading blank lines dropped by the sampler to the header lines
            // found here, because sample indices start after those blanks.
            return new FixedWidthTextOptions() 
            {
                Columns = columnBreaks,
                SkipLines = skipLinesFixed + skippedLines,
                Encoding = this.getDetectedEncoding()
            };
        }

        return null;
    }

    private Dictionary<int,int[]> getLineBreaks(string[] lines) 
    {
        Dictionary<int,int[]> whitespaceOccurence = new Dictionary<int, int[]>();

        for (int j = 0; j < lines.Length; j++)
        {
            string line = lines[j];

            // Starting at 1 lets i-1 index the preceding character, so position 0 is never a
            // column start.
            for (int i = 1; i < line.Length; i++) 
            {
                bool isApotentialCol = (line[i-1] == ' ' || line[i-1] == '\t') && (line[i] != ' ' && line[i] != '\t'); 

                if (isApotentialCol && !whitespaceOccurence.ContainsKey(i)) 
                {
                    whitespaceOccurence[i] = [1,1];
                }
                else if (isApotentialCol && whitespaceOccurence.ContainsKey(i)) 
                {
                    whitespaceOccurence[i][0]++;
                    whitespaceOccurence[i][1]++;
                }
                else if (!isApotentialCol && whitespaceOccurence.ContainsKey(i))
                {
                    whitespaceOccurence[i][1] = 0;
                }
            }
        }

        return whitespaceOccurence;
    }

    /// <summary>
    /// Counts each candidate separator per line, picks the one with the highest average and accepts
    /// it only when that average exceeds 1: lines like "a,b" average 1 and are rejected, while
    /// "a,b,c" averages 2 and is accepted. Counting is plain character matching, so occurrences
    /// inside quotes count too.
    /// </summary>
    private DelimitedTextOptions? analyseAsDelimitedText(string[] linesSample, int skippedLines) 
    {
        TextSeparatorType[] separatorTypesToTest = [TextSeparatorType.Comma, TextSeparatorType.Tab, TextSeparatorType.Semicolon, TextSeparatorType.Space];
        var separatorTypes = separatorTypesToTest.Select(ct => TextSeparator.TextSeparatorToChars(ct, null)[0]).ToArray();

        int[][] separatorCounts = new int[linesSample.Length][];
        for (int i = 0; i < linesSample.Length; i++)
        {
            separatorCounts[i] = countSeparators(linesSample[i], separatorTypes);
        }

        double[] averageSeparatorCounts = new double[separatorTypesToTest.Length];
        for (int i = 0; i < separatorTypesToTest.Length; i++)
        {
            averageSeparatorCounts[i] = separatorCounts.Average(counts => counts[i]);
        }

        // OrderByDescending is stable, so on equal averages the earlier candidate in the order
        // comma, tab, semicolon, space wins.
        int separatorIndex = averageSeparatorCounts.Select((av, i) => new { AverageCount = av, Index = i })
        .OrderByDescending(x => x.AverageCount)
        .First().Index;

        char winningSeparatorChar = separatorTypes[separatorIndex];

        if (averageSeparatorCounts[separatorIndex] > 1)
        {
            var driver = new DelimitedStringParser(false, [winningSeparatorChar], false, this.getTokenForCancel());

            // The field count of the last sample line is taken as the data width; leading lines
            // with fewer fields count as header lines until the first line that reaches it, e.g. a
            // one-field title above three-field rows gives one skipped line.
            var lastLineCount = driver.ParseLine(linesSample.Last()).Count;
                        
            int maxSkippedLines = 0;
            for (int i = 0; i < linesSample.Length; i++)
            {
                var currentCount = driver.ParseLine(linesSample[i]).Count;
                if (currentCount >= lastLineCount)
                {
                    break;
                }
                else
                {
                    maxSkippedLines++;
                }
            }

            // The decimal separator is always reported as comma, without looking at the data.
            return new DelimitedTextOptions()
            {
                TextSeparator = new TextSeparator(separatorTypesToTest[separatorIndex]),
                Encoding = this.getDetectedEncoding(),
                SkipLines = skippedLines + maxSkippedLines,
                DecimalSeparator = DecimalSeparator.Comma
            };
        }

        return null;

    }

    /// <summary>
    /// Counts every occurrence of each candidate character in the line, returning the counts in the
    /// same order as toCount.
    /// </summary>
    private int[] countSeparators(string line, char[] toCount) 
    {
        int[] counts = new int[toCount.Length];
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            for (int j = 0; j < toCount.Length; j++)
            {
                if (c == toCount[j]) 
                {
                    counts[j]++;
                }
            }
        }
        return counts;
    }

    /// <summary>
    /// Columns holds the character positions where detected columns start; SkipLines counts leading
    /// blank lines plus header lines above the aligned rows.
    /// </summary>
    public struct FixedWidthTextOptions
    {
        public Encoding Encoding;

        public int SkipLines;

        public int[] Columns;
    }

    public struct DelimitedTextOptions
    {
        public Encoding Encoding;

        public int SkipLines;

        public TextSeparator TextSeparator;

        public DecimalSeparator DecimalSeparator;
    }
}
