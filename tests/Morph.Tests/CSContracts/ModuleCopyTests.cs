using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Xunit;

namespace Morph.Tests.CSContracts;

// The desktop's module bar copies and clones a module as XML (010 ModuleBarControl.CopyModule: the module saved under
// its schema's URI, an absolute URI, into an XDocument) and pastes it by reading the text into
// a new module (PasteModule), relinking each two-table action by its second table's name.
public class ModuleCopyTests
{
    [Fact]
    public void A_module_copied_as_the_module_bar_copies_it_is_pasted_with_its_tables_links_and_parameters()
    {
        var module = new Project().StartModule;
        module.Parameters.Add(new TextParameter { Name = "Region", Value = "North" });
        var a = new Table("A");
        var b = new Table("B");
        module.Groups[0].Tables.Add(a);
        module.Groups[0].Tables.Add(b);
        a.Actions.Add(new SandboxAction());
        b.Actions.Add(new SandboxAction());
        var lookup = new LookupAction();
        b.Actions.Add(lookup);
        lookup.SecondTable = a;

        var doc = new XDocument();
        doc.Add(module.Save("http://schemas.example/Module.xsd"));
        var copy = new Module();
        copy.Read(XDocument.Parse(doc.ToString()).Root);
        var copiedLookup = copy.Tables.FindByKey("B").Actions[1];
        copiedLookup.SecondTable = copy.Tables.FindByKey(copiedLookup.SecondTableName);

        Assert.Equal(new[] { "A", "B" }, copy.Tables.Names.OrderBy(n => n));
        Assert.Same(copy.Tables.FindByKey("A"), copiedLookup.SecondTable);
        Assert.Equal("North", copy.Parameters.FindByName("Region").Value);
    }
}
