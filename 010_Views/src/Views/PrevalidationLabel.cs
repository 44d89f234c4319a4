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
            // The backing border is given the same brushes, border and padding as edit fields, so
            // the info text looks like an input box.
            Image = ResourceLoader.GetImage("🞙");
            contentBorder.Background = (Brush)FindResource("EditBackground");
            contentBorder.BorderBrush = (Brush)FindResource("EditBorderBrush");
            contentBorder.BorderThickness = new Thickness(1.0d);
            contentBorder.Padding = new Thickness(5.0d);
        }
    }
}
