using System.Windows.Media.Animation;

namespace Views
{
    /// <summary>
    /// Tab control whose header column can be expanded and collapsed.
    /// </summary>
    internal sealed class CollapsibleTabControl : System.Windows.Controls.TabControl
    {
        private System.Windows.Controls.ColumnDefinition headerColumn;

        public CollapsibleTabControl()
            : base()
        {
            Focusable = false;
            IsSynchronizedWithCurrentItem = true;
            // The template is looked up by resource key during construction, so the resource must
            // be reachable from here or FindResource throws.
            Template = (System.Windows.Controls.ControlTemplate)FindResource(ResourceStrings.GetString(-1197670094));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The header column comes from the applied template; until then Expand and Collapse do
            // nothing.
            headerColumn = (System.Windows.Controls.ColumnDefinition)Template.FindName(ResourceStrings.GetString(-1197670098), this);
        }

        /// <summary>
        /// Shows the header column.
        /// </summary>
        public void Expand()
        {
            if (headerColumn != null)
            {
                // A fixed width of 85 shows the header column; Collapse sets it to 0.
                headerColumn.Width = new System.Windows.GridLength(85);
            }
        }

        /// <summary>
        /// Expand and Collapse under the names the main tabs call when they leave and show the home tab.
        /// </summary>
        public void ExpandContent() => Expand();

        public void CollapseContent() => Collapse();

        /// <summary>
        /// Hides the header column.
        /// </summary>
        public void Collapse()
        {
            if (headerColumn != null)
            {
                headerColumn.Width = new System.Windows.GridLength(0);
            }
        }
    }
}
