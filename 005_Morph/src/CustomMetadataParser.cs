/*
 * Reads one length-prefixed string from the block reader and parses it as XML. Each record element
 * under the expected root becomes a MetaKeyValuePair, and the pairs are collected into a
 * CustomMetadataItem.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Hibc.HIBC00;
using Morph.DataDrivers.Hibc.Items;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using ColumnFormat = Morph.FSContracts.ColumnFormat;


internal sealed class CustomMetadataParser: ParserBase {
	public CustomMetadataParser()
	{
	}
	

	public override bool CanParse(
		string itemType) {
		// string.Equals here is ordinal and case-sensitive; a null itemType throws
		// NullReferenceException.
		return itemType.Equals(CustomMetadataItem.ItemType);
	}
	public override ItemBase Parse(
		BlockMetadata metadata,
		BinaryReader reader,
		CancellationToken cancellationToken) {
		cancellationToken.ThrowIfCancellationRequested();
		// The parsed document's top element must have a child named by XmlRootElement. Without it,
		// root is null and an empty item is returned instead of an error.
		XElement root = XElement.Parse(reader.ReadString()).Element(CustomMetadataItem.XmlRootElement);
		List<MetaKeyValuePair> pairs = new List<MetaKeyValuePair>();
		

		if (root != null) {
			foreach (XElement record in root.Elements(
				CustomMetadataItem.XmlRecord)) {
				// The format hint falls back to NoFormat when the attribute is absent.
				MetaKeyValuePair pair = new MetaKeyValuePair {
					Key = XmlUtil.GetXAttributeValue(record, CustomMetadataItem.XmlAttributeKey, true, true),
					Value = CellSet.ReadCell(
						record.Element(CustomMetadataItem.XmlValue)),
					FormatHint = XmlUtil
						.GetXAttributeEnumValue<ColumnFormat>(
							record,
							CustomMetadataItem.XmlAttributeColumnFormatHint,
							ColumnFormat.NoFormat)
				};
				pairs.Add(pair);
			}
		}
		return new CustomMetadataItem(pairs);
	}
}
