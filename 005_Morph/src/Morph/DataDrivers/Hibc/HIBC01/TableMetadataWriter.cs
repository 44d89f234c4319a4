/*
 * Saves a TableMetadataItem's AnalysisView under an xml element and wraps it in an element named
 * after the item. The result is written as one length-prefixed string, the shape
 * TableMetadataParser reads back.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01;

public class TableMetadataWriter : WriterBase
{
    public TableMetadataWriter()
    {
    }

    public override bool CanWrite(ItemBase item)
    {
        return item is TableMetadataItem;
    }

    protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var tableMeta = item as TableMetadataItem;
        var serializedView = tableMeta!.AnalysisView.Save("xml", false);
        bw.Write(new XElement(tableMeta.Name, serializedView).ToString());
    }
}
