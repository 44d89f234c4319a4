using System;
using System.Collections.Generic;
using System.Threading;

namespace Morph.FSContracts
{
    public partial class Field
    {
        /// <summary>
        /// The histogram of the field's numbers in bins of the given width (the histogram filter's step): the first
        /// bin starts at the smallest number rounded down to a multiple of the width, each bin holds the rows whose
        /// number lies in [Lower, Upper). Cells that are no numbers are left out; no numbers, or a width of zero or
        /// less, give no bins.
        /// </summary>
        public Histogram GetHistogram(decimal stepWidth, CancellationToken token)
        {
            List<decimal> numbers = new List<decimal>();
            for (int i = 0; i < column.Length; i++)
            {
                token.ThrowIfCancellationRequested();
                if (column.GetItem(i) is Cell.Number number)
                {
                    numbers.Add(number.Item);
                }
            }
            if (numbers.Count == 0 || stepWidth <= 0)
            {
                return new Histogram(Array.Empty<HistogramBin>());
            }
            decimal min = decimal.MaxValue, max = decimal.MinValue;
            foreach (decimal n in numbers)
            {
                min = Math.Min(min, n);
                max = Math.Max(max, n);
            }
            decimal start = Math.Floor(min / stepWidth) * stepWidth;
            int binCount = (int)Math.Floor((max - start) / stepWidth) + 1;
            int[] counts = new int[binCount];
            foreach (decimal n in numbers)
            {
                counts[(int)Math.Floor((n - start) / stepWidth)]++;
            }
            HistogramBin[] bins = new HistogramBin[binCount];
            for (int b = 0; b < binCount; b++)
            {
                bins[b] = new HistogramBin(start + b * stepWidth, start + (b + 1) * stepWidth, counts[b]);
            }
            return new Histogram(bins);
        }
    }
}
