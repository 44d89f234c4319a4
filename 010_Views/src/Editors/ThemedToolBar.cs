using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// Derived <see cref="ToolBar"/> object.
    /// </summary>
    internal sealed class ThemedToolBar : ToolBar {
        public ThemedToolBar() {
            // FindResource throws if the key cannot be resolved from this element's position when
            // the constructor runs.
            this.Background = (Brush)this.FindResource(StringTable.ade(-272419251));
        }

        /// <summary>
        /// Gets the toggle button from the toolbar overflow.
        /// </summary>
        /// <returns>ToggleButton.</returns>
        public System.Windows.Controls.Primitives.ToggleButton GetOverflowButton() {
            var e = this.GetTemplateChild(StringTable.ade(-272408356));
            // GetTemplateChild returns null before the template is applied, so callers must handle
            // a null result.
            if (e != null) {
                return (System.Windows.Controls.Primitives.ToggleButton)e;
            }
            return null;
        }
    }
}
