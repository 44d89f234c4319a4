/*
 * Image label shown as a warning: the Warning image, the warning background and border brushes
 * from resources, a 1-unit border and 5-unit padding.
 */
using System.Windows;
using Morph.Util;

namespace Morph.Controls
{
	class WarningLabel : ImageLabel
	{
		public WarningLabel()
		{
			Image = ResourceHelper.GetImageSource("Warning");
			Border.Background = (System.Windows.Media.Brush)FindResource("WarningBackgroundBrush");
			Border.BorderBrush = (System.Windows.Media.Brush)FindResource("WarningBorderBrush");
			Border.BorderThickness = new Thickness(1.0);
			Border.Padding = new Thickness(5.0);
		}
	}
}
