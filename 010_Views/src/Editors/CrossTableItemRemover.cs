/*
 * Handles a remove request on a cross table and answers it by selecting a metric. An AxisItem has
 * its column name removed from the Rows or Columns collection of bic(). A list holding exactly one
 * grid column, for which GridMath.bmj returns non-null, is accepted as is. In both cases
 * SelectMetric finds or appends the metric and bid() is called afterwards.
 */
namespace Editors
{
    internal sealed class CrossTableItemRemover : CrossTableEditorBase
    {		public CrossTableItemRemover() : base()
		{
		}
		protected override bool IsRemovable()
		{
			return false;
		}
		protected override void RemoveAxisItem(object item, int index, bool primary, bool secondary)
		{
			AxisItem axisItem = item as AxisItem;
			if (axisItem != null)
			{
				// An axis kind other than Row or Column matches neither branch and changes
				// nothing.
				if (axisItem.gib() == AxisKind.Row)
				{
					((System.Collections.ObjectModel.Collection<string>)this.bic().Rows).Remove(axisItem.ColumnName);
					this.SelectMetric(axisItem.ColumnName);
					this.bid();
				}
				else if (axisItem.gib() == AxisKind.Column)
				{
					((System.Collections.ObjectModel.Collection<string>)this.bic().Columns).Remove(axisItem.ColumnName);
					this.SelectMetric(axisItem.ColumnName);
					this.bid();
				}
			}
			else
			{
				System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn> columns = item as System.Collections.Generic.List<Morph.Controls.DataGrid.DataGridColumn>;
				if (columns != null)
				{
					// Any count other than one, including an empty list, leaves the table
					// untouched.
					if (columns.Count != 1)
					{
						return;
					}
					if (GridMath.bmj(columns) == null)
					{
						return;
					}
					this.SelectMetric(columns[0].Name);
					this.bid();
				}
			}
		}
		private void SelectMetric(string columnName)
		{
			// With Metrics [A, B], column "C" gives -1, so it is appended and SelectedMetricIndex
			// becomes 2. Column "B" gives index 1 and nothing is appended.
			int index = this.bic().Metrics.FirstIndexOf(columnName);
			if (index == -1)
			{
				((System.Collections.ObjectModel.Collection<Morph.CSContracts.CrossTableMetric>)this.bic().Metrics).Add(new Morph.CSContracts.CrossTableMetric(columnName));
				this.bic().SelectedMetricIndex = ((System.Collections.ObjectModel.Collection<Morph.CSContracts.CrossTableMetric>)this.bic().Metrics).Count - 1;
			}
			else
			{
				this.bic().SelectedMetricIndex = index;
			}
		}
	}
}
