using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// The overlay a panel lays over itself while files it accepts are dragged over it (the file
    /// manager's file list, the upload list); the panels only show and hide it. It takes no hits,
    /// so the drag and drop events stay with the panel under it.
    /// </summary>
    internal sealed class DropTargetOverlay : Border
    {
        public DropTargetOverlay()
        {
            IsHitTestVisible = false;
            BorderThickness = new Thickness(2);
            BorderBrush = SystemColors.HighlightBrush;
            Background = new SolidColorBrush(Color.FromArgb(0x30, SystemColors.HighlightColor.R, SystemColors.HighlightColor.G, SystemColors.HighlightColor.B));
        }
    }
}
