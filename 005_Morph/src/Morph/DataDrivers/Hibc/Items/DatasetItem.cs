using System.Linq;
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// A block that holds a counted run of column item blocks (the columns of a dataset).
    /// </summary>
    public class DatasetItem : ItemBase
    {
        public static string ItemType = "Dataset";

        public DatasetItem(ItemBase[] items)
            : base(ItemType, items, items.SelectMany(i => i.Warnings).ToArray())
        {
        }

        public override string Type => ItemType;

        public ItemBase[] Fields => (ItemBase[])Content;

        public override Field[] ToFields() => Fields.SelectMany(i => i.ToFields()).ToArray();
    }
}
