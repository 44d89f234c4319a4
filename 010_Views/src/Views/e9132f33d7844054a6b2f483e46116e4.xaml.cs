/*
 * Adds an error-count section to a column's profile context menu with two entries, None and All /
 * Not Null or Empty. Each entry adds a filter-by-type action for this column. The two calls differ
 * only in the last boolean argument. BuildMenu creates the two items; UpdateErrorCountHeaders
 * later rewrites their headers with the column's error count, so it relies on BuildMenu having run
 * first.
 */
namespace Views
{
    internal sealed class ColumnFilterMenu : global::ColumnProfileMenuBase
    {
        private global::System.Windows.Controls.MenuItem noneItem;
        
        private global::System.Windows.Controls.MenuItem allItem;
        
        public ColumnFilterMenu() : 
                base()
        {
            // Sets the brush key, caption and brush used by the base menu to present the error
            // count.
            this.SetBrushKey("ErrorCountBrush");
            this.SetCaption("Errors:");
            this.SetBrush(global::Morph.Workflow.FilterProfileColumn.ColumnProfileControl.ErrorCountBrush);
        }
        
        protected override void UpdateErrorCountHeaders(global::Morph.FSContracts.ColumnProfile colProfile)
        {
            // Both headers show the same ErrorCount, formatted next to their own label.
            this.SetCount(colProfile.ErrorCount);
            this.noneItem.Header = this.FormatHeader("None", colProfile.ErrorCount);
            this.allItem.Header = this.FormatHeader("All / Not Null or Empty", colProfile.ErrorCount);
        }
        
        protected override void BuildMenu(System.Windows.Controls.ContextMenu columnContextMenu)
        {
            this.noneItem = ControlFactory.CreateMenuItem("None", new System.Windows.RoutedEventHandler(this.OnNoneClick), null, null, null);
            this.allItem = ControlFactory.CreateMenuItem("All / Not Null or Empty", new System.Windows.RoutedEventHandler(this.OnAllClick), null, null, null);
            columnContextMenu.Items.Add(this.noneItem);
            columnContextMenu.Items.Add(this.allItem);
        }
        
        private void OnNoneClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same arguments as OnAllClick except the final flag, which is false here.
            global::Morph.Workflow.ActionAccelerator.AddFilterByTypeAction(this.ColumnName, false, false, false, true, false, false);
        }
        
        private void OnAllClick(object sender, System.Windows.RoutedEventArgs e)
        {
            global::Morph.Workflow.ActionAccelerator.AddFilterByTypeAction(this.ColumnName, false, false, false, true, false, true);
        }
    }
}
