/*
 * Shows a set of numbered page images in a resizable modal window. ShowImages stores the name
 * prefix, image count and image size on a new dialog before opening it. When the window loads, the
 * grid is given that size and one image per page number is added to it, so the setters must run
 * before the window is shown.
 */
using Morph.CSContracts.Util;
using System;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for ImageViewerDialog.xaml
    /// </summary>
    internal sealed partial class ImageViewerDialog : BaseWindow
    {
        //*constructors*//

        public ImageViewerDialog()
        {
            InitializeComponent();

            this.Loaded += WindowLoadedHandler;
        }

        //*properties*//

        #region ImageNamePrefix

        private string imageNamePrefix = string.Empty;

        public string GetImageNamePrefix()
        {
            return this.imageNamePrefix;
        }
        public void SetImageNamePrefix(string value)
        {
            this.imageNamePrefix = value;
        }

        #endregion

        #region ImageCount

        private int imageCount;

        public int GetImageCount()
        {
            return this.imageCount;
        }
        public void SetImageCount(int value)
        {
            this.imageCount = value;
        }

        #endregion

        #region ImageHeight

        private double imageHeight;

        public double GetImageHeight()
        {
            return this.imageHeight;
        }
        public void SetImageHeight(double value)
        {
            this.imageHeight = value;
        }

        #endregion

        #region ImageWidth

        private double imageWidth;

        public double GetImageWidth()
        {
            return this.imageWidth;
        }
        public void SetImageWidth(double value)
        {
            this.imageWidth = value;
        }

        #endregion

        //*initialize*//

        #region OnInitialized

        protected override void OnInitialized(EventArgs e)
        {
            this.ResizeMode = ResizeMode.CanResize;
            this.SizeToContent = SizeToContent.Manual;

            base.OnInitialized(e);
        }

        #endregion

        //*controls*//

        #region WindowLoadedHandler

        private void WindowLoadedHandler(object sender, EventArgs e)
        {
            // The image size is set on the grid before LoadImages adds any image.
            this.ImageGrid.SetImageSize(this.GetImageWidth(), this.GetImageHeight());

            //load image into view
            LoadImages();
        }

        #endregion

        //*helper methods*//

        #region LoadImages

        void LoadImages()
        {
            // Page numbers run from 1 up to and including the count, so a count of zero or less
            // adds no images.
            for (int i = 1; i <= this.GetImageCount(); ++i)
            {
                // With prefix "scan" and a count of 2, this builds the strings
                // Url='scan_Page_1.jpg' and Url='scan_Page_2.jpg' in that order.
                this.ImageGrid.AddImage(WpfUtil.UriToImageSource(@"Url='" + this.GetImageNamePrefix() + "_Page_" + i + @".jpg'"), null, null);
            }
        }

        #endregion

        #region Loader

        /// <summary>
        /// All values are stored before ShowDialog because the Loaded handler reads them. The call
        /// blocks until the window closes and returns nothing about how it was closed.
        /// </summary>
        public static void ShowImages(string title, string imageNamePrefix, int imageCount, double imageWidth, double imageHeight)
        {
            //construct the form
            ImageViewerDialog imageView = new ImageViewerDialog();
            imageView.Title = title;
            imageView.SetImageNamePrefix(imageNamePrefix);
            imageView.SetImageCount(imageCount);
            imageView.SetImageWidth(imageWidth);
            imageView.SetImageHeight(imageHeight);

            //show the form modally
            imageView.ShowDialog();
        }

        #endregion
    }
}
