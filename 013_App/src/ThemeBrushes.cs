/*
 * The static constructor applies the Default theme before the class is first used.
 */
using System.Windows.Media;

internal static partial class ThemeBrushes
{
    private static Brush currentBrush;

    static ThemeBrushes()
    {
        ApplyTheme(ThemeKind.Default);
    }
}
