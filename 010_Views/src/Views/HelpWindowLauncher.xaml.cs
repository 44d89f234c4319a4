/*
 * Shows a dialog with a carousel of numbered help images and optional captions. ShowModal and
 * ShowModeless create the window, store the image settings through the setters, and only then show
 * it; the Loaded handler reads those settings to size the carousel and load the images, so they
 * must be set before the window loads. The modeless form uses the tool window style, which hides
 * the OK button and lets Escape close the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Interaction logic for HelpWindowLauncher.xaml
    /// </summary>
    internal sealed partial class HelpWindowLauncher : DialogWindowBase
    {
		public HelpWindowLauncher()
		{
			InitializeComponent();
			// Deferred to Loaded so that settings the static methods assign after construction are
			// already in place.
			this.Loaded += (s, e) => {

				_imageCarousel.SetImageSize(GetImageWidth(), GetImageHeight());

				LoadImages();

				if (this.WindowStyle == System.Windows.WindowStyle.ToolWindow)
				{
					WpfUtil.SetVisibility(false, new UIElement[] { _btnOK });
				}
			};              
		}

        protected override void OnInitialized(EventArgs e)
        {
            // Set before the base call so the window opens resizable with a manual size instead of
            // fitting its content.
            this.ResizeMode = System.Windows.ResizeMode.CanResize;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            
            base.OnInitialized(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Escape closes only the tool-window form; the base handler still runs afterwards.
            if (this.WindowStyle == System.Windows.WindowStyle.ToolWindow && e.Key == Key.Escape)
            {
                this.Close();
            }

            base.OnPreviewKeyDown(e);
        }

		private string _imageBaseName = string.Empty;
		private int _imageCount;
		private double _imageWidth;
		private double _imageHeight;
		/// <summary>
		/// Each entry holds an image number, a caption and a description.
		/// </summary>
		private List<Tuple<int, string, string>> _imageCaptions;

		public string GetImageBaseName() { return _imageBaseName; }
		public void SetImageBaseName(string v) { _imageBaseName = v; }
		public int GetImageCount() { return _imageCount; }
		public void SetImageCount(int v) { _imageCount = v; }
		public double GetImageWidth() { return _imageWidth; }
		public void SetImageWidth(double v) { _imageWidth = v; }
		public double GetImageHeight() { return _imageHeight; }
		public void SetImageHeight(double v) { _imageHeight = v; }
		public List<Tuple<int, string, string>> GetImageCaptions() { return _imageCaptions; }
		public void SetImageCaptions(List<Tuple<int, string, string>> v) { _imageCaptions = v; }

		/// <summary>
		/// Loads images numbered 1 through the image count; a count of 0 or less loads none. An
		/// image with no caption entry gets empty caption and description, and two entries with the
		/// same number make SingleOrDefault throw.
		/// </summary>
		private void LoadImages()
		{
			for (int i = 1; i <= GetImageCount(); i++)
			{
				string caption = string.Empty;
				string description = string.Empty;

				if (!CollectionUtil.IsListNullOrEmpty(GetImageCaptions()))
				{
					Tuple<int, string, string> entry = GetImageCaptions().SingleOrDefault(t => t.Item1 == i);
					if (entry != null)
					{
						caption = entry.Item2;
						description = entry.Item3;
					}
				}

				// The image path comes from a resource format string filled with the base name and
				// the image number.
				_imageCarousel.Add(ImageLoader.ezt(string.Format(ResourceStrings.Lookup(1419721242), GetImageBaseName(), i)), caption, description);
			}
		}
		
		public static void ShowModal(string title, string imageBaseName, int imageCount, double imageWidth, double imageHeight, List<Tuple<int, string, string>> imageCaptions, System.Windows.Window windowOwner)
		{
			var x = new HelpWindowLauncher() { Title = title };
            x.SetImageBaseName(imageBaseName); x.SetImageCount(imageCount); x.SetImageWidth(imageWidth); x.SetImageHeight(imageHeight); x.SetImageCaptions(imageCaptions);
            x.Owner = windowOwner;
			x.ShowDialog();
		}

        /// <summary>
        /// Returns the open window so the caller can keep or close it; it is centred on its owner.
        /// </summary>
        public static HelpWindowLauncher ShowModeless(string title, string imageBaseName, int imageCount, double imageWidth, double imageHeight, List<Tuple<int, string, string>> imageCaptions, Window windowOwner)
        {
			var x = new HelpWindowLauncher() { Title = title };
            x.SetImageBaseName(imageBaseName); x.SetImageCount(imageCount); x.SetImageWidth(imageWidth); x.SetImageHeight(imageHeight); x.SetImageCaptions(imageCaptions);
            x.WindowStyle = System.Windows.WindowStyle.ToolWindow;
            x.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            x.SetNotifyOnClose(false);
            x.Owner = windowOwner;
            x.Show();
            return x;
        }

    }
}
