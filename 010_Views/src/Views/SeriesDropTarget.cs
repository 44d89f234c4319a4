/*
 * Turns items dropped onto a list of chart series into series edits through the work area returned
 * by fzt(). GetDropEffect accepts only Category items, as Move or as Copy when Control is held.
 * DropItem handles Series, Category and lists of Column, adjusting the target index first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Charting;

namespace Views {

internal sealed class SeriesDropTarget: DropTargetBase {

  /// <summary>
  /// A Category gives Move unless Control is held, then Copy; every other item gives None.
  /// </summary>
  protected override DragDropEffects GetDropEffect(object item) {
    if (item is Category) {
      if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control) {
        return DragDropEffects.Move;
      }
      return DragDropEffects.Copy;
    }
    return DragDropEffects.None;
  }

  protected override void DropItem(object item, int index, bool after, bool insert) {
    if (item is Series) {
      fzt().WorkArea.jyo(index);
      return;
    }
    if (item is Category) {
      var category = (Category)item;
      var series = new Series() {ColumnName = category.ColumnName};
      // "after" places the new series behind the target, so index 2 becomes 3.
      if (after) {
        index++;
      }
      if (insert) {
        fzt().WorkArea.jyn(fzt(), new List<Series>() {series}, index, null);
        return;
      }
      fzt().WorkArea.jyt(fzt(), index);
      return;
    }
    if (item is List<Column>) {
      var columns = (List<Column>)item;
      var seriesList = columns.Select(column => new Series() {ColumnName = column.Name}).ToList();
      // A table is passed only when the first column's table differs from gad().SourceTable;
      // otherwise null.
      Table sourceTable = gad().SourceTable != columns[0].Table ? columns[0].Table : null;
      if (after) {
        index++;
      }
      fzt().WorkArea.jyn(fzt(), seriesList, index, sourceTable);
    }
  }
}
}
