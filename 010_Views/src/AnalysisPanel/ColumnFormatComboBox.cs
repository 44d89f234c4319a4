/*
 * A combo box that shows and edits the shared format of the columns supplied by a
 * ColumnFormatSource. Setting the source pulls the current format into the selection. A user's
 * pick writes that format onto every supplied column, followed by one RaiseColumnsChanged call. A
 * flag keeps code-driven selection changes from being written back to the columns.
 */
using Morph.CSContracts.Forms;
using Morph.FSContracts;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace AnalysisPanel
{
    internal sealed class ColumnFormatComboBox : FilterComboBox
    {
        private ColumnFormatSource _columnSource;
        /// <summary>
        /// Set only while SyncSelectionFromColumns changes SelectedIndex, so OnSelectionChanged
        /// does not treat that change as a user edit and push it back onto the columns.
        /// </summary>
        private bool _isChangingSelectionViaCode = false;

        public ColumnFormatComboBox()
        {
            // The item index and the ColumnFormat value are used as the same number in both
            // directions, so the order of this list has to follow the enum.
            ItemsSource = FormatCatalog.Formats;
        }

        /// <summary>
        /// Returns null while no source has been set, which HasSelectedColumns treats the same as
        /// an empty list.
        /// </summary>
        private List<MetaColumn> GetSelectedColumns()
        {
            if (_columnSource == null)
            { return null; }
            else
            { return _columnSource.GetColumns(); }
        }

        private bool HasSelectedColumns()
        {
            return !CollectionUtil.IsListNullOrEmpty(GetSelectedColumns());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_isChangingSelectionViaCode)
            {
                UpdateColumnFormatsViaUi();
            }
            base.OnSelectionChanged(e);
        }

        public void SyncSelectionFromColumns()
        {
            if (HasSelectedColumns())
            {
                _isChangingSelectionViaCode = true;

                List<MetaColumn> lstSel = GetSelectedColumns();

                // Only a format shared by every column is shown; for example, three columns all at
                // format 2 select index 2, but any mismatch clears the selection to -1.
                if (lstSel.All(column => column.Format == lstSel[0].Format))
                {
                    SelectedIndex = (int)lstSel[0].Format;
                }
                else
                {
                    SelectedIndex = -1;
                }
                _isChangingSelectionViaCode = false;
            }
        }

        private void UpdateColumnFormatsViaUi()
        {
            if (HasSelectedColumns())
            {
                ColumnFormat colFormat = (ColumnFormat)SelectedIndex;
                foreach (MetaColumn col in GetSelectedColumns())
                {
                    col.Format = colFormat;
                }
                // The change is raised once, after all columns are updated, rather than once per
                // column.
                GetColumnSource().RaiseColumnsChanged();
            }
        }

        public ColumnFormatSource GetColumnSource()
        {
            return _columnSource;
        }

        public void SetColumnSource(ColumnFormatSource value)
        {
            _columnSource = value;
            // The selection is refreshed right away so the box matches the new source's columns.
            SyncSelectionFromColumns();
        }
    }
}
