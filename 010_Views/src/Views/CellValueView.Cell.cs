using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    internal sealed partial class CellValueView
    {
        /// <summary>
        /// Shows the active cell of the work area's table (null hides the bar's texts): its type, its text as the
        /// column format shows it, and, where the format changes it, the value as the cell holds it.
        /// </summary>
        public void SetCell(Cell cell, ColumnFormat format)
        {
            this.cell = cell;
            this.columnFormat = format;
            this.cellType = GetCellType(cell);

            this.typeLabel.Text = this.cellType?.ToString() ?? string.Empty;
            this.valueText.Text = cell?.GetCellText(format) ?? string.Empty;
            this.secondaryText.Text = cell != null && cell.Content != this.valueText.Text ? cell.Content : string.Empty;

            UpdateVisibility();
        }
    }
}
