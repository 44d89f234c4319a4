/*
 * Provides two combo-box variants. UnfilteredItemComboBox turns filtering off.
 * ColumnFormatSelector lists format names and keeps them in step with the selected columns of a
 * DatasetView. Choosing an entry writes that format to every selected column and refreshes the
 * view's column metadata. RefreshSelection reads the formats back into the box, using a flag so
 * that this read does not write back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Views
{
    internal sealed class UnfilteredItemComboBox : FilteredItemComboBox
    {
        public UnfilteredItemComboBox()
        {
            AllowFilter = false;
        }
    }

    internal sealed class ColumnFormatSelector : GroupedComboBox
    {
        private bool _skipSelectionUpdate;
        /// <summary>
        /// Source of the selected columns; while it is null, reads and writes do nothing.
        /// </summary>
        private DatasetView _datasetView;

        public ColumnFormatSelector()
        {
            ItemsSource = ColumnFormatComboBox.FormatNames;
        }
        private List<MetaColumn> GetColumns()
        {
            return _datasetView?.GetSelectedMetaColumns();
        }
        private bool AnyColumns()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetColumns());
        }
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_skipSelectionUpdate)
            {
                UpdateColumns();
            }
            base.OnSelectionChanged(e);
        }
        public void RefreshSelection()
        {
            if (!AnyColumns())
            {
                return;
            }

            // Prevents the SelectedIndex change below from calling UpdateColumns and writing the
            // format back to the columns.
            _skipSelectionUpdate = true;
            var metaColumns = GetColumns();

            // If all selected columns share a format, that format is selected; mixed formats, such
            // as one date column and one number column, give -1, which clears the selection.
            if (metaColumns.All(c => c.Format == metaColumns[0].Format))
            {
                // Relies on the ColumnFormat numeric values matching the positions in FormatNames.
                SelectedIndex = (int)metaColumns[0].Format;
            }
            else
            {
                SelectedIndex = -1;
            }
            _skipSelectionUpdate = false;
        }
        private void UpdateColumns()
        {
            if (!AnyColumns())
            {
                return;
            }
            var format = (ColumnFormat)SelectedIndex;
            foreach (var col in GetColumns())
            {
                col.Format = format;
            }
            // Runs only after every selected column has the new format.
            GetColumnSource().RefreshColumnMetadata();
        }
        public DatasetView GetColumnSource()
        {
            return _datasetView;
        }
        public void SetColumnSource(DatasetView view)
        {
            _datasetView = view;
            // A new source immediately shows the format of its current selection.
            RefreshSelection();
        }
    }
}
