/*
 * Writes the column metadata item as a single BinaryWriter string containing XML. The root is
 * named after the item and holds a MetaColumns element with one MetaColumn per column. Width and
 * Format are emitted only when they differ from their defaults, and the gradient only when it is
 * set, so ColumnsMetadataParser has to apply the same defaults on load.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.FSContracts;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class ColumnsMetadataWriter : WriterBase
    {
        public ColumnsMetadataWriter() { }

        public override bool CanWrite(ItemBase item) => item is ColumnsMetadataItem;

        protected override void WriteContent(BinaryWriter bw, ItemBase item, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            var columnsItem = item as ColumnsMetadataItem;

            // BuildMetaColumns returns null for an empty list, so the root is then written with no
            // child.
            XElement xMetaColumns = BuildMetaColumns(StringsResources.MetaColumns, columnsItem.MetaColumns);
            XElement xColumns = new XElement(columnsItem.Name, xMetaColumns);
            var str=xColumns.ToString();
            // BinaryWriter.Write(string) adds the length prefix that the parser's ReadString
            // expects.
            bw.Write(str);
        }

        private static XElement BuildMetaColumns(string name, IEnumerable<MetaColumn> metaColumns)
        {
            if (metaColumns.Any())
            {
                var elements = new XElement(name);
                // Saved order follows original name rather than input order, and since OrderBy is
                // stable, equal names keep their input order.
                foreach (var mc in metaColumns.OrderBy(x => x.OriginalName))
                {
                    var element = new XElement(StringsResources.MetaColumn);

                    XmlUtil.AddStringAttribute(element, StringsResources.OriginalName, mc.OriginalName, true);
                    XmlUtil.AddIntAttributeIfNotDefault(element, StringsResources.Width, mc.Width, MetaColumn.DEFAULT_WIDTH);
                    XmlUtil.AddEnumAttributeIfNotDefault(element, StringsResources.Format, mc.Format, ColumnFormat.NoFormat);
                    XmlUtil.AddStringAttribute(element, StringsResources.MetaColumnNote, mc.Note, true);
                    if(mc.BackgroundColor.IsSome())
                    {
                        element.Add(ColorGradientHelper.Save(mc.BackgroundColor.Value, StringsResources.ColorGradient));
                    }
                    elements.Add(element);
                }
                return elements;
            }
            return null;
        }
    }
}
