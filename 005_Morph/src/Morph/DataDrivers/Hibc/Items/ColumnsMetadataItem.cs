using System;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// The meta columns (width, format, note, colours) of the columns kept in a dataset file.
    /// </summary>
    public class ColumnsMetadataItem : ItemBase
    {
        public static string ItemType = "ColumnsMetadata";

        public ColumnsMetadataItem(MetaColumn[] metaColumns)
            : base(ItemType, metaColumns ?? Array.Empty<MetaColumn>())
        {
        }

        public override string Type => ItemType;

        public MetaColumn[] MetaColumns => (MetaColumn[])Content;

        public override Field[] ToFields() => Array.Empty<Field>();
    }
}
