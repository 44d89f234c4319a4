using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace Views
{
	/// <summary>
	/// Interaction logic for PictureFrame.xaml
	/// </summary>
	internal sealed partial class PictureFrame : UserControl
	{
		public
		PictureFrame()
		{
			InitializeComponent();

			// Initially set the image control to show nothing
			SetPreviewImage(null);
		}

		/// <summary>
		/// Initializes this PictureFrame to show the picture with the specified
		/// path.
		/// </summary>
		/// <param name="imagePath"></param>
		/// <param name="rotations">
		/// Number of further frames, loaded from the path with a numeric suffix.
		/// </param>
		public void
		ShowImages(string imagePath, int rotations)
		{
			WpfUtil.SetVisibility((!string.IsNullOrEmpty(imagePath)),
								imagePreview);

			if (!string.IsNullOrEmpty(imagePath))
			{
				// The existing list is replaced by an empty one first, so showing a second picture
				// drops the frames of the first, and SetFrames puts a running animation back at 0.
				imagePreview.SetFrames(new System.Collections.Generic.List<System.Windows.Media.ImageSource>());
				imagePreview.SetDefaultFrame(ResourceLoader.GetImage(imagePath));

				for (int i = 1; i <= rotations; i++)
				{
					// Further frames come from the path with 1..rotations appended, e.g. "pic" and
					// 2 gives "pic1" and "pic2"; zero or a negative count adds none.
					imagePreview.GetFrames().Add(
							ResourceLoader.GetImage($"{imagePath}{i}"));
				}

				SizeToImage();
			}
		}

		public void
		SetPreviewImage(string imagePath)
		{
			// Runs on the UI thread so callers on other threads can change the picture; Invoke
			// blocks until it is done.
			Dispatcher.Invoke(() =>
			{
				WpfUtil.SetVisibility((!string.IsNullOrEmpty(imagePath)),
									imagePreview);

				imagePreview.SetDefaultFrame(!string.IsNullOrEmpty(imagePath) ?
																	ResourceLoader.GetImage(imagePath) : null);

				SizeToImage();
			});
		}

		/// <summary>
		/// Sets the texts shown beside the picture.
		/// </summary>
		public void
		SetTexts(string image, string number)
		{
			Dispatcher.Invoke(() =>
			{
				valueText.Text		= image;
                valueLabel.Text     = number;
			});
		}


		/// <summary>
		/// Starts the animation of the picture frames.
		/// </summary>
		public void
		ResetPreview()
		{
			Dispatcher.Invoke(() =>
			{
				imagePreview.StartAnimation();
			});
		}

		/// <summary>
		/// Stops the animation of the picture frames.
		/// </summary>
		public void
		ClearPreview()
		{
			Dispatcher.Invoke(() =>
			{
				imagePreview.StopAnimation();
			});
		}

		/// <summary>
		/// Sizes the image control to the pixel size of the shown picture.
		/// </summary>
		private void
		SizeToImage()
		{
			// Only a bitmap frame has a pixel size; with no frame the control keeps its last width
			// and height.
			if (imagePreview.GetDefaultFrame() is BitmapSource bitmapImage)
			{
				imagePreview.Width	= bitmapImage.PixelWidth;
				imagePreview.Height	= bitmapImage.PixelHeight;
			}
		}
	}
}
