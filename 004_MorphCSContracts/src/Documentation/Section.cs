/*
 * A document section: a title paragraph, an ordered list of section items, a link name and at most
 * one annotation. The titled constructor adds the title as one Text item to the default empty
 * Title paragraph.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Documentation
{
    public class Section
    {
        public Section()
        {

        }

        public Section(string title, string? linkName = null)
        {
            Title.Items.Add(new Text(title));
            // Leaving out linkName stores null here, replacing the empty-string default.
            LinkName = linkName;
        }

        public Paragraph Title { get; set; } = new Paragraph();
        public List<SectionItemBase> Items { get; } = new List<SectionItemBase>();
        public string LinkName { get; set; } = String.Empty;
        public Annotation? Annotation { get; private set; }

        /// <summary>
        /// Both AddParagraph overloads append the new paragraph to Items and return it for further
        /// filling.
        /// </summary>
        public Paragraph AddParagraph(string text)
        {
            var paragraph = new Paragraph(text);
            Items.Add(paragraph);
            return paragraph;
        }

        public Paragraph AddParagraph(params ParagraphItemBase[] items)
        {
            var paragraph = new Paragraph(items);
            Items.Add(paragraph);
            return paragraph;
        }

        /// <summary>
        /// Replaces any earlier annotation, because only one is kept.
        /// </summary>
        public Annotation SetAnnotation(string text)
        {
            Annotation = new Annotation(text);
            return this.Annotation;
        }
    }
}
