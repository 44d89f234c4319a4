/*
 * Handles drops onto a crosstab's metric list and refuses reordering. A dragged row or column
 * field is moved out of the rows or columns into the metrics, while a filter field or a single
 * grid column is added as a metric. Each accepted drop goes through EnsureMetric, which adds the
 * metric if it is absent and selects it, before the change is announced.
 */
namespace Views
{
    using System.Collections.Generic;
    using System.Windows;
    using Morph.CSContracts;

    internal sealed class MetricColumnDropTarget : ColumnListNotifier
    {
        protected override bool CanReorder => false;

        /// <summary>
        /// Grid column lists that fail ValidateColumns show no drop effect, and every other item
        /// falls back to the base effects.
        /// </summary>
        protected override DragDropEffects GetDropEffects(object item) {
            List<Morph.Controls.DataGrid.DataGridColumn> columns = item as List<Morph.Controls.DataGrid.DataGridColumn>;
            if (columns != null && !this.ValidateColumns(columns)) {
                return DragDropEffects.None;
            }
            return base.GetDropEffects(item);
        }

        protected override void OnItemDropped(object item, int index, bool copy, bool external) {
            ColumnBinding binding;
            FilterColumn filter;
            List<Morph.Controls.DataGrid.DataGridColumn> list;
            string text;
            binding = item as ColumnBinding;
            if (binding != null) {
                // A row field is removed from the crosstab's rows, so it is moved rather than
                // copied into the metrics; column fields are handled the same way below.
                if (binding.GetDataType() == ColumnDataType.Row) {
                    this.GetCrossTable().Rows.Remove(binding.ColumnName);
                    text = binding.ColumnName;
                    this.EnsureMetric(text);
                    this.NotifyChanged();
                    return;
                }
                // Bindings of any other data type are ignored.
                if (binding.GetDataType() == ColumnDataType.Column) {
                    this.GetCrossTable().Columns.Remove(binding.ColumnName);
                    text = binding.ColumnName;
                    this.EnsureMetric(text);
                    this.NotifyChanged();
                }
            }
            else {
                filter = item as FilterColumn;
                if (filter != null) {
                    text = filter.ColumnName;
                    this.EnsureMetric(text);
                    this.NotifyChanged();
                }
                else {
                    list = item as List<Morph.Controls.DataGrid.DataGridColumn>;
                    if (list != null) {
                        if (!this.ValidateColumns(list)) {
                            return;
                        }
                        // Only a drop of exactly one grid column becomes a metric, and listeners
                        // are notified only when EnsureMetric reports a change.
                        if (list.Count != 1) {
                            return;
                        }
                        if (this.EnsureMetric(list[0].Name)) {
                            this.NotifyChanged(list);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the metric list or the selection changed, and looks the name up with
        /// the default PivotAggregation. Example: with metrics [A, B] and index 0 selected, "C" is
        /// appended at index 2 and selected; "B" selects index 1, and calling again with "B"
        /// returns false.
        /// </summary>
        public bool EnsureMetric(string text) {
            int num;
            num = this.GetCrossTable().Metrics.IndexOf(text, default(PivotAggregation));
            if (num == -1) {
                this.GetCrossTable().Metrics.Add(new Morph.CSContracts.CrossTables.CrossTableMetric(text));
                this.GetCrossTable().SelectedMetricIndex = this.GetCrossTable().Metrics.Count - 1;
                return true;
            }
            if (this.GetCrossTable().SelectedMetricIndex != num) {
                this.GetCrossTable().SelectedMetricIndex = num;
                return true;
            }
            return false;
        }
    }
}
