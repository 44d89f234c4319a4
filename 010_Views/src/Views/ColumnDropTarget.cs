using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Properties;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
	sealed class ColumnDropTarget : ColumnListNotifier
	{
		public ColumnDropTarget()
			: base()
		{
		}

		protected override bool OnCanMove()
		{
			return false;
		}

		/// <summary>
		/// Only a column list is checked; any other payload passes to the base class without
		/// validation.
		/// </summary>
		protected override DragDropEffects GetDropEffects(object input)
		{
			List<DataGridColumn> columns = input as List<DataGridColumn>;
			if (columns != null && !ValidateColumns(columns))
				return DragDropEffects.None;

			return base.GetDropEffects(input);
		}

		/// <summary>
		/// Adds the name when missing and selects it; returns true only when the selection changed,
		/// for example 3 columns without the name gives 4 columns and index 3.
		/// </summary>
		private bool SelectColumn(string name)
		{
			int index = GetCrossTable().Columns.IndexOf(name);
			
			if (index == -1)
			{
				GetCrossTable().Columns.Add(name);
				GetCrossTable().SelectedColumnIndex = GetCrossTable().Columns.Count - 1;
				return true;
			}
			else if (GetCrossTable().SelectedColumnIndex != index)
			{
				GetCrossTable().SelectedColumnIndex = index;
				return true;
			}

			return false;
		}
	}
}
