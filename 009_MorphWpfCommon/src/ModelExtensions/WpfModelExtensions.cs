/*
 * Stores and reads an ImageSource under the WpfDataKeys.Image entry of a bound model's WpfObjects
 * dictionary, the same dictionary WpfDataExtension looks up by key.
 */
namespace Morph.Wpf.Common.ModelExtensions
{
    using Morph.CSContracts.WpfWrapper;
    using System.Windows.Media;

    public static class WpfModelExtensions
    {
        /// <summary>
        /// Overwrites any image already stored under WpfDataKeys.Image.
        /// </summary>
        public static void SetWpfImage(this IWpfBoundModel model, ImageSource icon)
        {
            model.WpfExtensionData.WpfObjects[WpfDataKeys.Image] = icon;
        }

        /// <summary>
        /// Returns null when there is no entry or the stored object is not an ImageSource.
        /// </summary>
        public static ImageSource? GetWpfImage(this IWpfBoundModel model)
        {
            if (model.WpfExtensionData.WpfObjects.TryGetValue(WpfDataKeys.Image, out object? o))
            {
                return o as ImageSource;
            }

            return null;
        }
    }
}
