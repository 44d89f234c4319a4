/*
 * A numbered subsection that collects paragraphs, lists and other section items under a
 * description paragraph, with an optional annotation and link name. Add methods append to Items
 * and return what they added. Title renders the number as "N. ", and subclasses such as Step
 * replace it.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Documentation;

public class Subsection : SectionItemBase
{
    public Subsection(int number, string? linkName = null)
    {
        Number = number;
        // A null linkName is stored as is, replacing the empty-string default.
        LinkName = linkName;
    }

    public int Number { get; set; }

    public Paragraph Description { get; private set; } = new Paragraph();

    public List<SectionItemBase> Items { get; private set; } = new List<SectionItemBase>();
    public Annotation? Annotation { get; private set; }
    public string LinkName { get; set; } = String.Empty;

    public Paragraph AddParagraph(string text)
    {
        var paragraph = new Paragraph(text);
        Items.Add(paragraph);
        return paragraph;
    }

    /// <summary>
    /// The given instance is added itself, not copied, so later changes to it show up in this
    /// subsection.
    /// </summary>
    public Paragraph AddParagraph(Paragraph paragraph)
    {
        Items.Add(paragraph);
        return paragraph;
    }

    public Paragraph AddParagraph(params ParagraphItemBase[] items)
    {
        var paragraph = new Paragraph(items);
        Items.Add(paragraph);
        return paragraph;
    }

    public List AddUnorderedList(IEnumerable<string> textValues)
    {
        var list = new List(ListType.Unordered, textValues);
        Items.Add(list);
        return list;
    }

    /// <summary>
    /// Replaces any earlier annotation, because only one is kept.
    /// </summary>
    public Annotation SetAnnotation(string text, Link? link = null)
    {
        Annotation = new Annotation(text, link);
        return this.Annotation;
    }

    public virtual string Title => $"{Number}. ";
}
