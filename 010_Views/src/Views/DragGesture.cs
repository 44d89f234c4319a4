using System;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Pointer and pixel helpers of the drawn controls.
    /// </summary>
    internal static class DragGesture
    {
        /// <summary>
        /// The centre of the physical pixel a coordinate falls in (device independent units are
        /// pixels at 96 dpi), so a line of one pixel drawn there covers one pixel row or column
        /// instead of blurring across two.
        /// </summary>
        public static double PointToPhysicalPixel(double point)
        {
            return Math.Floor(point) + 0.5;
        }

        /// <summary>
        /// The rectangle with each of its edges snapped as <see cref="PointToPhysicalPixel"/> does.
        /// </summary>
        public static Rect PointsToPhysicalPixel(Rect rect)
        {
            var topLeft = new Point(PointToPhysicalPixel(rect.Left), PointToPhysicalPixel(rect.Top));
            var bottomRight = new Point(PointToPhysicalPixel(rect.Right), PointToPhysicalPixel(rect.Bottom));
            return new Rect(topLeft, bottomRight);
        }
    }
}
