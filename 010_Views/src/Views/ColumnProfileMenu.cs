/*
 * A column-filter toggle button shows a column's error count and offers two context-menu items,
 * each adding a filter-by-type action for that column. The two actions differ only in the final
 * flag. The constructor sets the helper text, tooltip and error-count brush, and
 * OnCreateContextMenu builds both items. Each profile change then updates the count badge and both
 * item headers.
 */
namespace Views {
    using Morph.FSContracts;
    using Morph.Workflow;
    using Morph.Workflow.FilterProfileColumn;
    using System.Windows;
    using System.Windows.Controls;
    
    
    internal sealed class ColumnProfileMenu : ColumnFilterToggleButton {
        
        private MenuItem keepErrorsItem;
        
        private MenuItem excludeErrorsItem;
        
        public ColumnProfileMenu() {
            base.SetHelper(ResourceStrings.ResolveString(548637386));
            base.SetToolTipHelper(ResourceStrings.ResolveString(548499249));
            base.SetIconBrush(ColumnProfileControl.ErrorCountBrush);
        }
        
        /// <summary>
        /// Both menu headers show the error count, so they are rebuilt on each profile update;
        /// OnCreateContextMenu must have run first or the items are null.
        /// </summary>
        protected override void OnColumnProfileChanged(ColumnProfile profile) {
            base.SetNumMorphed(profile.ErrorCount);
            // Each header reuses the resource key it was created with, combined with the current
            // count by FormatCounter.
            this.keepErrorsItem.Header = this.FormatCounter(ResourceStrings.ResolveString(548428414), profile.ErrorCount);
            this.excludeErrorsItem.Header = this.FormatCounter(ResourceStrings.ResolveString(548428318), profile.ErrorCount);
        }
        
        protected override void OnCreateContextMenu(
                    ContextMenu menu) {
            this.keepErrorsItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548428414), new RoutedEventHandler((object sender, RoutedEventArgs e) => {
                // Same call as OnExcludeErrorsClick, except that the final argument is false.
                ActionAccelerator.AddFilterByTypeAction(this.ColumnName, false, false, false, true, false, false);
            }), null, null, null);
            this.excludeErrorsItem = ControlFactory.CreateMenuItem(ResourceStrings.ResolveString(548428318), this.OnExcludeErrorsClick, null, null, null);
            // Items keep this order in the menu, and these same instances are the ones whose
            // headers OnColumnProfileChanged rewrites.
            menu.Items.Add(this.keepErrorsItem);
            menu.Items.Add(this.excludeErrorsItem);
        }
        
        private void OnExcludeErrorsClick(object sender, RoutedEventArgs e) {
            // Differs from the first item's action only in the last flag, true here.
            ActionAccelerator.AddFilterByTypeAction(this.ColumnName, false, false, false, true, false, true);
        }
    }
}
