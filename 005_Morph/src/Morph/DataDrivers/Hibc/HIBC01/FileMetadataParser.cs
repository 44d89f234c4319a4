/*
 * Reads a file-metadata block stored as two length-prefixed strings: a header XML element carrying
 * an actual_hash attribute, then the metadata XML. VerifySignature checks the hash against the raw
 * metadata string, and the result becomes the signature status passed to ReadSystemMetadata.
 */
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01;

using static DatasetFileMetaUtil;

public class FileMetadataParser : ParserBase
{
    public FileMetadataParser()
    {
    }

    public override bool CanParse(string type)
    {
        return type.Equals(FileMetadataItem.ItemType);
    }

    public override ItemBase Parse(BlockMetadata blockMetadata, BinaryReader br, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();

        var actualHash = XmlUtil.GetXAttributeValue(XElement.Parse(br.ReadString()), "actual_hash", true, false);
        var fileMetadata = br.ReadString();
        var metadataElement = XElement.Parse(fileMetadata);

        // A failed check does not throw: the item is still built, marked Invalid.
        var sigStatus = VerifySignature(actualHash, fileMetadata)
            ? DatasetFileMetadata.SignatureStatus.Ok
            : DatasetFileMetadata.SignatureStatus.Invalid;

        var metadata = DatasetFileMetadata.ReadSystemMetadata(metadataElement, sigStatus);

        return new FileMetadataItem(metadata);
    }
}
