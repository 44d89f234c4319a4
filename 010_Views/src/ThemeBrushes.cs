/*
 * Holds one shared static brush, set up through InitializeBrush with a very light gray cell
 * background when the class is first used.
 */
using System.Windows.Media;

internal static partial class ThemeBrushes
{
    private static Brush s_brush;

    static ThemeBrushes()
    {
        InitializeBrush(CellBackground.VeryLightGray);
    }

    public static Brush GetBrush()
    {
        return s_brush;
    }

    private static void SetBrush(Brush brush)
    {
        s_brush = brush;
    }
}
