using System.Windows.Media;

internal static partial class ThemeBrushes
{
    /// <summary>
    /// Takes the brush of the empty-cell background shade the preferences name (very light gray, light gray
    /// or gray).
    /// </summary>
    private static void InitializeBrush(CellBackground shade)
    {
        switch (shade)
        {
            case CellBackground.LightGray:
                SetBrush(Brushes.LightGray);
                break;
            case CellBackground.Gray:
                SetBrush(Brushes.Gray);
                break;
            default:
                SetBrush(Brushes.WhiteSmoke);
                break;
        }
    }
}
