/*
 * Rebuilds the column metadata item from one length-prefixed string holding XML, which is the
 * format ColumnsMetadataWriter produces. The root element's name is not checked; only its
 * MetaColumns child is read. Each MetaColumn element becomes a MetaColumn carrying original name,
 * width, format, note and an optional color gradient. A missing MetaColumns element yields an
 * empty array.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.DataDrivers.Hibc.HIBC01
{
    public class ColumnsMetadataParser : ParserBase
    {
        public ColumnsMetadataParser() { }

        /// <summary>
        /// The type must match exactly, using ordinal and case-sensitive comparison.
        /// </summary>
        public override bool CanParse(string type) => type.Equals(ColumnsMetadataItem.ItemType);

        public override ItemBase Parse(BlockMetadata a, BinaryReader br, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // The block length is not used, because the string carries its own length prefix;
            // XElement.Parse throws on malformed XML.
            return new ColumnsMetadataItem(
                ReadMetaColumnsXml(
                    XElement.Parse(br.ReadString()).Element(StringsResources.MetaColumns)).ToArray());
        }

        private static List<MetaColumn> ReadMetaColumnsXml(XElement xMetaColumns)
        {
            var result = new List<MetaColumn>();

            // The writer leaves the root empty when there are no columns, so null here simply
            // means an empty list.
            if (xMetaColumns != null)
            {
                var xMetaColumnList = xMetaColumns.Elements(StringsResources.MetaColumn);

                foreach (var xMetaColumn in xMetaColumnList)
                {
                    // FormatOrigin is always set to Action on load because it is not stored;
                    // Width and Format fall back to the defaults the writer omits.
                    var mc = new MetaColumn(XmlUtil.GetXAttributeValue(xMetaColumn, StringsResources.OriginalName, true, true))
                    {
                        Width = XmlUtil.GetXAttributeIntValue(xMetaColumn, StringsResources.Width, MetaColumn.DEFAULT_WIDTH),
                        Format = XmlUtil.GetXAttributeEnumValue(
                            xMetaColumn,
                            StringsResources.Format,
                            ColumnFormat.NoFormat),
                        FormatOrigin = FormatOrigin.Action,
                        Note = XmlUtil.GetXAttributeValue(xMetaColumn, StringsResources.MetaColumnNote, true, true),
                    };

                    // The gradient is optional, and BackgroundColor is only assigned when the
                    // element exists.
                    if(xMetaColumn.Element(StringsResources.ColorGradient)!=null)
                    {
                        mc.BackgroundColor = ColorGradientHelper.Read(xMetaColumn.Element(StringsResources.ColorGradient));
                    }

                    // Columns are added in document order, which the writer sorts by original
                    // name.
                    result.Add(mc);
                }
            }
            return result;
        }
    }
}
