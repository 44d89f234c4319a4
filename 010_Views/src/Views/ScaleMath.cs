using System;

namespace Views
{
    /// <summary>
    /// Maps values to pixels and back on a drawn scale: a value axis that runs up from the bottom
    /// of an area, and a row of equal slots that runs right from its left edge.
    /// </summary>
    internal static class ScaleMath
    {
        /// <summary>
        /// The pixel row of a value on a scale from min (at the bottom, top + height) to max (at
        /// the top); with no span (max equal to min) every value sits at the bottom.
        /// </summary>
        public static double MapValueToPixel(decimal value, decimal min, decimal max, double top, double height)
        {
            if (max == min)
            {
                return top + height;
            }
            return top + height - (double)((value - min) / (max - min)) * height;
        }

        /// <summary>
        /// The value at a pixel row of the same scale: the reverse of <see cref="MapValueToPixel"/>.
        /// </summary>
        public static decimal MapPixelToValue(double pixel, double top, double height, decimal min, decimal max)
        {
            if (height <= 0)
            {
                return min;
            }
            return min + (decimal)((top + height - pixel) / height) * (max - min);
        }

        /// <summary>
        /// The index of the slot a pixel column falls in, counting from firstIndex at the left edge;
        /// -1 when the column lies outside the count slots.
        /// </summary>
        public static int MapPixelToIndex(double pixel, int firstIndex, double left, double slotWidth, int count)
        {
            if (slotWidth <= 0 || pixel < left)
            {
                return -1;
            }
            int slot = (int)Math.Floor((pixel - left) / slotWidth);
            return slot < count ? firstIndex + slot : -1;
        }
    }
}
