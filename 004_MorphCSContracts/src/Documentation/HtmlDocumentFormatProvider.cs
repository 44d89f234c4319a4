/*
 * Turns a Document into one HTML string. It parses a minimal skeleton to get a head and a body.
 * The head gets the title, the document's meta tags, the stylesheet held as an embedded resource
 * and the project's raw head text. The body gets the project's raw body text, an h1, the header, a
 * "wrapper" div holding the sections and any appendices, and the footer. The overloaded
 * AddToHtmlDocument methods are picked by the static type of their argument, while the
 * List<SectionItemBase> overload picks one by runtime type and so recurses through nested items;
 * AddParagraphContent renders the inline items of every paragraph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Text;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// An implementation of the <see cref="IDocumentFormatProvider"/> interface
/// that returns the contract documentation as an HTML file.
/// </summary>
public class HtmlDocumentFormatProvider : IDocumentFormatProvider
{
    public HtmlDocumentFormatProvider()
    {
    }

    /// <summary>
    /// Formats a document as an HTML file by processing its sections.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="proj"></param>
    /// <returns></returns>
    public string FormatDocument(Document doc, Project proj)
    {
        var parser = new HtmlParser();
        // The parser supplies the Head and Body elements that the rest of the method fills; the
        // document is disposed when the method returns, after it has been serialized.
        using var doco = parser.ParseDocument($"<html>✄</html>");
        
        // Head bit
        var head = doco.Head;
        var title = doco.CreateElement(@"title");
        title.TextContent = doc.Title;
        head.AppendChild(title);
        var style = doco.CreateElement(@"meta");
        style.SetAttribute(@"type", @"text/css");
        style.SetAttribute(@"content", @"screen, print");
        head.AppendChild(style);

        // Each meta tag goes through the Meta overload, which throws if an entry is null.
        foreach (var m in doc.MetaTags)
            AddToHtmlDocument(doco, head, m);

        // The stylesheet is read from a resource embedded in this assembly and inlined in a style
        // element, so the output file does not depend on a separate CSS file.
        var css = doco.CreateElement(@"style");
        css.TextContent = ReflectionUtil.GetEmbeddedResourceString(System.Reflection.Assembly.GetExecutingAssembly(),
            @"Morph.CSContracts.Documentation.HtmlTemplate.ContractDocTemplate.css");
        head.AppendChild(css);

        if (!string.IsNullOrEmpty(proj.DocumentationHeadInsertText))
        {
            // The project text is parsed with head as its context, and ToArray copies the
            // resulting nodes first, so that appending each node to head does not change the
            // sequence being looped over.
            foreach (var node in parser.ParseFragment(proj.DocumentationHeadInsertText, head).ToArray())
                head.AppendChild(node);
        }

        // Body bit
        var body = doco.Body;

        // The body text is inserted before the h1, so it comes first in the body.
        if (!string.IsNullOrEmpty(proj.DocumentationBodyInsertText))
        {
            foreach (var node in parser.ParseFragment(proj.DocumentationBodyInsertText, body).ToArray())
                body.AppendChild(node);
        }

        var h1 = doco.CreateElement(@"h1");
        h1.TextContent = doc.Title;
        body.AppendChild(h1);

        // The header and footer are each wrapped in a div of their own class, while sections and
        // appendices pass null and render straight into the wrapper div.
        AddToHtmlDocument(doco, body, doc.Header, @"header");

        var wrapper = doco.CreateElement(@"div");
        wrapper.SetAttribute("class", "wrapper");
        body.AppendChild(wrapper);

        // Sections
        foreach (var section in doc.Sections)
        {
            AddToHtmlDocument(doco, wrapper, section, null);
        }

        // Appendices
        if (!CollectionUtil.IsListNullOrEmpty(doc.Appendices.Items))
        {
            AddToHtmlDocument(doco, wrapper, doc.Appendices, null);
        }

        AddToHtmlDocument(doco, body, doc.Footer, @"footer");

        using var sw = new StringWriter();
        // PrettyMarkupFormatter writes the markup indented rather than on a single line.
        doco.ToHtml(sw, new PrettyMarkupFormatter());
        var html = sw.ToString();
        
        return html;
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement root, Meta meta)
    {
        ArgumentNullException.ThrowIfNull(meta, nameof(meta));

        var m = doco.CreateElement("meta");
        m.SetAttribute("name", meta.Name);
        m.SetAttribute("content", meta.Content);
        root.AppendChild(m);
    }

    /// <summary>
    /// Renders a section into a new div of class elemClass, or into root itself when no class is
    /// given. The order is anchor, then h2 title, then annotation, then items.
    /// </summary>
    private void AddToHtmlDocument(IHtmlDocument doco, IElement root, Section section, string? elemClass)
    {
        var div = root;
        if (!string.IsNullOrEmpty(elemClass))
        {
            div = doco.CreateElement("div");
            div.SetAttribute("class", elemClass);
            root.AppendChild(div);
        }
        if (!string.IsNullOrEmpty(section.LinkName))
        {
            var a = doco.CreateElement("a");
            // Escaping the anchor name here matches the "#" plus escaped target that
            // AddParagraphContent builds, so internal links resolve to this anchor.
            a.SetAttribute("name", Uri.EscapeDataString(section.LinkName));
            div.AppendChild(a);
        }
        if (section.Title.Items.Any())
        {
            var elem = doco.CreateElement("h2");
            // "is false" holds only when an annotation exists and is not empty; a null Annotation
            // yields null, so the heading gets class "no-sub".
            elem.SetAttribute("class", (section.Annotation?.IsEmpty is false) ? "has-sub" : "no-sub");
            AddParagraphContent(doco, elem, section.Title);
            div.AppendChild(elem);
        }
        if (section.Annotation?.IsEmpty is false)
        {
            AddToHtmlDocument(doco, div, section.Annotation);
        }

        AddToHtmlDocument(doco, div, section.Items);
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, List list)
    {
        // Any ListType other than Unordered produces an ol. Each list item is a paragraph rendered
        // as the content of its own li.
        var ul = list.Type == ListType.Unordered ? doco.CreateElement("ul") : doco.CreateElement("ol");
        foreach (var item in list.Items)
        {
            var li = doco.CreateElement("li");
            AddParagraphContent(doco, li, item);
            ul.AppendChild(li);
        }
        elem.AppendChild(ul);
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, Table table)
    {
        var tbl = doco.CreateElement("table");
        var first = true;
        // Only the first row gets th cells. An empty Rows collection leaves an empty table
        // element.
        foreach (var row in table.Rows)
        {
            var tr = doco.CreateElement("tr");
            foreach (var para in row.Items)
            {
                var td = first ? doco.CreateElement("th") : doco.CreateElement("td");
                AddParagraphContent(doco, td, para);
                tr.AppendChild(td);
            }
            tbl.AppendChild(tr);
            // After the first row, row equals Rows.First(), so first becomes false and stays
            // false. With rows A, B and C, A gets th cells and B and C get td cells.
            first = first && !(row == table.Rows.First());
        }
        elem.AppendChild(tbl);
    }

    /// <summary>
    /// Adds a Subsection instance to a html document.
    /// </summary>
    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, Subsection sub, string elementClass,
        bool isDisabled, bool isError)
    {
        // The classes are built with trailing spaces. For example, a disabled step with errors
        // gets the class "disabled error-lines step-container", and a plain subsection gets
        // "subsection-container".
        var elemClass = string.Empty;

        if (isDisabled)
            elemClass += "disabled ";
        if (isError)
            elemClass += "error-lines ";

        var div = doco.CreateElement("div");
        div.SetAttribute("class", elemClass + elementClass + "-container");
        elem.AppendChild(div);

        if (!string.IsNullOrEmpty(sub.LinkName))
        {
            var a = doco.CreateElement("a");
            a.SetAttribute("name", Uri.EscapeDataString(sub.LinkName));
            div.AppendChild(a);
        }
                
        // The layout is a container div holding a detail container (a description div with the
        // caption span and the description paragraph), then an optional expressions div, then the
        // annotation.
        var detailsDiv = doco.CreateElement("div");
        detailsDiv.SetAttribute("class", elementClass + "-detail-container");
        div.AppendChild(detailsDiv);

        var descriptionDiv = doco.CreateElement("div");
        detailsDiv.AppendChild(descriptionDiv);

        var captionDiv = doco.CreateElement("span");
        captionDiv.SetAttribute("class", elementClass);
        captionDiv.TextContent = sub.Title;
        descriptionDiv.AppendChild(captionDiv);

        AddParagraphContent(doco, descriptionDiv, sub.Description);
                
        if (sub.Items.Any())
        {
            var expressionsDiv = doco.CreateElement("div");
            expressionsDiv.SetAttribute("class", elementClass + "-expressions");
            div.AppendChild(expressionsDiv);

            AddToHtmlDocument(doco, expressionsDiv, sub.Items);
        }

        if (sub.Annotation?.IsEmpty is false)
        {
            AddToHtmlDocument(doco, div, sub.Annotation);
        }
    }

    /// <summary>
    /// Adds an Appendix instance to an HTML document.
    /// </summary>
    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, Appendix appendix)
    {
        var appendixDiv = doco.CreateElement("div");
        appendixDiv.SetAttribute("class", "appendix");
        elem.AppendChild(appendixDiv);
                
        var descriptionDiv = doco.CreateElement("div");
        appendixDiv.AppendChild(descriptionDiv);

        var captionDiv = doco.CreateElement("span");
        captionDiv.SetAttribute("class", "appendix-title");
        descriptionDiv.AppendChild(captionDiv);

        var captionLink = doco.CreateElement(@"a");
        // The anchor uses the appendix's LinkName, which AppendixRef returns as its link target.
        // For appendix 2, the name "appendix-2" is matched by the href "#appendix-2" built in
        // AddParagraphContent.
        captionLink.SetAttribute("name", appendix.LinkName);
        captionDiv.AppendChild(captionLink);
        captionDiv.AppendChild(doco.CreateTextNode(appendix.Title));

        if (appendix.Items.Any())
        {
            var expressionsDiv = doco.CreateElement("div");
            expressionsDiv.SetAttribute("class", "appendix-expressions");
            appendixDiv.AppendChild(expressionsDiv);

            AddToHtmlDocument(doco, expressionsDiv, appendix.Items);
        }
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, Paragraph parag)
    {
        var p = doco.CreateElement("div");
        AddParagraphContent(doco, p, parag);
        elem.AppendChild(p);
    }

    /// <summary>
    /// Adds an Annotation instance to an HTML document.
    /// </summary>
    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, Annotation annot)
    {
        // The text is split on the "{{pbr}}" marker and on CRLF. For example, "a{{pbr}}b" gives
        // ["a", "b"], which is rendered as a, br, b. When there is no separator, the whole text
        // becomes a single text node.
        if (annot.IsEmpty)
            return;
                
        var lines = annot.Text.Split(new [] { "{{pbr}}", "\r\n" }, StringSplitOptions.None);
        var divEmpty = doco.CreateElement("div");
        divEmpty.SetAttribute("class", "annotation");
        elem.AppendChild(divEmpty);
                
        if (lines.Length == 1)
        {
            divEmpty.AppendChild(doco.CreateTextNode(annot.Text));
        }
        else
        {
            // multi-line annotation
            for (int i = 0; i <= lines.Length - 1; i++)
            {
                divEmpty.AppendChild(doco.CreateTextNode(lines[i]));
                if (i < lines.Length - 1)
                {
                    var brk = doco.CreateElement(@"br");
                    divEmpty.AppendChild(brk);
                }
            }
        }

        if (annot.Link == null || string.IsNullOrEmpty(annot.Link.Url))
            return;

        // The line break goes in only when there is text above the link; a link-only annotation
        // shows just the anchor.
        if (!string.IsNullOrEmpty(annot.Text))
        {
            var br = doco.CreateElement(@"br");
            divEmpty.AppendChild(br);
        }
        var a = doco.CreateElement(@"a");
        a.SetAttribute(@"href", annot.Link.Url);
        // An empty Label falls back to the link's DefaultLabel.
        a.TextContent = string.IsNullOrEmpty(annot.Link.Label)
            ? annot.Link.DefaultLabel
            : annot.Link.Label;
        divEmpty.AppendChild(a);
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, List<SectionItemBase> items)
    {
        foreach (var item in items)
        {
            switch (item)
            {
                // Step is passed where a Subsection is expected, so this case has to stay ahead of
                // the Subsection case, or steps would lose their disabled and error flags. Items
                // of any type not listed here are skipped.
                case Step st:
                    AddToHtmlDocument(doco, elem, st, "step", st.IsDisabled, st.IsError);
                    break;
                case Subsection sb:
                    AddToHtmlDocument(doco, elem, sb, "subsection", false, false);
                    break;
                case Paragraph pr:
                    AddToHtmlDocument(doco, elem, pr);
                    break;
                case List li:
                    AddToHtmlDocument(doco, elem, li);
                    break;
                case Table ta:
                    AddToHtmlDocument(doco, elem, ta);
                    break;
                case Appendix ap:
                    AddToHtmlDocument(doco, elem, ap); // Appendices
                    break;
            }
        }
    }

    /// <summary>
    /// Adds the items of a Paragraph object to an HTML element.
    /// </summary>
    private void AddParagraphContent(IHtmlDocument doco, IElement p, Paragraph para)
    {
        foreach (var item in para.Items)
        {
            var elem = p;
            // ToString is used instead of Text, so an ExpressionText marked as constant is
            // rendered through ContractsUtil.FormatValue.
            var itemAsText = item.ToString();
            var containsNL = itemAsText.Contains("\r\n"); // assume paragraphs don't contain lone \n chars, just \r\n
            string? elemClass = null;
            if(item is ModuleNameText)
                elemClass = @"module-name";
            else if(item is TableNameText)
                elemClass = @"table";
            else if(item is FileNameText)
                elemClass = @"file-name";
            else if(item is ExpressionText)
                elemClass = @"expression";
            else if(item is ErrorText)
                elemClass = @"error-text";
            else if(item is AppendixRef)
                elemClass = @"appendix";
            
            // Every item except a plain Text gets its own span, carrying the class chosen above.
            // Plain text goes straight into the parent element.
            if (item is not Text)
            {
                var span = doco.CreateElement(@"span");
                span.SetAttribute(@"class", elemClass);
                p.AppendChild(span);
                elem = span;
            }
                    
            if (!string.IsNullOrEmpty(item.LinkTarget))
            {
                // External targets are used as they are. Internal targets become fragment links,
                // so an AppendixRef to appendix 2 gets the href "#appendix-2".
                var link = item.IsLinkExternal
                    ? item.LinkTarget
                    : @"#" + Uri.EscapeDataString(item.LinkTarget);
                var a = doco.CreateElement(@"a");
                a.SetAttribute("href", link);
                elem.AppendChild(a);
                elem = a;
            }

            // Plain Text appends a text node because elem may be the shared parent that already
            // holds earlier items, and setting TextContent would replace them. For other items,
            // elem is a fresh span or anchor, so setting TextContent there loses nothing.
            if (containsNL)
                AddToHtmlDocument(doco, elem, itemAsText);
            else if (item is Text)
                elem.AppendChild(doco.CreateTextNode(itemAsText));
            else
                elem.TextContent = itemAsText;
        }
    }

    private void AddToHtmlDocument(IHtmlDocument doco, IElement elem, string text)
    {
        // Empty segments are dropped, but every separator still emits a br. For example,
        // "a\r\n\r\nb" splits into ["a", "", "b"] and is rendered as a, br, br, b, and a trailing
        // CRLF leaves a trailing br.
        var lines = text.Split(new [] { "\r\n" }, StringSplitOptions.None);
        for (var i = 0; i < lines.Length; i++)
        {
            if (lines[i].Length > 0)
                elem.AppendChild(doco.CreateTextNode(lines[i]));
            if (i < lines.Length - 1)
                elem.AppendChild(doco.CreateElement("br"));
        }
    }
}
