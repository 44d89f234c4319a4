/*
 * Wraps a Field as an item named after that field, with type "Compressed"; the Field property
 * casts the stored Content back to Field.
 */
using Morph.FSContracts;

namespace Morph.DataDrivers.Hibc
{
    public class CompressedField : ItemBase
    {
        public CompressedField(Field field) : base(field.Name, field)
        {}

        public static string COMPRESSED_COLUMN_TYPE_NAME = "compressed";

        public static string CONSTANT_COLUMN_TYPE_NAME = "constant";

        public override string Type => "Compressed";

        public Field Field => (Field)Content;
    }
}
