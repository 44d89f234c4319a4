/*
 * Builds one paragraph as an ordered list of inline items: plain text, module, group, table and
 * file names, expressions and errors. Constructors seed the list from a string, a single
 * expression or any number of items. Each Add method creates the matching item, appends it and
 * returns it, so the caller can keep adjusting it, for example by setting a link target.
 */
using System.Collections.Generic;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Documentation;

public class Paragraph : SectionItemBase
{
    public Paragraph()
    {
        Items = new List<ParagraphItemBase>();
    }

    /// <summary>
    /// A string becomes a single Text item, and a null string becomes empty text through the item
    /// base class.
    /// </summary>
    public Paragraph(string text) : this()
    {
        Items.Add(new Text(text));
    }

    public Paragraph(params ParagraphItemBase[] items) : this()
    {
        foreach (ParagraphItemBase paragraphItemBase in items)
        {
            Items.Add(paragraphItemBase);
        }
    }

    /// <summary>
    /// A single ExpressionText argument binds here rather than to the params overload; either way
    /// the list ends up with that one item.
    /// </summary>
    public Paragraph(ExpressionText expr) : this()
    {
        Items.Add(expr);
    }

    public List<ParagraphItemBase> Items { get; }

    public Text AddText(string text, string? linkTarget = null)
    {
        var t = new Text(text, linkTarget);
        Items.Add(t);
        return t;
    }

    public ModuleNameText AddModuleName(string text, bool hasLink = true)
    {
        var t = new ModuleNameText(text, hasLink);
        Items.Add(t);
        return t;
    }

    public GroupNameText AddGroupName(string text)
    {
        var t = new GroupNameText(text);
        Items.Add(t);
        return t;
    }

    public TableNameText AddTableName(string text, bool hasLink = true)
    {
        var t = new TableNameText(text, hasLink);
        Items.Add(t);
        return t;
    }

    public FileNameText AddFileName(string text)
    {
        var t = new FileNameText(text);
        Items.Add(t);
        return t;
    }

    public ExpressionText AddExpression(string text, bool isConstant)
    {
        var t = new ExpressionText(text, isConstant);
        Items.Add(t);
        return t;
    }

    public ErrorText AddError(string text)
    {
        var t = new ErrorText(text);
        Items.Add(t);
        return t;
    }

    public void AddItems(IEnumerable<ParagraphItemBase> items)
    {
        foreach (var item in items)
        {
            Items.Add(item);
        }
    }

    /// <summary>
    /// Computed from the Items list alone.
    /// </summary>
    public bool IsEmpty => CollectionUtil.IsListNullOrEmpty(Items);
}
