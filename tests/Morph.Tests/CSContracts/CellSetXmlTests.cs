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
}
