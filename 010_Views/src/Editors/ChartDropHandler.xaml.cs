/*
 * Handles drops onto a chart editor's series list. A dragged series is reordered, a category
 * becomes a series, and dragged grid columns or a filter become new series at the drop slot. For
 * categories, the Control key picks copy over move.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.Controls.DataGrid;

namespace Editors
{
	internal sealed class ChartDropHandler : PanelBase
	{
		public ChartDropHandler()
		{
		}

		private ChartEditorControl GetChartEditor()
		{
			return GetOwnerControl() as ChartEditorControl;
		}

		protected override DragDropEffects GetDropEffect(object data)
		{
			if (data is Category)
			{
				// Only category drags can copy, and only while Control is held; every other
				// payload moves.
				if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
				{
					return DragDropEffects.Move;
				}
				return DragDropEffects.Copy;
			}
			return DragDropEffects.Move;
		}

		protected override void OnDrop(object data, int location, bool dropOnTop, bool copy)
		{
			if (data is Series)
			{
				// A series dropped on top of a slot goes after it; dropped between rows it takes that
				// index. One slot less when it moves forward, since the series is moved out of its
				// old position first.
				int newIndex = dropOnTop ? location + 1 : location;
				int oldIndex = GetChartEditor().GetChart().Series.IndexOf((Series)data);
				if (oldIndex != -1 && oldIndex < newIndex)
				{
					newIndex--;
				}
				GetChartEditor().MoveSeries((Series)data, newIndex);
				return;
			}
			if (data is Category)
			{
				Category category = (Category)data;
				if (dropOnTop)
				{
					// Dropping on top of a row inserts after it: location 2 on top becomes index
					// 3.
					location++;
				}
				if (copy)
				{
					Series series = new Series(category.ColumnName);
					GetChartEditor().InsertSeries(series, location);
				}
				else
				{
					// A move converts the category in place rather than adding a new series.
					GetChartEditor().ConvertCategoryToSeries(location);
				}
				return;
			}
			if (data is List<DataGridColumn> list)
			{
				Table table = ActionHelpers.GetParentTable(list);
				// Columns with no parent table are ignored and nothing is inserted.
				if (table == null)
				{
					return;
				}
				// Each column becomes one series named after it, and they are inserted together
				// with their table.
				List<Series> obj = list.Select(column => new Series(column.Name)).ToList();
				if (dropOnTop)
				{
					location++;
				}
				GetChartEditor().InsertSeries(obj, location, table);
				return;
			}
			Filter filter = data as Filter;
			if (filter != null)
			{
				if (dropOnTop)
				{
					location++;
				}
				// A filter adds one series named after its column.
				GetChartEditor().InsertSeries(new Series(filter.ColumnName), location);
			}
		}
	}
}
