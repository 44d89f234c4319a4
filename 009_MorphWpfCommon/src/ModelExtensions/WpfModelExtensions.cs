namespace Morph.Wpf.Common.ModelExtensions
{
    using Morph.CSContracts.WpfWrapper;
    using System.Windows.Media;

    public static class WpfModelExtensions
    {
        /// <summary>
        /// Overwrites any image already stored under PropertyListImage.
        /// </summary>
        public static void SetWpfImage(this IWpfBoundModel model, ImageSource icon)
        {
            model.WpfExtensionData.WpfObjects[IWpfBoundModel.PropertyListImage] = icon;
        }

        public static ImageSource? GetWpfImage(this IWpfBoundModel model)
        {
            if (model.WpfExtensionData.WpfObjects.TryGetValue(IWpfBoundModel.PropertyListImage, out object? o))
            {
                // A non-image object stored under the key yields null rather than throwing.
                return o as ImageSource;
            }

            return null;
        }
    }
}
