namespace Morph.Wpf.Common.Mappers
{
    using Morph.FSContracts;
    using System.Windows.Media;

    /// <summary>
    /// Converts between the model colour (ColorStruct) of report texts, titles and chart series and the WPF Color,
    /// as WpfColorGradientMapper does for gradients.
    /// </summary>
    public static class WpfColorMapper
    {
        public static Color ToWindowsColor(ColorStruct color)
        {
            return WpfColorGradientMapper.FromColorStruct(color);
        }

        public static ColorStruct ToColorContainer(Color color)
        {
            return WpfColorGradientMapper.ToColorStruct(color);
        }
    }
}
