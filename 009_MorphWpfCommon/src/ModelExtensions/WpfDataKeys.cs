/*
 * Holds constant string keys for WPF-specific data, such as the key used for an image.
 */
namespace Morph.Wpf.Common.ModelExtensions
{
    public static class WpfDataKeys
    {
        public const string Image = "WPF_Image";

    }
}
