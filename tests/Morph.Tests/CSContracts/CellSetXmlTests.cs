using Morph.CSContracts;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// A selected text value holding a character XML can't carry is saved as base64, marked base64="1" (the mark the
// first commit's cell set writes); reading the saved set back must give the same text.
public class CellSetXmlTests
{
    [Fact]
    public void Text_saved_as_base64_reads_back()
    {
        var cell = Cell.NewText("a\u0001b");
        var read = new CellSet();
        read.Read(new CellSet(cell).Save("Values"));
        Assert.Contains(cell, read);
    }

    // A facet selection of 1,000 values or more is saved in the binary LZ4 form (BasicSelectionState.Save); reading it
    // back must give every value, here more than one LZ4 block holds.
    [Fact]
    public void A_large_facet_selection_saved_as_binary_lz4_reads_back()
    {
        var cells = new System.Collections.Generic.HashSet<Cell>(System.Linq.Enumerable.Range(0, 20000).Select(i => i % 2 == 0 ? Cell.NewText("t" + i) : Cell.NewNumber(i)));
        var read = new Morph.CSContracts.Facets.BasicSelectionState();
        read.Read(new System.Xml.Linq.XElement("State", new Morph.CSContracts.Facets.BasicSelectionState { SelectedCells = cells }.Save()));
        Assert.True(cells.SetEquals(read.SelectedCells));
    }
}
