using System.Linq;

namespace Morph.CSContracts.Documentation;

/// <summary>
/// A class that represents the Appendices section of a contract documentation.
/// </summary>
public class Appendices : Section
{
    public Appendices()
    {
        Title.AddText("Appendices");
    }

    public void Add(Appendix appendix)
    {
        Items.Add(appendix);
        // Numbers are 1-based and follow insertion order, so the third appendix added gets Number
        // 3.
        appendix.Number = Items.OfType<Appendix>().Count();
    }
}
