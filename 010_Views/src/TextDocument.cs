/*
 * Holds multi-paragraph text as a list of Paragraph objects and edits it by caret position and
 * cell range. Each paragraph splits into visual lines, and a cached flat list of those lines
 * serves row lookups; every method that changes text or wrapping drops that cache, so the next
 * read rebuilds it. The IsWrapped flag decides whether edited paragraphs are rewrapped to
 * WrapWidth or merged back, so it has to stay in step with the last ApplyWrapWidth or
 * ClearWrapWidth call.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal sealed class TextDocument
{
    private bool _isWrapped;
    private int _wrapWidth;
    /// <summary>
    /// Cache of every paragraph's visual lines in document order; null means stale, and GetSegments
    /// or GetSegmentText rebuild it on demand.
    /// </summary>
    private List<TextSegmentList> _segments;
    /// <summary>
    /// A document built without text therefore already holds one empty paragraph, matching what
    /// SetText guarantees.
    /// </summary>
    private ArgumentList _lines = new ArgumentList { new Paragraph() };

    public TextDocument()
    {
    }

    public TextDocument(string text)
    {
        SetText(text);
    }

    public ArgumentList GetLines()
    {
        return _lines;
    }

    private void SetLines(ArgumentList lines)
    {
        _lines = lines;
    }

    public bool GetIsWrapped()
    {
        return _isWrapped;
    }

    public void SetIsWrapped(bool isWrapped)
    {
        _isWrapped = isWrapped;
    }

    public int GetWrapWidth()
    {
        return _wrapWidth;
    }

    public void SetWrapWidth(int wrapWidth)
    {
        _wrapWidth = wrapWidth;
    }

    public void SetText(string text)
    {
        SetLines(ParseLines(text));
        // Empty or null text gives no paragraphs from ParseLines, so one blank paragraph is added
        // and the document never has zero paragraphs after SetText.
        if (!GetLines().Any<Paragraph>())
        {
            GetLines().Add(new Paragraph());
        }
        _segments = null;
    }

    private ArgumentList ParseLines(string text)
    {
        var lines = new ArgumentList();
        if (!string.IsNullOrEmpty(text))
        {
            // StringSplitOptions.None keeps empty pieces, so a trailing separator yields a final
            // empty paragraph and two adjacent separators yield an empty one between them.
            string[] parts = text.Split(new[] { ResourceStrings.GetString(548628672), ResourceStrings.GetString(548604065) }, StringSplitOptions.None);
            for (int index = 0; index <= parts.Length - 1; index++)
            {
                var line = new Paragraph();
                lines.Add(line);
                line.Text = parts[index];
                line.Tokenize();
            }
        }
        return lines;
    }

    public static bool IsSpace(char character)
    {
        return character == ' ';
    }

    public int GetTotalLength()
    {
        // Counts visual lines, not characters: each paragraph contributes its GetLineCount, and
        // GetFullRange uses the sum as its row count.
        return GetLines().Sum<Paragraph>(line => line.GetLineCount());
    }

    public List<TextSegmentList> BuildSegments()
    {
        var segments = new List<TextSegmentList>();
        foreach (Paragraph line in GetLines())
        {
            foreach (TextSegmentList segment in line.GetLines())
            {
                segments.Add(segment);
            }
        }
        return segments;
    }

    public string GetSegmentText(int index)
    {
        if (_segments == null)
        {
            _segments = BuildSegments();
        }
        // Indexes outside 0 to Count-1, inclusive at both ends, give an empty string rather than
        // an exception.
        if (!CollectionUtil.IsListNullOrEmpty(_segments) && NumberUtil.IsBetween<int>(index, 0, _segments.Count - 1, true, true))
        {
            return _segments[index].ToString();
        }
        return string.Empty;
    }

    public int GetMaxLength()
    {
        if (CollectionUtil.IsListNullOrEmpty(GetLines()))
        {
            return 0;
        }
        return GetLines().Max<Paragraph>(line => line.GetMaxLineWidth());
    }

    public List<TextSegmentList> GetSegments()
    {
        if (_segments == null)
        {
            _segments = BuildSegments();
        }
        return _segments;
    }

    public void InvalidateSegments()
    {
        _segments = null;
    }

    /// <summary>
    /// Neither wrap method changes the IsWrapped flag; InsertText and DeleteRange read only that
    /// flag when they reshape the paragraphs they touch.
    /// </summary>
    public void ApplyWrapWidth()
    {
        foreach (Paragraph line in GetLines())
        {
            line.WrapLines(GetWrapWidth());
        }
        _segments = null;
    }

    public void ClearWrapWidth()
    {
        foreach (Paragraph line in GetLines())
        {
            line.MergeLines();
        }
        _segments = null;
    }

    public string GetTextInRange(CellRange range)
    {
        if (range.IsSingleCell())
        {
            return string.Empty;
        }
        range = range.GetNormalized();
        Paragraph startLine = range.GetStart().GetParagraph();
        int startOffset = range.GetStart().GetCaretOffset();
        Paragraph endLine = range.GetEnd().GetParagraph();
        int endOffset = range.GetEnd().GetCaretOffset();
        if (ReferenceEquals(startLine, endLine))
        {
            // A range inside one paragraph is a plain substring between the two caret offsets.
            return StringUtil.Substring(startLine.Text, startOffset, endOffset);
        }
        string firstPart;
        if (startOffset > 0)
        {
            firstPart = StringUtil.RightFrom(startLine.Text, startOffset);
        }
        else
        {
            firstPart = startLine.Text;
        }
        string lastPart;
        if (endOffset < endLine.GetLength())
        {
            lastPart = StringUtil.Left(endLine.Text, endOffset);
        }
        else
        {
            lastPart = endLine.Text;
        }
        var builder = new StringBuilder();
        builder.Append(firstPart);
        builder.AppendLine();
        // For adjacent paragraphs firstInner is endLine and lastInner is startLine; for example,
        // paragraphs 2 and 3 give indexes 3 and 2, so the loop in GetLinesBetween runs zero times
        // and nothing is placed between the two parts.
        Paragraph firstInner = GetNextLine(startLine);
        Paragraph lastInner = GetPreviousLine(endLine);
        foreach (Paragraph line in GetLinesBetween(firstInner, lastInner))
        {
            // Parts are joined with Environment.NewLine from AppendLine, not with the separators
            // that splitting recognizes.
            builder.AppendLine(line.ToString());
        }
        builder.Append(lastPart);
        return builder.ToString();
    }

    private void RemoveLines(Paragraph first, Paragraph last)
    {
        // Removes from the last index down to the first so the earlier indexes stay valid while
        // the list shrinks.
        for (int firstIndex = IndexOfLine(first), index = IndexOfLine(last); index >= firstIndex; index--)
        {
            GetLines().RemoveAt(index);
        }
    }

    private List<Paragraph> GetLinesBetween(Paragraph first, Paragraph last)
    {
        var lines = new List<Paragraph>();
        int firstIndex = IndexOfLine(first);
        // Both ends are inclusive; if first lies after last the result is empty.
        for (int lastIndex = IndexOfLine(last), index = firstIndex; index <= lastIndex; index++)
        {
            lines.Add(GetLines()[index]);
        }
        return lines;
    }

    private int IndexOfLine(Paragraph line)
    {
        return GetLines().IndexOf(line);
    }

    public Paragraph GetNextLine(Paragraph line)
    {
        int index = GetLines().IndexOf(line);
        if (index == GetLines().Count - 1)
        {
            return null;
        }
        return GetLines()[index + 1];
    }

    public Paragraph GetPreviousLine(Paragraph line)
    {
        int index = GetLines().IndexOf(line);
        if (index <= 0)
        {
            return null;
        }
        return GetLines()[index - 1];
    }

    public void InsertText(string text, CaretLocator caret)
    {
        string[] parts = text.Split(new[] { ResourceStrings.GetString(548628672), ResourceStrings.GetString(548604065) }, StringSplitOptions.None);
        Paragraph currentLine = caret.GetParagraph();
        int offset = caret.GetCaretOffset();
        string before = string.Empty;
        string after = string.Empty;
        // The caret splits its paragraph into the text before and after it; at offset 0 or at the
        // end, one side stays empty.
        if (offset > 0)
        {
            before = StringUtil.Left(currentLine.Text, offset);
        }
        if (offset < currentLine.GetLength())
        {
            after = StringUtil.RightFrom(currentLine.Text, offset);
        }
        if (parts.Length == 1)
        {
            // Example: paragraph "abcd", offset 2, inserting "XY" gives "abXYcd" and puts the
            // caret at offset 4, just after the inserted text.
            currentLine.Text = before + parts[0] + after;
            currentLine.Tokenize();
            if (GetIsWrapped())
            {
                currentLine.WrapLines(GetWrapWidth());
            }
            else
            {
                currentLine.MergeLines();
            }
            caret.SetParagraph(currentLine);
            caret.SetCaretOffset((before + parts[0]).Length);
        }
        else
        {
            currentLine.Text = before + parts[0];
            currentLine.Tokenize();
            if (GetIsWrapped())
            {
                currentLine.WrapLines(GetWrapWidth());
            }
            else
            {
                currentLine.MergeLines();
            }
            int insertIndex = IndexOfLine(currentLine);
            // The caret offset is taken before the old tail is appended, so it lands right after
            // the inserted text; for example, "abcd" at offset 2 with "X", a separator and "Y"
            // becomes "abX" and "Ycd", with the caret at offset 1 of the second paragraph.
            caret.SetCaretOffset(parts[parts.Length - 1].Length);
            parts[parts.Length - 1] += after;
            Paragraph lastLine = null;
            for (int index = 1; index <= parts.Length - 1; index++)
            {
                var line = new Paragraph();
                // insertIndex advances on each pass so the new paragraphs follow the current one
                // in their original order.
                GetLines().Insert(insertIndex = insertIndex + 1, line);
                line.Text = parts[index];
                line.Tokenize();
                if (GetIsWrapped())
                {
                    line.WrapLines(GetWrapWidth());
                }
                else
                {
                    line.MergeLines();
                }
                lastLine = line;
            }
            caret.SetParagraph(lastLine);
        }
        _segments = null;
        caret.ComputeColumnFromCaretOffset();
    }

    public void DeleteRange(CellRange range)
    {
        if (range.IsSingleCell())
        {
            return;
        }
        range = range.GetNormalized();
        Paragraph startLine = range.GetStart().GetParagraph();
        int startOffset = range.GetStart().GetCaretOffset();
        Paragraph endLine = range.GetEnd().GetParagraph();
        int endOffset = range.GetEnd().GetCaretOffset();
        string before = string.Empty;
        string after = string.Empty;
        if (startOffset > 0)
        {
            before = StringUtil.Left(startLine.Text, startOffset);
        }
        if (endOffset < endLine.GetLength())
        {
            after = StringUtil.RightFrom(endLine.Text, endOffset);
        }
        // The start paragraph keeps its head and takes the end paragraph's tail; for example,
        // "abc" and "def" with a range from offset 1 of the first to offset 2 of the second leave
        // "af".
        startLine.Text = before + after;
        startLine.Tokenize();
        if (GetIsWrapped())
        {
            startLine.WrapLines(GetWrapWidth());
        }
        else
        {
            startLine.MergeLines();
        }
        if (!ReferenceEquals(startLine, endLine))
        {
            // Once the merged text is in place, every paragraph after the start one up to and
            // including the end paragraph is removed.
            Paragraph nextLine = GetNextLine(startLine);
            RemoveLines(nextLine, endLine);
        }
        _segments = null;
    }

    public List<Paragraph> GetLinesInRange(CellRange range)
    {
        range = range.GetNormalized();
        int startIndex = IndexOfLine(range.GetStart().GetParagraph());
        int endIndex = IndexOfLine(range.GetEnd().GetParagraph());
        var lines = new List<Paragraph>();
        for (int index = startIndex; index <= endIndex; index++)
        {
            lines.Add(GetLines()[index]);
        }
        return lines;
    }

    public string GetText(CellRange range)
    {
        return GetTextInRange(range);
    }

    public override string ToString()
    {
        return GetTextInRange(GetFullRange());
    }

    public bool IsEmpty()
    {
        return CollectionUtil.IsListNullOrEmpty(GetLines());
    }

    public CellRange GetFullRange()
    {
        var range = new CellRange(this, 0, 0);
        if (IsEmpty())
        {
            range.SetEndRow(0);
            range.SetEndColumn(0);
        }
        else
        {
            // The end is the last visual line and its length; for example, three paragraphs of one
            // visual line each give end row 2.
            range.SetEndRow(GetTotalLength() - 1);
            range.SetEndColumn(GetSegments()[GetTotalLength() - 1].GetTotalLength());
        }
        range.UnlockEnds();
        return range;
    }
}
