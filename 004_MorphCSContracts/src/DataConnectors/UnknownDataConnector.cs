/*
 * Keeps a data connector whose type isn't recognised by storing its XML as a string. The XML comes
 * from the constructor or the Xml property. Read ignores its input, and Save returns the stored
 * XML parsed again, ignoring the name it is given.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[DisplayName("Unknown connector type")]
[DataConnectorClass("Unknown", "Unknown connector", "", false)]
[LogicOwner(CodeOwners.TelneTro)]
public class UnknownDataConnector : DataConnectorBase
{
    private string _xml = string.Empty;

    public UnknownDataConnector() { }

    public UnknownDataConnector(string name, string xml, Guid initialId)
    {
#pragma warning disable CS8601
        Name = name;
#pragma warning restore CS8601
        Xml = xml;
        Id = initialId;
    }

    public string Xml { get => _xml; set => _xml = value; }

    public override void Read(XElement data) { }

    public override XElement Save(string name) => XElement.Parse(Xml);

    public override DataConnectorBase Clone()
    {
        // Xml is copied after the base clone so the copy saves the same XML.
        var r = Clone<UnknownDataConnector>(); r.Xml = Xml; return r;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        subsection.Items.Add(new Paragraph(new ErrorText("{LNG|PackageHelp|UnknownDataConnector1}")));
    }
}
