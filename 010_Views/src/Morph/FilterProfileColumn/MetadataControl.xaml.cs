/*
 * Shows the metadata of one output column of an action and lets the user change its display width.
 * ShowData looks up the MetaColumn for the action's first output and fills in the original name,
 * width, format box and note. Later width edits are written back to that same MetaColumn, and the
 * work area is told so the table column resizes.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.FilterProfileColumn
{
    /// <summary>
    /// Interaction logic for MetadataControl.xaml
    /// </summary>
    internal partial class MetadataControl : UserControl, IFilterControl
    {
        public MetadataControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by ShowData, and null until a matching column is found; every width handler checks
        /// it first, so edits made before a successful ShowData do nothing.
        /// </summary>
        public MetaColumn MetaColumn { get; private set; }

        public void ShowData(ActionBase action, string columnName)
        {
            if(action != null)
            {
                MetaColumn = ContractsUtil.GetMetaColumn(action.FirstOutput, columnName);

                if(MetaColumn != null)
                {
                    txtOriginalName.Text = MetaColumn.OriginalName;
                    ShowWidth();

                    cboFormat.SetTable(Global.WorkArea.FindTableControlByTable(action.Table));
                    cboFormat.Columns = new System.Collections.Generic.List<Controls.Workspace.WorkspaceTableColumn>()
                    {
                        new Controls.Workspace.WorkspaceTableColumn(columnName, action.Table, MetaColumn)
                    };

                    // The note label and text box are hidden together when the note is null or
                    // empty.
                    WpfUtil.SetVisibility(!string.IsNullOrEmpty(MetaColumn.Note), tbNote, txtNote);
                    txtNote.Text = MetaColumn.Note;
                }
            }
        }

        public void ShowWidth()
        {
            if (MetaColumn != null)
            {
                // The handler is detached while Value is set, so loading the stored width does not
                // write it straight back and fire a resize.
                ctlWidth.TextChanged -= ctlWidth_TextChanged;
                ctlWidth.Value = MetaColumn.Width;
                ctlWidth.TextChanged += ctlWidth_TextChanged;
            }
        }

        private void ctlWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(MetaColumn != null)
            {
                if(ctlWidth.GetIntValue().HasValue)
                {
                    int value = ctlWidth.GetIntValue().Value;
                    // Input is bounded to 25–1000 before it is stored; for example, 10 becomes 25
                    // and 5000 becomes 1000.
                    NumberUtil.MakeBetween(ref value, 25, 1000);
                    MetaColumn.Width = value;
                    Global.WorkArea.HandleTableColumnResized(MetaColumn);
                }
            }
        }

        private void btnResetWidth_Click(object sender, RoutedEventArgs e)
        {
            int width = 80;
            // The reset relies on the TextChanged handler, which ShowWidth detaches when it sets
            // Value, to store and apply the 80 width.
            ctlWidth.Value = width;
        }

        #region IFilterControl

        public void CancelAsync()
        {
            // nothing to do
        }

        public event EventHandler FilterApplied;
        protected virtual void OnFilterApplied()
        {
            FilterApplied?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
