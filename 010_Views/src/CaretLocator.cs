/*
 * Keeps a caret in two forms: a row and column over the document's flat list of rows, and a
 * paragraph with an offset inside it. ComputeCaretOffset converts the first form to the second,
 * and ComputeColumnFromCaretOffset converts back. MoveToOffset and GetAbsoluteOffset add a
 * document-wide offset. Each setter changes one field only, so a caller that sets one form must
 * run the matching compute method to update the other.
 */
using System.Linq;

/// <summary>
/// Position of the caret in a text document, as row and column and as offset within a paragraph.
/// </summary>
internal sealed class CaretLocator
{
    private TextDocument document;
    private int rowIndex;
    private int columnIndex;
    private Paragraph paragraph;
    private int caretOffset;

    public CaretLocator()
    {
    }

    public CaretLocator(TextDocument document)
    {
        SetDocument(document);
    }

    public CaretLocator(TextDocument document, int rowIndex, int columnIndex)
    {
        // Row and column are stored first because ComputeCaretOffset reads them. It also returns
        // early without a document, so the document must be set before that call as well.
        SetRowIndex(rowIndex);
        SetColumnIndex(columnIndex);
        SetDocument(document);
        ComputeCaretOffset();
    }

    public TextDocument GetDocument()
    {
        return document;
    }

    private void SetDocument(TextDocument value)
    {
        document = value;
    }

    public int GetRowIndex()
    {
        return rowIndex;
    }

    public void SetRowIndex(int value)
    {
        rowIndex = value;
    }

    public int GetColumnIndex()
    {
        return columnIndex;
    }

    public void SetColumnIndex(int value)
    {
        columnIndex = value;
    }

    public Paragraph GetParagraph()
    {
        return paragraph;
    }

    public void SetParagraph(Paragraph value)
    {
        paragraph = value;
    }

    public int GetCaretOffset()
    {
        return caretOffset;
    }

    public void SetCaretOffset(int value)
    {
        caretOffset = value;
    }

    /// <summary>
    /// Derives the paragraph and the offset within it from the row and column.
    /// </summary>
    public void ComputeCaretOffset()
    {
        // A missing or empty document, or a negative row or column such as Reset leaves, keeps the
        // paragraph and offset unchanged.
        if (GetDocument() == null || GetDocument().GetTotalLength() == 0 || GetRowIndex() < 0 || GetColumnIndex() < 0)
        {
            return;
        }

        TextSegmentList row = GetDocument().GetSegments()[GetRowIndex()];
        SetParagraph(row.GetOwner());
        // This is the row's position among its paragraph's lines, and the lengths of all earlier
        // lines are summed below. Example: with lines of length 10 and 8, the second row and
        // column 3, the offset is 10 + 3 = 13.
        int lineIndex = GetParagraph().GetLines().IndexOf(row);
        SetCaretOffset(0);
        for (int i = 0; i < lineIndex; i++)
        {
            SetCaretOffset(GetCaretOffset() + GetParagraph().GetLines()[i].GetTotalLength());
        }
        SetCaretOffset(GetCaretOffset() + GetColumnIndex());
    }

    /// <summary>
    /// Derives the row and column from the paragraph and the offset within it.
    /// </summary>
    public void ComputeColumnFromCaretOffset()
    {
        if (GetParagraph() == null)
        {
            return;
        }

        int firstRow = GetDocument().GetSegments().IndexOf(GetParagraph().GetLines()[0]);
        int lineEnd = 0;
        int lineStart = 0;
        SetColumnIndex(0);
        SetRowIndex(firstRow);
        for (int i = 0; i < GetParagraph().GetLines().Count; i++)
        {
            lineEnd += GetParagraph().GetLines()[i].GetTotalLength();
            // Example: with lines of 10 and 8 and offset 13, the first pass gives lineEnd 10, so
            // the row advances and lineStart becomes 10. The second pass gives lineEnd 18, so the
            // column is 3. An offset of exactly 10 stays at the end of the first line.
            if (lineEnd >= GetCaretOffset())
            {
                SetColumnIndex(GetCaretOffset() - lineStart);
                return;
            }
            SetRowIndex(GetRowIndex() + 1);
            lineStart += GetParagraph().GetLines()[i].GetTotalLength();
        }
    }

    public TextBuffer GetCurrentToken()
    {
        int offsetInToken;
        return GetCurrentToken(out offsetInToken);
    }

    public TextBuffer GetCurrentToken(out int offsetInToken)
    {
        TextBuffer current = null;
        offsetInToken = -1;
        if (GetDocument() == null || GetRowIndex() < 0 || GetColumnIndex() < 0)
        {
            return current;
        }

        TextSegmentList row = GetDocument().GetSegments()[GetRowIndex()];
        int tokenStart = 0;
        foreach (TextBuffer token in row.GetSegments())
        {
            // Because of >=, a column on a token boundary picks the earlier token. For example,
            // tokens of length 2 and 1 with column 2 give the first token at offset 2. A column
            // past the end of the row leaves null and -1.
            if (tokenStart + token.GetLength() >= GetColumnIndex())
            {
                current = token;
                offsetInToken = GetColumnIndex() - tokenStart;
                break;
            }
            tokenStart += token.GetLength();
        }
        return current;
    }

    public void Reset()
    {
        // Setting every index to -1 marks the locator as unset, which makes ComputeCaretOffset and
        // GetCurrentToken return early.
        SetColumnIndex(-1);
        SetRowIndex(-1);
        SetParagraph(null);
        SetCaretOffset(-1);
    }

    public CaretLocator Clone()
    {
        // The copy refers to the same document and paragraph objects; only the index values are
        // independent.
        CaretLocator copy = new CaretLocator();
        copy.SetDocument(GetDocument());
        copy.SetColumnIndex(GetColumnIndex());
        copy.SetRowIndex(GetRowIndex());
        copy.SetParagraph(GetParagraph());
        copy.SetCaretOffset(GetCaretOffset());
        return copy;
    }

    /// <summary>
    /// Offset of the caret from the start of the document; each preceding paragraph counts two extra characters for its line break.
    /// </summary>
    public int GetAbsoluteOffset(bool recompute)
    {
        if (recompute)
        {
            ComputeCaretOffset();
        }

        int paragraphIndex = GetDocument().GetLines().IndexOf(GetParagraph());
        int offset = GetCaretOffset();
        if (paragraphIndex > 0)
        {
            // Example: preceding paragraphs of length 5 and 7 and a caret offset of 3 give (5 + 2)
            // + (7 + 2) + 3 = 19.
            offset += GetDocument().GetLines().Take(paragraphIndex).Sum(p => p.GetLength() + 2);
        }
        return offset;
    }

    public void MoveToOffset(int offset)
    {
        int paragraphEnd = 0;
        foreach (Paragraph p in GetDocument().GetLines())
        {
            int paragraphStart = paragraphEnd;
            paragraphEnd += p.GetLength() + 2;
            // Example: with a first paragraph of length 5, offset 6 falls in it at 6, while offset
            // 7 starts the second paragraph at 0. An offset past every paragraph leaves the
            // paragraph and offset as they were.
            if (offset < paragraphEnd)
            {
                SetParagraph(p);
                SetCaretOffset(offset - paragraphStart);
                break;
            }
        }
        ComputeColumnFromCaretOffset();
    }
}
