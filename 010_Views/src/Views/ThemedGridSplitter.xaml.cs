using Morph.Wpf.Common.Utils;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Views
{
    /// <summary>
    /// Interaction logic for ThemedGridSplitter.xaml
    /// </summary>
    internal sealed partial class ThemedGridSplitter : GridSplitter
    {
        public ThemedGridSplitter()
        {
            InitializeComponent();
            ResizeDirection = GridResizeDirection.Columns;
            // Both rectangles start hidden, and callers opt in to showing them.
            SetPrimaryRectangleVisible(false);
            SetSecondaryRectangleVisible(false);
        }

        public void SetPrimaryRectangleVisible(bool visible)
        {
            // Need to call ApplyTemplate to make sure control has finished loading
            ApplyTemplate();
            // FindName returns null if the template has no part with this name, so a missing part
            // is simply skipped.
            Rectangle rect = Template.FindName("topLeft", this) as Rectangle;
            if (rect != null) WpfUtil.SetVisibility(visible, rect);
        }

        public void SetSecondaryRectangleVisible(bool visible)
        {
            // Need to call ApplyTemplate to make sure control has finished loading
            ApplyTemplate();
            Rectangle rect = Template.FindName("bottomRight", this) as Rectangle;
            if (rect != null) WpfUtil.SetVisibility(visible, rect);
        }

        /// <summary>
        /// Unlike the rectangle setters, this does not apply the template first, so it has no
        /// effect until the template is applied.
        /// </summary>
        public void SetBackgroundBrush(Brush brush)
        {
            Grid grid = Template.FindName("bgGrid", this) as Grid;
            if (grid != null) grid.Background = brush;
        }
    }
}
