/*
 * Preset ImageLabel for information messages: the constructor sets the Info image and frames the
 * base border with the info resource brushes, a 1-unit border and 5-unit padding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Controls
{
    /// <summary>
    /// Implements a basic information control.
    /// </summary>
    internal class InformationLabel : ImageLabel
    {
        public InformationLabel()
        {
            this.Image = Util.ResourceHelper.GetImageSource("Info");
            this.Border.Background = (Brush)this.FindResource("InfoBackgroundBrush");
            this.Border.BorderBrush = (Brush)this.FindResource("InfoBorderBrush");
            this.Border.BorderThickness = new Thickness(1);
            this.Border.Padding = new Thickness(5);
        }
    }
}
