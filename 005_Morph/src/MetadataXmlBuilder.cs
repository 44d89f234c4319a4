using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Hibc.Items;
using Morph.DataDrivers.Hibc;
using System.Linq;
using Morph.FSContracts;

internal static class MetadataXmlBuilder
{
    /// <summary>
    /// Builds the custom metadata element, or null when there is no custom metadata
    /// </summary>
    internal static XElement BuildMetadataElement(string topLevelSettingName, List<MetaKeyValuePair> customMetaList)
    {
        // An empty list gives null so the caller can leave out the whole element; a null list
        // throws.
        if (customMetaList.Any())
        {
            XElement meta = new XElement(topLevelSettingName);
            // Ordering by key keeps the written XML stable whatever order the list arrives in.
            foreach (MetaKeyValuePair pair in customMetaList.OrderBy(p => p.Key))
            {
                XElement customMetaItem = new XElement(CustomMetadataItem.XmlRecord);
                customMetaItem.AddStringAttribute("Key", pair.Key, true);
                XElement cellElt = CellSet.SaveCell(pair.Value, "Value");
                customMetaItem.Add(cellElt);

                // The Format attribute is left out while the hint is still NoFormat.
                customMetaItem.AddEnumAttributeIfNotDefault("Format", pair.FormatHint, ColumnFormat.NoFormat);
                meta.Add(customMetaItem);
            }
            return meta;
        }

        return null;
    }
}
