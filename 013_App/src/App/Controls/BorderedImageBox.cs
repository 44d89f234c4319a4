/*
 * Builds a fixed-look ImageTextControl whose constructor paints its content border from two theme
 * resources, with a 1-unit border and 5-unit padding, and sets a preset icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Controls
{
	internal sealed class BorderedImageBox : ImageTextControl
    {
        public BorderedImageBox()
        {
            ContentBorder.Background = (Brush)this.FindResource((object)ResourceStrings.aau(-1182737767));
            ContentBorder.BorderBrush = (Brush)this.FindResource((object)ResourceStrings.aau(-1182737678));
            ContentBorder.BorderThickness = new Thickness(1.0d);
            ContentBorder.Padding = new Thickness(5.0d);
            this.Image = IconLoader.Load(ResourceStrings.aau(-1182738598));
        }
    }
}
