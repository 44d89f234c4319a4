namespace Morph.Wpf.Common.Utils
{
    using System.Windows.Media;

    public static class BrushUtils
    {
        /// <summary>
        /// A solid brush of the color at the given opacity (0 clear to 1 opaque), frozen so that it can be shared,
        /// as the table metadata dialog keeps its bar brushes: Colors.Blue.MakeBrush(.14) paints a light blue bar.
        /// </summary>
        public static SolidColorBrush MakeBrush(this Color color, double opacity)
        {
            var brush = new SolidColorBrush(color) { Opacity = opacity };
            brush.Freeze();
            return brush;
        }
    }
}
