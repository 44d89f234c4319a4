using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// A TabControl with a collapsible column.
    /// </summary>
    internal sealed class CollapsibleTabControl : TabControl
    {
        private ColumnDefinition clumDef;

        /// <summary>
        /// Instantiates a new tab control.
        /// </summary>
        public CollapsibleTabControl()
          : base()
        {
            this.Focusable = false;
            this.IsSynchronizedWithCurrentItem = true;
            // Set in the constructor, before the control has a parent, so the resource must be
            // found from application-level resources. FindResource throws if the key is missing.
            this.Template = (ControlTemplate)this.FindResource("VerticalTabControlTemplate");
        }

        /// <summary>
        /// Set the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // FindName returns null if the template has no part by this name. Expand and Collapse
            // then do nothing.
            this.clumDef = (ColumnDefinition)this.Template.FindName("PART_ColumnDefinition", this);
        }

        /// <summary>
        /// Expand the Column.
        /// </summary>
        public void ExpandSidebar()
        {
            if (this.clumDef is not null)
            {
                // The fixed width of the expanded column in device-independent pixels. Collapsing
                // sets it to 0 but keeps the column.
                this.clumDef.Width = new GridLength(85);
            }
        }

        /// <summary>
        /// Collapse the Column.
        /// </summary>
        public void CollapseSidebar()
        {
            if (this.clumDef is not null)
            {
                this.clumDef.Width = new GridLength(0);
            }
        }
    }
}
