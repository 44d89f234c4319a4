/*
 * Picks a colour for each new chart series that still has the transparent colour, which marks it
 * as not chosen by the user. A fixed list of twelve colours is built once in the static
 * constructor and split into two six-colour palettes. The odd palette holds entries 1, 3, 5, 7, 9
 * and 11 and is used for bars; the even palette holds entries 0, 2, 4, 6, 8 and 10 and is used for
 * lines. Each new series takes the colour after the one used by the last series of the same group
 * in the collection, wrapping at the end of its palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Colors = Morph.CSContracts.Colors.KnownColors;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Mappers;

internal sealed class SeriesColorAssigner
{
    readonly SeriesCollection seriesCollection;
    private static List<Color> _colorList;
    private static List<ColorStruct> _colorList_colorStructure;
    private static List<ColorStruct> _colorList_colorStructure_fillIn;
    private static List<ColorStruct> _colorList_colorStructure_outline;

    public SeriesColorAssigner(SeriesCollection seriesCollection) { this.seriesCollection = seriesCollection; }
    static SeriesColorAssigner()
    {
        ColorList_Set();
    }

    /// <summary>
    /// Will set the color of the series, unless it was already set by the user.
    /// </summary>
    public void AssignSeriesColor(Series series)
    {
        if (GetColorStructPalette() == null || GetOddPalette() == null ||
            GetEvenPalette() == null) { return; }

        // Transparent means unset. Any other colour, including one chosen earlier by this class,
        // is kept.
        if (series.Color != Colors.Transparent) { return; }

        switch (series.Style)
        {
            case SeriesStyle.Bar:
            {
                // Worked example: if the last bar uses odd-palette index 5, i becomes 6, which
                // exceeds 5 and wraps to 0. If there is no bar yet, or the last bar's colour is
                // not in the palette, the result is -1 and the count is used instead: with no
                // bars, (0 + 1) % 6 = 1, the second odd colour.
                var i = ColorFromIndex_bar();
                if (i == -1)
                {
                    i = (BarCount() + 1) % GetOddPalette().Count;
                }
                else
                {
                    i++;
                    if (i > GetOddPalette().Count - 1) { i = 0; }
                }
                series.Color = GetOddPalette()[i];
                break;
            }
            case SeriesStyle.Line:
            {
                // Works like the bar case, but over the even palette, so lines and bars never
                // share a colour.
                var i = ColorFromIndex_spline();
                if (i == -1)
                {
                    i = (SplineCount() + 1) % GetEvenPalette().Count;
                }
                else
                {
                    i++;
                    if (i > GetEvenPalette().Count - 1) { i = 0; }
                }
                series.Color = GetEvenPalette()[i];
                break;
            }
            default:
            {
                // Every other style falls back to the full 12-colour palette. Only dot
                // and dash series are counted for the index.
                var i = ColorFromIndex_other();
                // As with bars, -1 means there is no dot or dash series yet, or the last one has a
                // colour outside the full palette; with three such series, (3 + 1) % 12 = 4.
                if (i == -1)
                {
                    i = (OtherCount() + 1) % GetColorStructPalette().Count;
                }
                else
                {
                    i++;
                    if (i > GetColorStructPalette().Count - 1) { i = 0; }
                }
                series.Color = GetColorStructPalette()[i];
                break;
            }
        }
    }

    /// <summary>
    /// Counts are taken over the whole collection, and they decide the colour only on the fallback
    /// path, when the last series of the same group gives no index.
    /// </summary>
    private int BarCount() { return seriesCollection.Count(b => b.Style == SeriesStyle.Bar); }
    private int SplineCount() { return seriesCollection.Count(b => b.Style == SeriesStyle.Line); }
    private int OtherCount()
    {
        // Counts only the dot and dash styles, even though the default branch also handles any
        // other style.
        return seriesCollection.Count(b => HelperUtil.IsOneOf(b.Style, SeriesStyle.Dot, SeriesStyle.Dash));
    }

    private int ColorFromIndex_bar()
    {
        var series = seriesCollection.LastOrDefault(b => b.Style == SeriesStyle.Bar);
        if (series == null) { return -1; }
        return GetOddPalette().IndexOf(series.Color);
    }
    private int ColorFromIndex_spline()
    {
        var series = seriesCollection.LastOrDefault(b => b.Style == SeriesStyle.Line);
        if (series == null) { return -1; }
        return GetEvenPalette().IndexOf(series.Color);
    }
    private int ColorFromIndex_other()
    {
        var series = seriesCollection.LastOrDefault(b => HelperUtil.IsOneOf(b.Style, SeriesStyle.Dot, SeriesStyle.Dash));
        if (series == null) { return -1; }
        return GetColorStructPalette().IndexOf(series.Color);
    }

    /// <summary>
    /// Alternate colors are specifically used for the fill-ins of a spline line. Those colors look the same,
    /// but they're fainter than the outline colors.
    /// </summary>
    public static List<Color> GetPaletteColors()
    {
        return _colorList;
    }
    private static void ColorList_Set(List<Color> colorList)
    {
        _colorList = colorList;
    }
    private static void ColorList_Set()
    {
        ColorList_Set(new List<Color>
        {
            Color.FromRgb(170, 206, 251),
            Color.FromRgb(64, 142, 238),
            Color.FromRgb(173, 230, 164),
            Color.FromRgb(73, 188, 52),
            Color.FromRgb(255, 227, 145),
            Color.FromRgb(255, 170, 43),
            Color.FromRgb(255, 193, 209),
            Color.FromRgb(251, 96, 83),
            Color.FromRgb(172, 218, 229),
            Color.FromRgb(44, 186, 186),
            Color.FromRgb(220, 220, 220),
            Color.FromRgb(177, 177, 177)
        });
        ColorList_Set_ColorStructure();
    }

    /// <summary>
    /// Each palette list is shared by all instances and is returned directly, so a caller that
    /// changes it changes the colours every assigner hands out.
    /// </summary>
    public static List<ColorStruct> GetColorStructPalette()
    {
        return _colorList_colorStructure;
    }
    private static void ColorList_Set_colorStructure(List<ColorStruct> colorList)
    {
        _colorList_colorStructure = colorList;
    }

    public static List<ColorStruct> GetEvenPalette()
    {
        return _colorList_colorStructure_fillIn;
    }
    private static void ColorList_Set_colorStructure_fillIn(List<ColorStruct> colorList)
    {
        _colorList_colorStructure_fillIn = colorList;
    }

    public static List<ColorStruct> GetOddPalette()
    {
        return _colorList_colorStructure_outline;
    }
    private static void ColorList_Set_colorStructure_outline(List<ColorStruct> colorList)
    {
        _colorList_colorStructure_outline = colorList;
    }
    /// <summary>
    /// The full palette must be built first, because both halves are filled by stepping through it
    /// by index. The even loop starts at 0 and the odd loop at 1, each in steps of two, giving six
    /// entries apiece from twelve.
    /// </summary>
    private static void ColorList_Set_ColorStructure()
    {
        ColorList_Set_colorStructure(GetPaletteColors().Select(WpfColorMapper.ToColorContainer).ToList());
        ColorList_Set_colorStructure_fillIn((new List<ColorStruct>()));
        for (int i = 0; i <= GetColorStructPalette().Count - 1; i += 2)
        {
            GetEvenPalette().Add(GetColorStructPalette()[i]);
        }
        ColorList_Set_colorStructure_outline((new List<ColorStruct>()));
        for (int i = 1; i <= GetColorStructPalette().Count - 1; i += 2)
        {
            GetOddPalette().Add(GetColorStructPalette()[i]);
        }
    }
}
