using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// A text shown as a text block whose text the user can still select and copy: a read-only text box without a
    /// border or background that wraps its text.
    /// </summary>
    internal class SelectableTextBlock : TextBox
    {
        public SelectableTextBlock()
        {
            IsReadOnly = true;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
            TextWrapping = TextWrapping.Wrap;
        }
    }
}
