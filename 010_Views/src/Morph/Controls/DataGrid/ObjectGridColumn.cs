/*
 * Describes a grid column by its display name, the property it shows, an optional sort property,
 * its alignment and its current sort direction, all plain settable values.
 */
using System.ComponentModel;
using System.Windows;

namespace Morph.Controls.DataGrid
{
    // Grid column that can show complex values and/or properties.
    //
    internal class ObjectGridColumn : DataGridColumn
    {
        public string PropertyName { get; set; } = string.Empty;
        public string SortPropertyName { get; set; } = string.Empty;

        // -- ctor --

        public ObjectGridColumn(string name, string propertyName)
            : base(name)
        {
            // This constructor leaves Alignment at its enum default, Left, and SortPropertyName
            // empty.
            PropertyName = propertyName;
        }

        // -- ctor --

        public ObjectGridColumn(string name, string propertyName, int width,
            TextAlignment alignment = TextAlignment.Left, string sortPropertyName = "")
            : base(name, width)
        {
            PropertyName = propertyName;
            Alignment = alignment;
            SortPropertyName = sortPropertyName;
        }

        // -- Properties --

        public TextAlignment Alignment { get; set; }
        /// <summary>
        /// Nullable, so a column starts with no direction until one is assigned.
        /// </summary>
        public ListSortDirection? SortDirection { get; set; }
    }
}
