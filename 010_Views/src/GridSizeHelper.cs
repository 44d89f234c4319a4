/*
 * Maps a font size setting to a grid's frozen column and row counts and a column width ratio, then
 * refreshes the grid so the new layout shows.
 */
using Views;

internal static class GridSizeHelper
{
    public static void ApplySizePreset(GridHostControl grid, FontSizeSetting size)
    {
        // Any setting not covered by the switch keeps these defaults: no frozen columns or rows
        // and a width ratio of 1.
        int frozenColumnCount = 0;
        int frozenRowCount = 0;
        double widthScale = 1;

        switch (size)
        {
            case FontSizeSetting.Small:
                frozenColumnCount = 11;
                frozenRowCount = 2;
                widthScale = 1;
                break;
            case FontSizeSetting.Medium:
                frozenColumnCount = 15;
                frozenRowCount = 3;
                widthScale = 1.4;
                break;
            case FontSizeSetting.Large:
                frozenColumnCount = 20;
                frozenRowCount = 4;
                widthScale = 1.8;
                break;
        }

        grid.SetFrozenColumnCount(frozenColumnCount);
        grid.SetFrozenRowCount(frozenRowCount);
        grid.Columns.SetWidthRatio(widthScale);
        grid.Refresh();
    }
}
