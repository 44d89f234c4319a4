/*
 * A toolbar that takes its background from a resource brush when constructed and exposes one named
 * template part as a ToggleButton.
 */
namespace Views
{
#nullable disable
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    internal sealed class MorphToolBar
        : ToolBar
    {
        public MorphToolBar()
            => Background = (Brush)FindResource(ResourceStrings.Lookup(1419673253));
        public ToggleButton GetToggleButton() =>
            (ToggleButton)GetTemplateChild(ResourceStrings.Lookup(1419645568));
    }
}
