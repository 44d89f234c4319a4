namespace AnalysisPanel
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a control that allows swiching between two or more visual panels.
    /// </summary>
    internal sealed class SidebarTabControl : TabControl
    {
        private ColumnDefinition headersColumn;


        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public SidebarTabControl()
        {
            Focusable = false;
            IsSynchronizedWithCurrentItem = true;
            Template = (ControlTemplate)FindResource("TabControlTemplate");
        }


        /// <summary>
        ///  Invoked whenever application code or internal processes call ApplyTemplate. 
        ///  In simplest terms, this means the method is called just before a UI element 
        ///  displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template part may be missing, which leaves the field null and makes the sidebar
            // methods do nothing.
            headersColumn = (ColumnDefinition)Template.FindName("HeadersPaneColumn", this);
        }


        /// <summary>
        /// Ensures the headers bar (what appears at the left of the tab control) is visible.
        /// </summary>
        public void ExpandSidebar()
        {
            if (headersColumn != null)
            {
                // The header column is fixed at 85 units and does not size to its content.
                headersColumn.Width = new GridLength(85);
            }
        }

        /// <summary>
        /// Ensures the headers bar (what appears at the left of the tab control) is not visible.
        /// </summary>
        public void CollapseSidebar()
        {
            if (headersColumn != null)
            {
                // A zero width hides the headers while the tab items remain in the control.
                headersColumn.Width = new GridLength(0);
            }
        }
    }
}
