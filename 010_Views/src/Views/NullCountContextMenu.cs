/*
 * A column-filter toggle button whose counter and menu labels come from the column profile's null
 * count. The context menu has two items, and each adds a filter-by-type action on the current
 * column.
 */
using System.Windows.Controls;
using Morph.FSContracts;
using Morph.Workflow;
using Morph.Workflow.FilterProfileColumn;

namespace Views {
    sealed class NullCountContextMenu : ColumnFilterToggleButton {
        private MenuItem _emptyItem;
        private MenuItem _nonEmptyItem;
        
        public NullCountContextMenu() {
            SetHelper("Name");
            SetToolTipHelper("Type");
            SetIconBrush(ColumnProfileControl.NullCountBrush);
        }

        protected override void OnColumnProfileChanged(ColumnProfile dataColumns) {
            // One NullCount figure feeds the button's counter and both menu headers.
            SetNumMorphed(dataColumns.NullCount);
            _emptyItem.Header = FormatCounter("Where Name is empty", dataColumns.NullCount);
            _nonEmptyItem.Header = FormatCounter("Where Name is not empty", dataColumns.NullCount);
        }

        /// <summary>
        /// The items are kept in fields so OnColumnProfileChanged can relabel them; it needs this method
        /// to have run first, or the fields are still null.
        /// </summary>
        protected override void OnCreateContextMenu(ContextMenu cm) {
            // The two menu actions pass identical flags except the last one, which is false for
            // this item and true for the other.
            _emptyItem = ControlFactory.CreateMenuItem("Where Name is empty", (_, _) => {
                ActionAccelerator.AddFilterByTypeAction(ColumnName,
                    false, false, false, false, true, false);
            }, null, null, null);
            _nonEmptyItem = ControlFactory.CreateMenuItem("Where Name is not empty", (_, _) => {
                ActionAccelerator.AddFilterByTypeAction(ColumnName,
                    false, false, false, false, true, true);
            }, null, null, null);
            cm.Items.Add(_emptyItem);
            cm.Items.Add(_nonEmptyItem);
        }
    }
}
