using Morph.DataDrivers.Hibc.Items;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    /// <summary>
    /// Writes the custom metadata of a dataset file (the export step's custom properties) as CustomMetadataParser reads
    /// it: one XML string whose root, named by the item, holds the records MetadataXmlBuilder builds.
    /// </summary>
    public class CustomMetadataWriter : WriterBase
    {
        public override bool CanWrite(ItemBase item) => item is CustomMetadataItem;

        protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var customItem = (CustomMetadataItem)item;
            bw.Write(new XElement(customItem.Name,
                MetadataXmlBuilder.BuildMetadataElement(CustomMetadataItem.XmlRootElement, customItem.CustomProperties)).ToString());
        }
    }
}
