/*
 * A sortable grid of CellsSelectorItem rows where activating a row flips that item's IsSelected
 * flag and raises SelectionChanged. BuildColumns sets up the columns and wires the row filter,
 * activation and icon callbacks into the base grid. SetItems loads the list, turning null into an
 * empty list. Rows whose cell is missing get one shared icon, and copying is enabled only while at
 * least one such row exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Morph.Controls.CellSelectors;

namespace Views
{
    /// <summary>
    /// Grid listing cells that can be selected or deselected.
    /// Activating a row toggles the selection of its cell.
    /// </summary>
    internal sealed class CellsSelectorGrid : SortableObjectGrid
    {
        #region private properties

        /// <summary>
        /// Loaded once for the type and shared by every instance and row.
        /// </summary>
        private static readonly ImageSource _missingCellIcon = ResourceLoader.GetImage(ResourceStrings.ResolveString(548539491));

        #endregion

        #region constructor

        public CellsSelectorGrid()
        {
        }

        #endregion

        #region events

        public event EventHandler SelectionChanged;

        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sorting is turned off and Columns is cleared first, so repeated calls do not pile up
        /// columns.
        /// </summary>
        public void BuildColumns(bool showExtraColumn)
        {
            ShowSelectionHighlight = true;
            SortEnabled = false;
            RowHeaderWidth = 21;
            SetItemType(typeof(CellsSelectorItem));
            SetSearchText(ResourceStrings.ResolveString(548617303));
            Columns.Clear();
            AddColumn(ResourceStrings.ResolveString(548617303), ResourceStrings.ResolveString(548617303), 100, TextAlignment.Left, string.Empty);
            // With the flag set the grid has three columns; without it, two.
            if (showExtraColumn)
            {
                AddColumn(ResourceStrings.ResolveString(548539259), ResourceStrings.ResolveString(548572858), 100, TextAlignment.Left, string.Empty);
            }
            AddColumn(ResourceStrings.ResolveString(548628981), ResourceStrings.ResolveString(548628981), 80, TextAlignment.Right, string.Empty);
            // The predicate is true only for CellsSelectorItem entries whose IsSelected is set;
            // any other item type yields false.
            SetRowFilter(item =>
            {
                CellsSelectorItem cell = item as CellsSelectorItem;
                return cell != null && cell.IsSelected;
            });
            // Row activation goes to ToggleSelection, and icons are requested per row index from
            // GetRowIcon.
            SetItemActivated(ToggleSelection);
            SetRowIconProvider(GetRowIcon);
        }

        /// <summary>
        /// The 'as' cast returns null if the base grid holds anything other than a
        /// List&lt;CellsSelectorItem&gt;.
        /// </summary>
        public List<CellsSelectorItem> GetItems2()
        {
            return GetItems() as List<CellsSelectorItem>;
        }

        /// <summary>
        /// Null becomes an empty list, so GetItems2 and the Any call below receive a list.
        /// </summary>
        public void SetItems(List<CellsSelectorItem> items)
        {
            if (items != null)
            {
                base.SetItems(items);
            }
            else
            {
                base.SetItems(new List<CellsSelectorItem>());
            }
            // Copying is enabled only if at least one cell is missing; an empty list gives false.
            SetCanCopy(GetItems2().Any(cell => cell.IsMissing));
            SetCurrentCell(0, 1000, 80);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Items of another type are ignored and raise no event.
        /// </summary>
        private void ToggleSelection(object item)
        {
            CellsSelectorItem cell = item as CellsSelectorItem;
            if (cell != null)
            {
                cell.IsSelected = !cell.IsSelected;
                // The event fires after the flag has flipped, so handlers see the new selection.
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// rowIndex indexes GetItems2 directly, so it must lie within the item list. Present cells
        /// return null, which means no icon.
        /// </summary>
        private ImageSource GetRowIcon(int rowIndex)
        {
            if (!GetItems2()[rowIndex].IsMissing)
            {
                return null;
            }
            return GetMissingCellIcon();
        }

        private static ImageSource GetMissingCellIcon()
        {
            return _missingCellIcon;
        }

        #endregion
    }
}
