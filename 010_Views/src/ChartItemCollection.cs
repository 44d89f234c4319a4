/*
 * Holds series renderers and forwards range updates and drawing to each in collection order, and
 * reports the lowest minimum and highest maximum across all of them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

internal sealed class ChartItemCollection : Collection<SeriesRenderer>
{
    public ChartItemCollection() { }

    public void UpdateAll()
    {
        foreach (SeriesRenderer item in this)
            item.UpdateRange();
    }

    public void DrawAll(DrawingContext context, int startPosX, int baselineY, decimal minX, decimal maxX)
    {
        foreach (SeriesRenderer item in this)
            item.Draw(context, startPosX, baselineY, minX, maxX);
    }

    public decimal GetMinimum()
    {
        // An empty collection yields 0, since Min over no elements would throw.
        if (Count > 0)
        {
            return this.Min(c => c.GetMinValue());
        }
        return 0m;
    }

    public decimal GetMaximum()
    {
        // Same empty-collection rule as GetMinimum: 0 instead of an exception from Max.
        if (Count > 0)
        {
            return this.Max(c => c.GetMaxValue());
        }
        return 0m;
    }
}
