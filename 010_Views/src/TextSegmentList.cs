using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Stores the text segments of a paragraph.
/// </summary>
internal sealed class TextSegmentList
{
    private Paragraph? _Source;

    private readonly List<TextBuffer> _Texts = [];

    /// <summary>
    /// Gets the owning paragraph.
    /// </summary>
    public Paragraph? GetOwner() => _Source;

    /// <summary>
    /// Sets the owning paragraph.
    /// </summary>
    public void SetOwner(Paragraph? owner) => _Source = owner;

    /// <summary>
    /// Gets the list of text segments.
    /// </summary>
    public List<TextBuffer> GetSegments() => _Texts;

    /// <summary>
    /// Gets the total text length of all segments.
    /// </summary>
    public int GetTotalLength() => this.GetSegments().Sum(part => part.Text.Length);

    /// <summary>
    /// Gets a text value.
    /// </summary>
    public string Text
    {
        get
        {
            var text = new StringBuilder();
            foreach (var part in this.GetSegments())
            {
                text.Append(part.Text);
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Gets a starting position of the specified segment.
    /// </summary>
    /// <returns>A starting position.</returns>
    public int GetOffset(TextBuffer textPart)
    {
        var startingPosition = 0;
        foreach (var part in this.GetSegments())
        {
            if (part == textPart)
            {
                return startingPosition;
            }

            startingPosition += part.GetLength();
        }

        // A segment not in the list gets the total length, which is the end of the text, not -1.
        return startingPosition;
    }

    /// <summary>
    /// Gets a finishing position of the specified segment.
    /// </summary>
    /// <returns>A finishing position.</returns>
    public int GetEndOffset(TextBuffer textPart)
    {
        var position = GetOffset(textPart);
        position += textPart.GetLength();

        return position;
    }

    /// <summary>
    /// Gets a previous text part before the specified.
    /// </summary>
    /// <param name="textPart">A text part.</param>
    /// <returns>A previous text part.</returns>
    public TextBuffer? GetPreviousSegment(TextBuffer textPart)
    {
        const int index = -1;
        // Segments are matched by IndexOf, so a duplicate reference always resolves to its first
        // occurrence.
        var position = this.GetSegments().IndexOf(textPart);
        if (position == -1)
        {
            return null;
        }

        // The first segment has no predecessor and yields null, just as a segment not in the list
        // does.
        if (position + index >= 0)
        {
            return this.GetSegments()[position + index];
        }

        return null;
    }

    /// <summary>
    /// Gets a next text part after the specified.
    /// </summary>
    /// <param name="textPart">A text part.</param>
    /// <returns>A next text part.</returns>
    public TextBuffer? GetNextSegment(TextBuffer textPart)
    {
        const int index = 1;
        var position = this.GetSegments().IndexOf(textPart);
        if (position == -1)
        {
            return null;
        }

        // The last segment has no successor and yields null.
        if (position + index < this.GetSegments().Count)
        {
            return this.GetSegments()[position + index];
        }

        return null;
    }

    public override string ToString()
    {
        return this.Text;
    }
}
