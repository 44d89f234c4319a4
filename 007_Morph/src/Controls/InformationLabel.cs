/*
 * Presets ImageLabel as an info box: Info image, themed background and border brushes, a 1-unit
 * border and 5-unit padding.
 */
using System.Windows;
using System.Windows.Media;
using Morph.Util;

namespace Morph.Controls;

internal class InformationLabel : ImageLabel
{
    public InformationLabel()
    {
        Image = ResourceHelper.GetImageSource("Info");
        Border.Background = (Brush)FindResource("InfoBackgroundBrush");
        Border.BorderBrush = (Brush)FindResource("InfoBorderBrush");
        Border.BorderThickness = new Thickness(1);
        Border.Padding = new Thickness(5);
    }
}
