/*
 * A section item holding paragraphs in order, tagged with a ListType; the sequence constructor
 * turns each string into one paragraph.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Documentation;

public class List : SectionItemBase
{
    public List(ListType type)
    {
        Type = type;
    }

    public List(ListType type, IEnumerable<string> textValues) : this(type)
    {
        foreach (string textValue in textValues)
        {
            AddText(textValue);
        }
    }

    public List<Paragraph> Items { get; } = new List<Paragraph>();

    public ListType Type { get; set; }

    public Paragraph AddParagraph()
    {
        var paragraph = new Paragraph();
        Items.Add(paragraph);
        return paragraph;
    }

    /// <summary>
    /// With no argument, the null goes to Paragraph(string), and the Text base turns it into empty
    /// text, so the paragraph still gets one item.
    /// </summary>
    public Paragraph AddText(string? text = null)
    {
        var paragraph = new Paragraph(text);
        Items.Add(paragraph);
        return paragraph;
    }
}
