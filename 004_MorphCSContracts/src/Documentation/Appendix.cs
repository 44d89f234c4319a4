using System.Collections.Generic;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// Represents an appendix element that can be added to the Appendices section of a contract documentation.
/// An appendix has a title and a list of sectons items.
/// </summary>
public class Appendix : SectionItemBase
{
    public Appendix()
    {
        Items = new List<SectionItemBase>();
    }

    public Appendix(params Paragraph[] paragraphs) : this()
    {
        Items = new List<SectionItemBase>(paragraphs);
    }

    public int Number { get; set; }

    public List<SectionItemBase> Items { get; private set; }

    /// <summary>
    /// Title and LinkName are derived from Number on each read, so they are "Appendix 0" and
    /// "appendix-0" until Appendices.Add sets it.
    /// </summary>
    public string Title => $"Appendix {Number}";

    public string LinkName => $"appendix-{Number}";
}
