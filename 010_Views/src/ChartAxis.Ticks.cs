using System;
using System.Collections.Generic;

/// <summary>
/// The tick values of the chart's value axis (no WPF here, so the tests compile this half alone).
/// </summary>
internal sealed partial class ChartAxis
{
    /// <summary>
    /// Rounds minimum..maximum out to whole steps of 1, 2, 2.5 or 5 times a power of ten, taking the
    /// smallest such step that needs no more than maxCount ticks (at least 2), and returns the ticks
    /// from the rounded minimum to the rounded maximum. A flat range is widened to take in zero (or
    /// 0..1 when it is zero). Example: 3..97 with at most 6 ticks gives 0, 20, 40, 60, 80, 100.
    /// </summary>
    internal static List<decimal> ComputeTickValues(decimal minimum, decimal maximum, int maxCount)
    {
        if (maxCount < 2) maxCount = 2;
        if (minimum > maximum) (minimum, maximum) = (maximum, minimum);
        if (minimum == maximum)
        {
            if (maximum > 0) minimum = 0;
            else if (minimum < 0) maximum = 0;
            else maximum = 1;
        }

        decimal step = NiceStep((maximum - minimum) / (maxCount - 1));
        decimal first = Math.Floor(minimum / step) * step;
        decimal last = Math.Ceiling(maximum / step) * step;
        // Rounding both ends out can add up to two steps; the next larger step then fits.
        while ((last - first) / step + 1 > maxCount)
        {
            step = NiceStep(step * 1.01m);
            first = Math.Floor(minimum / step) * step;
            last = Math.Ceiling(maximum / step) * step;
        }

        List<decimal> ticks = new List<decimal>();
        for (decimal tick = first; tick <= last; tick += step)
        {
            ticks.Add(tick);
        }
        return ticks;
    }

    /// <summary>
    /// The smallest of 1, 2, 2.5, 5 and 10 times a power of ten that is not below rough.
    /// </summary>
    private static decimal NiceStep(decimal rough)
    {
        decimal power = 1m;
        while (power <= rough / 10m) power *= 10m;
        while (power > rough && power > 0.0000000001m) power /= 10m;

        foreach (decimal factor in new[] { 1m, 2m, 2.5m, 5m })
        {
            if (factor * power >= rough) return factor * power;
        }
        return power * 10m;
    }
}
