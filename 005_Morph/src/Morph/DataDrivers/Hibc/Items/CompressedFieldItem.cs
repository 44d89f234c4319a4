using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc.Items
{
    /// <summary>
    /// One column of a dataset file, stored compressed (vocabulary and bit-packed indexes) or as a constant.
    /// The item is stored under the field's name.
    /// </summary>
    public class CompressedFieldItem : ItemBase
    {
        public static string ItemType = "compressed_column";

        public static string COMPRESSED_COLUMN_TYPE_NAME = "compressed";

        public static string CONSTANT_COLUMN_TYPE_NAME = "constant";

        public CompressedFieldItem(Field field)
            : base(field.Name, field)
        {
        }

        public CompressedFieldItem(Field field, string[] warnings)
            : base(field.Name, field, warnings)
        {
        }

        public override string Type => ItemType;

        public Field Field => (Field)Content;
    }
}
