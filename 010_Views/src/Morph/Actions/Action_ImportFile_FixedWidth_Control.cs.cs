/*
 * Edits a list of fixed-width column definitions shown as rows in an items control, where users
 * add, remove and rename columns. Assigning Columns binds the collection and switches between a
 * "no columns" label and the list, and adding or removing a column repeats that switch. Removal
 * raises ColumnRemoving before the column leaves the collection. Name edits raise
 * HandleNameChangeRequest on Enter or lost focus. With UseCalculatedColumnNames set, each row
 * shows a calculated-name box in place of the editable one, and ShowCalculatedColumnNames fills
 * those boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class FixedWidthColumnsControl : UserControl
    {
        public FixedWidthColumnsControl()
        {
            InitializeComponent();

            // Row containers are generated later than the constructor runs, so the per-row name
            // boxes can only be looked up once generation has finished.
            ctlColumns.ItemContainerGenerator.StatusChanged += ctlColumns_ItemContainerGenerator_StatusChanged;
        }

        public Boolean UseCalculatedColumnNames { get; set; } = false;

        /// <summary>
        /// Fires on every generator status change but acts only once containers exist. Each row
        /// then shows exactly one of its two name boxes, so UseCalculatedColumnNames should be set
        /// before items are generated.
        /// </summary>
        void ctlColumns_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ctlColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (Object col in ctlColumns.Items)
                {
                    ActionTextBox txtColName = WpfUtil.FindItemControl<ActionTextBox>(ctlColumns, col, "txtName", true);
                    ActionTextBox txtColName_Calculated = WpfUtil.FindItemControl<ActionTextBox>(ctlColumns, col, "txtName_Calculated", true);

                    WpfUtil.SetVisibility(UseCalculatedColumnNames, txtColName_Calculated);
                    WpfUtil.SetVisibility(!UseCalculatedColumnNames, txtColName);
                }
            }
        }

        public FixedWidthColumnCollection Columns
        {
            get { return (FixedWidthColumnCollection)ctlColumns.ItemsSource; }
            set
            {
                ctlColumns.ItemsSource = value;

                SetVisibilityOfControls();
            }
        }

        public event ObjectEventHandler<FixedWidthColumn> ColumnRemoving;

        public event EventHandler HandleNameChangeRequest;

        protected virtual void OnColumnRemoving(ObjectEventArgs<FixedWidthColumn> e)
        {
            if (ColumnRemoving != null)
                ColumnRemoving(this, e);
        }

        protected virtual void OnColumnRemoving(FixedWidthColumn col)
        {
            OnColumnRemoving(new ObjectEventArgs<FixedWidthColumn>(col));
        }

        protected virtual void OnHandleNameChangeRequest(EventArgs e)
        {
            if (HandleNameChangeRequest != null)
                HandleNameChangeRequest(this, e);
        }

        public void FocusAddButton()
        {
            btnAdd.Focus();
        }

        public void Refresh()
        {
            ctlColumns.RefreshItemsControl();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnHandleNameChangeRequest(EventArgs.Empty);
            }
        }

        private void txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            OnHandleNameChangeRequest(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Relies on Columns having been assigned, since the getter just casts ItemsSource.
            Columns.Add(new FixedWidthColumn());

            SetVisibilityOfControls();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;

            // The remove button's Tag carries its row's column, so no index lookup is needed.
            FixedWidthColumn col = (FixedWidthColumn)btn.Tag;
            // Raised before removal, so listeners still find the column in the collection.
            OnColumnRemoving(col);

            Columns.Remove(col);

            SetVisibilityOfControls();
        }

        public void ShowCalculatedColumnNames(List<String> columns, Boolean putRemainingSymbolsIntoColumn)
        {
            if (!UseCalculatedColumnNames) return;

            // With 5 names and putRemainingSymbolsIntoColumn true, this gives index 3, so the
            // fifth name is never written. With the flag false, all 5 names are written.
            Int32 remainingColIndex = putRemainingSymbolsIntoColumn ? columns.Count - 2 : columns.Count - 1;

            ctlColumns.Refresh();

            if (!columns.IsListNullOrEmpty())
            {
                for (Int32 i = 0; i <= remainingColIndex; i++)
                {
                    // Stops at the number of bound columns, so with 3 columns only names 0 to 2
                    // are shown.
                    if (i > Columns.Count - 1)
                        break;

                    Object col = ctlColumns.Items[i];
                    ActionTextBox txtColName_Calculated = WpfUtil.FindItemControl<ActionTextBox>(ctlColumns, col, "txtName_Calculated", true);
                    txtColName_Calculated.Text = columns[i];

                    if (i > ctlColumns.Items.Count - 1)
                        break;
                }
            }
        }

        public void SetVisibilityOfControls()
        {
            // Exactly one of the empty-state label and the list is visible at a time.
            WpfUtil.SetVisibility(!Columns.Any(), lblNoColumns);
            WpfUtil.SetVisibility(Columns.Any(), ctlColumns);
        }
    }
}
