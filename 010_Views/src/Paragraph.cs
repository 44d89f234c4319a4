/*
 * Holds a paragraph's text, which Tokenize splits into alternating whitespace and word tokens and
 * places on one line. WrapLines and MergeLines only regroup the existing tokens into lines, so
 * Tokenize must run again after Text changes. Every placement calls SetContext, so each token
 * refers to the line it currently sits on.
 */
using System.Collections;
using System.Linq;
using Morph.CSContracts.Util;

/// <summary>
/// A paragraph of text split into word and whitespace tokens, arranged in lines.
/// </summary>
internal sealed class Paragraph
{
    private OwnedItemCollection lines;
    private ParagraphTokenCollection tokens;

    public Paragraph()
    {
        // The constructor and each method that rebuilds the lines leave at least one line.
        // GetLastLine and GetMaxLineWidth rely on this, since LINQ Max throws on an empty
        // sequence.
        SetLines(new OwnedItemCollection(this) { new TextSegmentList() });
        SetTokens(new ParagraphTokenCollection(this));
    }

    public string Text { get; set; } = string.Empty;

    public OwnedItemCollection GetLines()
    {
        return lines;
    }

    private void SetLines(OwnedItemCollection value)
    {
        lines = value;
    }

    public ParagraphTokenCollection GetTokens()
    {
        return tokens;
    }

    public void SetTokens(ParagraphTokenCollection value)
    {
        tokens = value;
    }

    /// <summary>
    /// Splits the text into runs of whitespace and runs of other characters, all on a single line.
    /// </summary>
    public void Tokenize()
    {
        // One resolved resource string is replaced by another before splitting, so Text itself is
        // changed here.
        Text = Text.Replace(ResourceStrings.ResolveString(548604582), ResourceStrings.ResolveString(548538600));
        GetTokens().Clear();
        GetLines().Clear();

        TextBuffer token = null;
        bool inSpace = false;
        bool inWord = false;
        TextSegmentList line = new TextSegmentList();
        GetLines().Add(line);

        for (int i = 0; i < Text.Length; i++)
        {
            char c = Text[i];
            // A new token starts only when the kind of character changes; for example "ab  c"
            // yields "ab", a two-space run and "c". Empty text leaves no tokens and one empty
            // line.
            if (TextDocument.IsSpace(c))
            {
                if (!inSpace)
                {
                    token = new WhitespaceToken();
                    line.GetSegments().Add(token);
                    GetTokens().Add(token);
                    token.SetContext(line);
                    inSpace = true;
                    inWord = false;
                }
            }
            else if (!inWord)
            {
                token = new TextTokenizer();
                line.GetSegments().Add(token);
                GetTokens().Add(token);
                token.SetContext(line);
                inWord = true;
                inSpace = false;
            }
            // Every character, including the first of a run, is appended to the current token, so
            // together the tokens hold all of Text.
            token.Append(c);
        }
    }

    /// <summary>
    /// Distributes the tokens over lines no wider than the given width; a token wider than that gets a line of its own.
    /// </summary>
    public void WrapLines(int maxWidth)
    {
        GetLines().Clear();
        TextSegmentList line = new TextSegmentList();
        GetLines().Add(line);
        int width = 0;
        foreach (TextBuffer token in GetTokens())
        {
            width += token.GetLength();
            // Example: with maxWidth 10 and tokens of 6, 1 and 5, the width reaches 7 and then 12,
            // so the third token opens a new line with width 5. The Count check keeps an over-wide
            // token on the current line when that line is still empty, instead of leaving an empty
            // line behind.
            if (width > maxWidth && line.GetSegments().Count > 0)
            {
                line = new TextSegmentList();
                GetLines().Add(line);
                width = token.GetLength();
            }
            line.GetSegments().Add(token);
            token.SetContext(line);
        }
    }

    /// <summary>
    /// Puts all tokens back onto a single line.
    /// </summary>
    public void MergeLines()
    {
        GetLines().Clear();
        TextSegmentList line = new TextSegmentList();
        GetLines().Add(line);
        foreach (TextBuffer token in GetTokens())
        {
            line.GetSegments().Add(token);
            token.SetContext(line);
        }
    }

    public int GetLength()
    {
        return Text.Length;
    }

    public int GetLineCount()
    {
        return GetLines().Count;
    }

    public int GetMaxLineWidth()
    {
        return GetLines().Max(line => line.GetTotalLength());
    }

    public TextSegmentList GetLastLine()
    {
        if (!CollectionUtil.IsListNullOrEmpty((IList)GetLines()))
        {
            return GetLines()[GetLineCount() - 1];
        }
        return null;
    }

    public override string ToString()
    {
        return Text;
    }
}
