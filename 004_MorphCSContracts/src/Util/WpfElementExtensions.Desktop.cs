using System.Windows;
using System.Windows.Controls;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The grid helpers of <see cref="WpfUtil"/> in the extension form the desktop controls call them in
    /// (element.AddToGrid(grid, column, row), grid.AddGridRows(heights), element.ActualHeightWithMargins()).
    /// </summary>
    public static class WpfElementExtensions
    {
        public static UIElement AddToGrid(this UIElement element, Grid grid, int column, int row, int columnSpan = 1, int rowSpan = 1)
            => WpfUtil.AddToGrid(element, grid, column, row, columnSpan, rowSpan);

        public static void AddGridColumns(this Grid grid, params GridLength[] widths) => WpfUtil.AddGridColumns(grid, widths);

        public static void AddGridRows(this Grid grid, params GridLength[] heights) => WpfUtil.AddGridRows(grid, heights);

        public static double ActualHeightWithMargins(this FrameworkElement element) => WpfUtil.ActualHeightWithMargins(element);
    }
}
