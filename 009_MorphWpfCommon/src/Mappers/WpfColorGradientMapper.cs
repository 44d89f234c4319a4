namespace Morph.Wpf.Common.Mappers
{
    using Morph.FSContracts;
    using System.Windows.Media;

    /// <summary>
    /// Converts between the model colour (ColorStruct) and the WPF Color, channel by channel in
    /// both directions.
    /// </summary>
    public static class WpfColorGradientMapper
    {
        public static Color FromColorStruct(ColorStruct color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static ColorStruct ToColorStruct(Color color)
        {
            return new ColorStruct(color.A, color.R, color.G, color.B);
        }
    }
}
