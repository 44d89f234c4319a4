using System.Windows;
using System.Windows.Controls;

/// <summary>
/// The grid helpers of WpfUtil in the form that many views call them: element.AddToGrid(grid, column, row, ...),
/// grid.AddGridColumns(...), grid.AddGridRows(...).
/// </summary>
internal static class GridExtensions
{
    public static UIElement AddToGrid(this UIElement element, Grid grid, int column = 0, int row = 0, int columnSpan = 1, int rowSpan = 1)
    {
        return WpfUtil.AddToGrid(element, grid, column, row, columnSpan, rowSpan);
    }

    public static void AddGridColumns(this Grid grid, params GridLength[] widths)
    {
        WpfUtil.AddGridColumns(grid, widths);
    }

    public static void AddGridRows(this Grid grid, params GridLength[] heights)
    {
        WpfUtil.AddGridRows(grid, heights);
    }

    public static RowDefinition AddGridRow(this Grid grid)
    {
        return WpfUtil.AddGridRow(grid);
    }

    public static RowDefinition AddGridRow(this Grid grid, GridLength height)
    {
        return WpfUtil.AddGridRow(grid, height);
    }
}
