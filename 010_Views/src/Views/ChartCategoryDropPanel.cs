/*
 * Lets a chart category area act as a drop target. It never offers its own items for dragging, but
 * it takes series, grid-column lists and filter columns dropped onto it. GetDropEffects picks the
 * cursor effect before a drop, and OnItemDropped turns the accepted item into a category through
 * the ChartEditorPanel that is the drop target.
 */
namespace Views;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


internal sealed class ChartCategoryDropPanel : ObjectWrapPanel {
    
    public ChartCategoryDropPanel() {
    }
    
    /// <summary>
    /// The as-cast yields null when the drop target is of some other type.
    /// </summary>
    private ChartEditorPanel GetEditorPanel() {
        return (this.GetDropTarget() as ChartEditorPanel);
    }
    
    protected override bool AcceptsDragItems {
        get {
            return false;
        }
    }
    
    /// <summary>
    /// GetDropEffects method
    /// </summary>
    protected override System.Windows.DragDropEffects GetDropEffects(object dragItem) {
        if ((dragItem is Morph.CSContracts.Charting.Series)) {
            var series0 = dragItem as Morph.CSContracts.Charting.Series;
            // A series with no column name cannot become a category, so the drop is refused;
            // otherwise holding Ctrl gives Copy and anything else gives Move.
            if (string.IsNullOrWhiteSpace(series0.ColumnName))
                return System.Windows.DragDropEffects.None;
            return ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.Move);
        }
        if ((dragItem is System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>)) {
            var dataGridColumns0 = dragItem as System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>;
            // Column lists that fail ValidateColumns are refused here; lists that pass, and every
            // other item type, get the base class's effect.
            if (!this.ValidateColumns(dataGridColumns0))
                return System.Windows.DragDropEffects.None;
        }
        return base.GetDropEffects(dragItem);
    }
    
    /// <summary>
    /// OnItemDropped method
    /// </summary>
    protected override void OnItemDropped(object dragItem, int dropIndex, bool isSortDrop, bool asReplace) {
        if ((dragItem is Morph.CSContracts.Charting.Series)) {
            var series0 = dragItem as Morph.CSContracts.Charting.Series;
            // A replacing drop adds a new category from the series' column name with no grid
            // columns; a normal drop hands the series itself to ConvertSeriesToCategory.
            if (asReplace) {
                this.GetEditorPanel().AddCategory(series0.ColumnName, null);
                return;
            }
            this.GetEditorPanel().ConvertSeriesToCategory(series0);
            return;
        }
        if ((dragItem is System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>)) {
            var dataGridColumns0 = dragItem as System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>;
            // Only a single dragged column becomes a category, so dropping two columns, for
            // example, does nothing. After it is added, the chart's category is selected by its
            // tag.
            if (dataGridColumns0.Count != 1)
                return;
            if (!this.ValidateColumns(dataGridColumns0))
                return;
            this.GetEditorPanel().AddCategory(dataGridColumns0[0].Name, dataGridColumns0);
            this.SelectByTag(this.GetEditorPanel().GetChart().Category);
            return;
        }
        if ((dragItem is FilterColumn)) {
            var columnHeader0 = dragItem as FilterColumn;
            this.GetEditorPanel().AddCategory(columnHeader0.ColumnName, null);
            this.SelectByTag(this.GetEditorPanel().GetChart().Category);
        }
    }
}
