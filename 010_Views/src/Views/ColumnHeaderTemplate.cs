/*
 * Builds the item template for a list control: each item is a four-column grid holding a thin
 * marker bar, an icon, a badge and a text block. CreateLayoutGrid defines the columns, and
 * CreateVisualTree places one element in each column in the same order. The marker column belongs
 * to a shared size group, and the constructor's shared-size scope keeps that column the same width
 * in every item.
 */
namespace Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;

    internal sealed class ColumnHeaderTemplate : FunctionListBox
    {
        public ColumnHeaderTemplate()
        {
            Configure(true, ResourceStrings.Get(-1197617730), ResourceStrings.Get(-1197535995), ResourceStrings.Get(-1197639406), ResourceStrings.Get(-1197536876), ResourceStrings.Get(-1197536882));
            // Makes this control the scope for SharedSizeGroup, so the marker column in every
            // item's grid takes the width of the widest one. For example, if any single item shows
            // its marker (2 wide plus a left margin of 3), every item reserves those 5 units.
            Grid.SetIsSharedSizeScope(this, true);
        }

        protected override FrameworkElementFactory CreateVisualTree()
        {
            var grid = CreateLayoutGrid();

            var marker = CreateMarker();
            // Column indexes 0 to 3 here must match the order in which CreateLayoutGrid appends
            // its column definitions, or elements land in the wrong column.
            marker.SetValue(Grid.ColumnProperty, 0);
            grid.AppendChild(marker);

            var icon = CreateIconElement(IconPath);
            icon.SetValue(Grid.ColumnProperty, 1);
            grid.AppendChild(icon);

            var badge = CreateBadgeElement(BadgePath, BadgeToolTipPath);
            badge.SetValue(Grid.ColumnProperty, 2);
            grid.AppendChild(badge);

            var text = CreateTextElement(TextPath, DetailPath, false, 0);
            text.SetValue(Grid.ColumnProperty, 3);
            grid.AppendChild(text);

            return grid;
        }

        private FrameworkElementFactory CreateMarker()
        {
            var marker = new FrameworkElementFactory(typeof(Rectangle));
            marker.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 3, 0, 3));
            marker.SetValue(FrameworkElement.WidthProperty, 2d);
            marker.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            // FindResource resolves the key from this control's resource chain when this method
            // runs and throws if the key is absent; the brush is stored as a plain value, not
            // tracked as a dynamic reference.
            marker.SetValue(Shape.FillProperty, (Brush)FindResource(ResourceStrings.Get(-1197537183)));
            // The binding names no source, so it reads from each item's data context;
            // BooleanToVisibilityConverter maps false to Collapsed, which lets the auto-sized
            // marker column shrink to nothing.
            var visibilityBinding = new Binding(ResourceStrings.Get(-1197536181))
            {
                Converter = new BooleanToVisibilityConverter()
            };
            marker.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            return marker;
        }

        private FrameworkElementFactory CreateLayoutGrid()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));

            var markerColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            markerColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            markerColumn.SetValue(DefinitionBase.SharedSizeGroupProperty, ResourceStrings.Get(-1197608463));

            var iconColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            iconColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);

            var badgeColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            badgeColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);

            var textColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            // The star width gives the text column all space left after the three auto-sized
            // columns.
            textColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));

            grid.AppendChild(markerColumn);
            grid.AppendChild(iconColumn);
            grid.AppendChild(badgeColumn);
            grid.AppendChild(textColumn);
            return grid;
        }
    }
}
