/*
 * Sets up an ImageLabel at construction with the info background and border brushes, a 1-unit
 * border, 5-unit padding and the "Warning" image.
 */
using System.Windows;
using System.Windows.Media;
using Morph.Util;

namespace Morph.Controls
{
	/// <summary>
	/// A pre-configured ImageLabel for showing warning messages.
	/// </summary>
	internal class WarningLabel
		: ImageLabel
	{
		public WarningLabel()
		{
			Border.Background = (Brush)FindResource("InfoBackgroundBrush");
			Border.BorderBrush = (Brush)FindResource("InfoBorderBrush");
			Border.BorderThickness = new Thickness(1);
			Border.Padding = new Thickness(5);
			Image = ResourceHelper.GetImageSource("Warning");
		}
	}
}
