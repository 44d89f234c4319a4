/*
 * Reads a table-metadata block as one length-prefixed XML string and rebuilds an AnalysisView from
 * the root's child element named xml. The root's own name, which TableMetadataWriter sets to the
 * item name, is ignored here.
 */
using Morph.CSContracts.Analysis;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01;

public class TableMetadataParser : ParserBase
{
    public TableMetadataParser()
    {
    }

    public override bool CanParse(string type)
    {
        return type.Equals(TableMetadataItem.ItemType);
    }

    public override ItemBase Parse(BlockMetadata blockMetadata, BinaryReader br, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var xmlElement = XElement.Parse(br.ReadString()).Element("xml");
        var analysisView = new AnalysisView();
        analysisView.Read(xmlElement, false);

        return new TableMetadataItem(analysisView);
    }
}
