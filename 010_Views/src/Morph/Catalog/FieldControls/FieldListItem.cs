/*
 * Wraps a catalog Field as a list row. A field given only by name is created as a new Field marked
 * not included.
 */
using Morph.CSContracts.Catalog;

namespace Morph.Catalog.FieldControls
{
    internal class FieldListItem
    {
        public FieldListItem(Field field)
        {
            Field = field;
            IsIncluded = true;
        }

        public FieldListItem(string fieldName)
        {
            Field = new Field(fieldName);
            IsIncluded = false;
        }

        public Field Field { get; set; }
        public bool IsIncluded { get; set; }
        public bool IsMissing { get; set; }

        public string FieldName => Field.FieldName;
    }
}
