/*
 * Shows an image and text inside a padded box with a one-pixel border, whose background and border
 * brushes come from the EditBackground and EditBorderBrush resources.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Views
{
    internal sealed class PrevalidationLabel : ImageTextPanel
    {
        public PrevalidationLabel()
            : base()
        {
            Image = ResourceLoader.GetImage("🞙");
            border.Background = (Brush)FindResource("EditBackground");
            border.BorderBrush = (Brush)FindResource("EditBorderBrush");
            border.BorderThickness = new Thickness(1.0d);
            border.Padding = new Thickness(5.0d);
        }
    }
}
