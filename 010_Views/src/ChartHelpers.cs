/*
 * Converts between data values or item indexes and chart coordinates, and picks default style,
 * aggregation, line size and icon for chart series. InterpolateCoordinate maps along an inverted
 * axis, where maximum sits at start, while InterpolateValue maps minimum to start; the two
 * ReverseInterpolate methods undo these mappings. Forward results pass through
 * WpfHelpers.RoundToHalfPixel. The Apply methods read a dataset field to choose series settings
 * and leave the series unchanged when no dataset or matching field is found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

internal static class ChartHelpers
{
    public static double IndexToCoordinate(int index, int firstIndex, double start, double step)
    {
        // Example: index 5, firstIndex 2, start 10 and step 20 give 10 + 20 * 3 = 70 before
        // rounding.
        return WpfHelpers.RoundToHalfPixel(start + step * (index - firstIndex));
    }

    public static double InterpolateCoordinate(decimal value, decimal minimum, decimal maximum, double start, double length)
    {
        double coordinate;
        // An empty range puts every value at start + length, the minimum's end of this inverted
        // axis, and avoids dividing by zero.
        if (minimum == maximum)
        {
            coordinate = start + length;
        }
        else
        {
            // Example: value 25 in the range 0 to 100, start 0 and length 200 give 75 * 200 / 100
            // = 150.
            coordinate = start + (double)(maximum - value) * length / (double)(maximum - minimum);
        }
        return WpfHelpers.RoundToHalfPixel(coordinate);
    }

    public static double InterpolateValue(decimal value, decimal minimum, decimal maximum, double start, double length)
    {
        double coordinate;
        if (minimum == maximum)
        {
            // An empty range puts every value at start, where the minimum sits in this direction.
            coordinate = start;
        }
        else
        {
            // Example: value 25 in the range 0 to 100, start 0 and length 200 give 200 * 25 / 100
            // = 50.
            coordinate = start + length * (double)(value - minimum) / (double)(maximum - minimum);
        }
        return WpfHelpers.RoundToHalfPixel(coordinate);
    }

    public static int CoordinateToIndex(double coordinate, int firstIndex, double start, double step, int count)
    {
        // The cast truncates toward zero before the clamp to 0 through count - 1. Example:
        // coordinate 75, start 10, step 20 and firstIndex 2 give (int)3.25 + 2 = 5.
        int index = (int)((coordinate - start) / step) + firstIndex;
        if (index < 0)
        {
            index = 0;
        }
        if (index > count - 1)
        {
            index = count - 1;
        }
        return index;
    }

    public static decimal ComputeDeviation(decimal first, decimal second, decimal minimum, decimal maximum, double length)
    {
        if (maximum == minimum)
        {
            return 0m;
        }
        // Both values use the inverted mapping of InterpolateCoordinate, without start or
        // rounding, and the absolute pixel gap is returned. Example: 20 and 30 in 0 to 100 over
        // length 200 give 160 and 140, so 20.
        double firstCoordinate = (double)(maximum - first) * length / (double)(maximum - minimum);
        return (decimal)Math.Abs((double)(maximum - second) * length / (double)(maximum - minimum) - firstCoordinate);
    }

    public static decimal ReverseInterpolateFromEnd(double coordinate, double start, double length, decimal minimum, decimal maximum)
    {
        double min = (double)minimum;
        double max = (double)maximum;
        // Inverse of InterpolateCoordinate: coordinate 150, start 0, length 200 and range 0 to 100
        // give 100 - 75 = 25.
        return (decimal)(max - (coordinate - start) * (max - min) / length);
    }

    public static decimal ReverseInterpolateFromStart(double coordinate, double start, double length, decimal minimum, decimal maximum)
    {
        double min = (double)minimum;
        double max = (double)maximum;
        // Inverse of InterpolateValue: coordinate 50 with those same inputs gives 0 + 25 = 25.
        return (decimal)(min + (coordinate - start) * (max - min) / length);
    }

    public static void ApplyColumnStyle(Series series, ChartCore chart, IDataset dataset)
    {
        if (dataset != null && chart.Categories.Any())
        {
            // The key pairs the chart's current category with a resource string; the mapped column
            // decides the style only when it names a field found in the dataset.
            Tuple<object, string> key = new Tuple<object, string>(chart.Category, ResourceStrings.ResolveString(548613856));
            if (chart.ColumnNameMappings.TryGetValue(key, out string columnName) && !string.IsNullOrEmpty(columnName))
            {
                var field = dataset.FindField(columnName);
                if (OptionExt.IsSome(field))
                {
                    ColumnFormat format = TypeDetector.SuggestNumberFormat((Field)field.Value);
                    // A date column format gives a line series; any other suggested format gives
                    // bars.
                    series.Style = ContractsUtil.IsDateColumnFormat(format) ? SeriesStyle.Line : SeriesStyle.Bar;
                }
            }
        }
    }

    public static void ApplyAggregation(Series series, ChartCore chart, IDataset dataset)
    {
        if (dataset != null)
        {
            var field = dataset.FindField(series.ColumnName);
            if (OptionExt.IsSome(field))
            {
                ColumnType columnType = TypeDetector.SuggestColumnType((Field)field.Value);
                // Text and date columns are counted; every other suggested column type is summed.
                series.Aggregation = columnType == ColumnType.Text || columnType == ColumnType.Date
                    ? SeriesAggregation.Count
                    : SeriesAggregation.Sum;
            }
        }
    }

    public static void ApplySize(Series series, GraphCanvasRenderer renderer)
    {
        // Only line series are sized; thresholds are checked from the largest down, so a scale
        // factor of 50 or more is Big, 10 up to 50 Medium, and below 10 Small.
        if (series.Style == SeriesStyle.Line)
        {
            if (renderer.GetScaleFactor() >= 50d)
            {
                series.Size = SeriesPlotSize.Big;
                return;
            }
            if (renderer.GetScaleFactor() >= 10d)
            {
                series.Size = SeriesPlotSize.Medium;
                return;
            }
            series.Size = SeriesPlotSize.Small;
        }
    }

    public static ImageSource GetStyleIcon(SeriesStyle style)
    {
        switch (style)
        {
            case SeriesStyle.Area:
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548537213));
            case SeriesStyle.Bar:
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548537181));
            case SeriesStyle.Line:
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548537278));
            case SeriesStyle.Scatter:
                return ResourceLoader.GetImage(ResourceStrings.ResolveString(548537116));
            default:
                // Styles without an icon here give null.
                return null;
        }
    }

    public static Rect NormalizeRect(double left, double top, double right, double bottom)
    {
        // Swapping lets callers pass the two corners in either order.
        if (right < left)
        {
            HelperUtil.Swap(ref left, ref right);
        }
        if (bottom < top)
        {
            HelperUtil.Swap(ref top, ref bottom);
        }

        double width = right - left;
        // Width and height are raised to at least 1, so a zero-sized span still gives a rectangle
        // with area.
        if (width < 1d)
        {
            width = 1d;
        }

        double height = bottom - top;
        if (height < 1d)
        {
            height = 1d;
        }

        // Only the position is rounded. Example: (10.6, 5, 3.2, 5) swaps to left 3.2 and right
        // 10.6, width 7.4, height 0 raised to 1, giving Rect(3, 5, 7.4, 1).
        return new Rect(Math.Round(left), Math.Round(top), width, height);
    }

    public static Point RoundPoint(Point point)
    {
        return new Point(WpfHelpers.RoundToHalfPixel(point.X), WpfHelpers.RoundToHalfPixel(point.Y));
    }
}
