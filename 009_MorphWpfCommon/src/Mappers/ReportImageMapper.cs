namespace Morph.Wpf.Common.Mappers
{
    using System.IO;
    using System.Windows.Media.Imaging;
    using Morph.CSContracts.Reporting;

    /// <summary>
    /// Turns the bytes of a report image (ReportImage.ImageData) into the WPF bitmap its properties panel shows.
    /// </summary>
    public static class ReportImageMapper
    {
        /// <summary>
        /// The image's bitmap, read at once (the bytes are not kept open) and frozen; null for an image without data.
        /// </summary>
        public static BitmapImage ToBitmapImage(ReportImage image)
        {
            byte[] data = image?.ImageData;
            if (data == null || data.Length == 0)
            {
                return null;
            }

            var bitmap = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
            }
            bitmap.Freeze();
            return bitmap;
        }
    }
}
