/*
 * Lets the user pick values of one column and keep or remove the rows that hold them. ShowData
 * hands a fresh CellSet, the first output dataset and the column format to ctlValues. Apply passes
 * the chosen values and the keep/remove mode to ActionAccelerator before raising FilterApplied.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for SelectionFilterControl.xaml
    /// </summary>
    internal partial class SelectionFilterControl : UserControl, IFilterControl
    {
        private MetaDataset _mds;
        private string _columnName = string.Empty;
        private bool RemoveSelectedValues
        {
            // Index 1 of the selector means remove the selected values, and index 0 means keep
            // them.
            get { return rsKeepRemove.SelectedIndex == 1; }
            set { rsKeepRemove.SelectedIndex = (value ? 1 : 0); }
        }

        public SelectionFilterControl()
        {
            InitializeComponent();

            // adjust number of rows to fit control size
            ctlValues.SetListAutoSize();
        }

        public void Focus()
        {
            ctlValues.Focus();
        }

        public void ShowData(ActionBase action, string columnName)
        {
            // The previous value list is disposed before it is initialized again for the new
            // column.
            CancelAsync();

            _mds = action.FirstOutput;
            _columnName = columnName;

            // With no column name, nothing is loaded into the list.
            if (string.IsNullOrEmpty(_columnName)) return;

            FSContracts.ColumnFormat format = ContractsUtil.GetColumnFormat(_mds, _columnName);
            CellSet cs = new CellSet();
            ctlValues.Initialize(cs, _mds, _columnName, format);
        }

        #region IFilterControl

        public void CancelAsync()
        {
            // ShowData calls this first and then initializes ctlValues again.
            ctlValues.Dispose();
        }

        public void Apply()
        {
            ActionAccelerator.AddSelectionFilterAction(_columnName, ctlValues.Values, RemoveSelectedValues);
            OnFilterApplied();
        }

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            Apply();
        }

        public event EventHandler FilterApplied;
        protected virtual void OnFilterApplied()
        {
            FilterApplied?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
