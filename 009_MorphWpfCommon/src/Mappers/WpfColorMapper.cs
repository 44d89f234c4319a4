namespace Morph.Wpf.Common.Mappers
{
    using Morph.FSContracts;
    using System.Windows.Media;

    /// <summary>
    /// The colour conversion of WpfColorGradientMapper under the names the report and chart views call: the model
    /// colour (ColorStruct) to the WPF Color and back.
    /// </summary>
    public static class WpfColorMapper
    {
        public static Color ToWindowsColor(ColorStruct color) => WpfColorGradientMapper.FromColorStruct(color);

        public static ColorStruct ToColorContainer(Color color) => WpfColorGradientMapper.ToColorStruct(color);
    }
}
