/*
 * Handles drag and drop onto a chart's series list. GetDropEffect picks a cursor effect from the
 * type of the dragged data. HandleDrop then moves an existing Series, or adds series or a category
 * at the drop position on the hosting ChartView. Column lists that fail SetOfDataGridResultColumns
 * are refused by both methods.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Morph.CSContracts.Charting;
using Morph.Workflow.Charting;
using Morph.Wpf.Common.DraggableList;
using Morph.Controls.DataGrid;

using System.Linq;

namespace Views;

internal sealed class SeriesDropListView 
  : DraggableListView
{  
  public SeriesDropListView()
  {
  }
  
  private ChartView GetChartView()
  {
    // The `as` cast returns null when the host list box is not a ChartView, and HandleDrop would
    // then throw.
    return DraggableListBox as ChartView;
  }
  
  protected override DragDropEffects GetDropEffect( object data )
  {
    if (data is Category)
    {
      // A dragged Category moves by default and is copied only while Ctrl is held.
      if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
      {
        return DragDropEffects.Move;
      }
      return DragDropEffects.Copy;
    }

    List<DataGridColumn> columns = data as List<DataGridColumn>;    
    if (columns!=null)
    {
      if (!SetOfDataGridResultColumns(columns))
      {
        return DragDropEffects.None;
      }
    }

    return base.GetDropEffect(data);
  }

  protected override void HandleDrop( object data, int index, bool after, bool asSeries )
  {
    Series series = data as Series;
    if (series!=null)
    {
      // A dragged Series goes to index when dropped after the target and to index - 1 otherwise.
      // For example, dropping before item 2 moves it to 1.
      GetChartView().MoveItem( series, (after) ? index : index - 1 );
      return;
    }

    Category category = data as Category;
    if (category!=null)
    {
      // New items go after the target when after is set, so a drop after item 2 inserts at 3.
      if (after) { index++; }
      if (asSeries)
      {
        Series newSeries = new Series( category.ColumnName );
        GetChartView().AddSeries( newSeries, index );
      }
      else
      {
        GetChartView().AddCategory(index);
      }
      return;
    }

    List<DataGridColumn> columns = data as List<DataGridColumn>;    
    if (columns!=null)
    {
      if (!SetOfDataGridResultColumns(columns))
      {
        return;
      }
      List<Series> newSeriesList = columns.Select( (DataGridColumn column) => new Series(column.Name)).ToList();
      if (after) { index++; }
      GetChartView().AddSeries(newSeriesList, index, columns);
      
      return;
    }

    // A single named column adds one series. Data of any other type is ignored.
    NamedColumn namedColumn = data as NamedColumn;    
    if (namedColumn!=null)
    {
      if (after) { index++; }
      GetChartView().AddSeries( new Series(namedColumn.ColumnName), index );
      return;
    }
  }
}
