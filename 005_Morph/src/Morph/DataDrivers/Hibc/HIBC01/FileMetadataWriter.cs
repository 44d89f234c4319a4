/*
 * Writes the counterpart of FileMetadataParser. The system metadata is serialized to unformatted
 * XML and signed, and the signature goes in the actual_hash attribute of a header element. The
 * header and then the metadata are written as length-prefixed strings, in the order the parser
 * reads them.
 */
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01;

using static DatasetFileMetaUtil;
using static Morph.CSContracts.Util.XmlUtil;

public class FileMetadataWriter : WriterBase
{
    public FileMetadataWriter()
    {
    }

    public override bool CanWrite(ItemBase item)
    {
        return item is FileMetadataItem;
    }

    protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var metadata = (item as FileMetadataItem)!.FileMetadata;
        var systemMetadata = metadata.SaveSystemMetadata(FileMetadataItem.XmlRootElement)
                .ToString(SaveOptions.DisableFormatting);
        var result = new XElement("header");
        // The same string instance is signed and written, so the parser verifies exactly the text
        // that was signed.
        var hashOfSerializedMetadata = Sign(systemMetadata);
        AddStringAttribute(result, "actual_hash", hashOfSerializedMetadata, false);
        var oHeader = result.ToString(SaveOptions.DisableFormatting);

        bw.Write(oHeader);
        bw.Write(systemMetadata);
    }
}
