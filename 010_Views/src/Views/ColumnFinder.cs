using System;

namespace Views
{
    /// <summary>
    /// The column finder of the dataset viewer's column bar: a search box over the columns of a dataset
    /// grid, with the grid's current cell as default text. Choosing a column highlights it in the grid,
    /// which changes the grid's column selection.
    /// </summary>
    internal sealed class ColumnFinder : AutoCompleteTextBox
    {
        private DatasetGridControl sourceGrid;

        public event EventHandler SelectedColumnsChanged
        {
            add => ColumnSelected += value;
            remove => ColumnSelected -= value;
        }

        protected override GridHostControl GetColumnSource() => sourceGrid?.Grid;

        protected override string GetDefaultText() => sourceGrid == null ? string.Empty : sourceGrid.GetCurrentCellText();

        /// <summary>
        /// The text is committed right away so the box picks up the new grid's current cell.
        /// </summary>
        public void SetSource(DatasetGridControl grid)
        {
            sourceGrid = grid;
            CommitText();
        }
    }
}
