/*
 * Lets the user map file columns to database columns and keeps the check boxes and text boxes in
 * the list rows in step with a shared collection of ColumnRow items. LoadMappings builds that
 * collection from saved name pairs. A calculated dataset gets one row per dataset field, shown in
 * the FilterColumns list; any other dataset gets a plain editable list, selectionList. Row edits
 * flow back into the collection through the CheckedChange and DatabaseColumnNameChanged handlers,
 * and every real change raises the changed event. BuildSelectedPairs and ValidateMappings read the
 * collection back. Row editors are created lazily, so the container-generator handler pushes the
 * dataset, explorer, object name and stored values into them once they exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Salesforce;
using Morph.CSContracts;

namespace App.Dialogs
{

    internal sealed partial class FieldMappingEditor : UserControl
    {

        private MetaDataset CurrentMetaDataset;
        private TypifiedText objectName;
        private SalesforceObjectExplorer sfObjectExplorer;
        /// <summary>
        /// Backing rows for whichever list LoadMappings bound; null until LoadMappings runs, which
        /// DeleteKeyDown and BuildSelectedPairs check for.
        /// </summary>
        private ObservableCollection<ColumnRow> mFilterColumnCollection;
        private bool mIsPickList;
        /// <summary>
        /// True while SetPickListCheckBoxes writes stored values into row controls, so the
        /// resulting Checked and TextChanged events are not mistaken for user edits.
        /// </summary>
        private bool mIsSelectAllInProgress;
        private EventHandler FilterColumnSelectionChanged;


        public FieldMappingEditor()
        {
            this.InitializeComponent();
            this.FilterColumns.ItemContainerGenerator.StatusChanged += new EventHandler(OnFilterColumnsContainerGeneratorStatusChanged);
        }



        public MetaDataset GetDataset()
        {
            return CurrentMetaDataset;
        }

        public void SetDataset(MetaDataset value)
        {
            CurrentMetaDataset = value;
        }


        public TypifiedText ObjectName
        {
            get { return objectName; }
            set { this.objectName = value; }
        }


        public SalesforceObjectExplorer GetObjectExplorer()
        {
            return sfObjectExplorer;
        }

        public void SetObjectExplorer(SalesforceObjectExplorer value)
        {
            sfObjectExplorer = value;
        }


        /// <summary>
        /// Each call replaces the row collection, so earlier unsaved row edits are discarded. For a
        /// calculated dataset with fields [A, B, C] and pairs {B→x, Z→y}, the rows are A
        /// (unchecked, index 0), B→x (checked, index 1), C (unchecked, index 2), then Z→y (checked,
        /// index -1, fourth argument true). That last row holds a saved mapping whose file column
        /// is not among the dataset fields.
        /// </summary>
        public void LoadMappings(NamePairCollection filterColumns, MetaDataset metadataset)
        {
            SetDataset(metadataset);
            mFilterColumnCollection = new ObservableCollection<ColumnRow>();

            if (MetaDataset.IsCalculated(GetDataset()))
            {
                List<string> fieldNamesList = GetDataset().Dataset.FieldNames.ToList();

                for (int i = 0; i <= fieldNamesList.Count - 1; i++)
                {
                    // SingleOrDefault throws if two saved pairs share the same Name1.
                    NamePair np = filterColumns.SingleOrDefault(x => x.Name1 == fieldNamesList[i]);
                    if (np != null)
                    {
                        mFilterColumnCollection.Add(new ColumnRow(np.Name1, np.Name2, true, false, i));
                    }
                    else
                    {
                        mFilterColumnCollection.Add(new ColumnRow(fieldNamesList[i], string.Empty, false, false, i));
                    }
                }

                // Pairs whose Name1 is not a dataset field would otherwise be lost, so they are
                // appended after the dataset rows.
                HashSet<string> existingOrder = new HashSet<string>(fieldNamesList);
                foreach (var np in filterColumns)
                {
                    if (!existingOrder.Contains(np.Name1))
                    {
                        mFilterColumnCollection.Add(new ColumnRow(np.Name1, np.Name2, true, true, -1));
                    }
                }

                this.FilterColumns.ItemsSource = mFilterColumnCollection;

                // Does nothing if the row containers are not realized yet.
                // OnFilterColumnsContainerGeneratorStatusChanged calls it again once they are.
                SetPickListCheckBoxes();
                SetIsEditMode(false);
            }
            else
            {
                foreach (NamePair np in filterColumns)
                {
                    mFilterColumnCollection.Add(new ColumnRow(np.Name1, np.Name2, true, false, -1));
                }

                this.selectionList.ItemsSource = mFilterColumnCollection;
                UpdateControlState();
                SetIsEditMode(true);
            }

            // Reads the flag after SetIsEditMode has set it in either branch.
            WpfUtil.SetVisibility(mIsPickList, this.objectNameEditor);
        }


        public void ApplyObjectName(TypifiedText text)
        {
            ObjectName = text;
            UpdateFilterColumns();
        }


        /// <summary>
        /// Only rows with realized containers are reached. Rows created later get the object name
        /// through the container-generator handler.
        /// </summary>
        private void UpdateFilterColumns()
        {
            VirtualizingStackPanel pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.FilterColumns);
            if (pnl != null)
            {
                foreach (ContentPresenter cp in pnl.Children)
                {
                    ColumnNameTextBox etb = WpfUtil.FindFirstVisualChild<ColumnNameTextBox>(cp);
                    if (etb != null)
                        etb.ObjectName = ObjectName;
                }
            }
        }


        public void ApplyObjectExplorer(SalesforceObjectExplorer sfObjExplorer)
        {
            SetObjectExplorer(sfObjExplorer);
            UpdateFilterColumnsTypifiedTextBoxesSfObjectExplorer();
        }


        private void UpdateFilterColumnsTypifiedTextBoxesSfObjectExplorer()
        {
            VirtualizingStackPanel pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.FilterColumns);
            if (pnl != null)
            {
                foreach (ContentPresenter cp in pnl.Children)
                {
                    ColumnNameTextBox etb = WpfUtil.FindFirstVisualChild<ColumnNameTextBox>(cp);
                    if (etb != null)
                        etb.SetSfObjectExplorer(GetObjectExplorer());
                }
            }
        }


        public void ApplyDataset(MetaDataset dataset)
        {
            SetDataset(dataset);
            UpdateFilterColumnsCurrentMetaDataset();
        }


        private void UpdateFilterColumnsCurrentMetaDataset()
        {
            VirtualizingStackPanel pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(this.FilterColumns);
            if (pnl != null)
            {
                foreach (ContentPresenter cp in pnl.Children)
                {
                    ColumnNameTextBox etb = WpfUtil.FindFirstVisualChild<ColumnNameTextBox>(cp);
                    if (etb != null)
                        etb.SetCurrentMetaDataset(GetDataset());
                }
            }
        }


        public void ResetCells()
        {
            VirtualizingStackPanel pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(FilterColumns);
            if (pnl != null)
            {
                foreach (ContentPresenter cp in pnl.Children)
                {
                    ColumnNameTextBox etb = WpfUtil.FindFirstVisualChild<ColumnNameTextBox>(cp);
                    if (etb != null)
                        etb.Reset();
                }
            }
        }


        /// <summary>
        /// Callback for DialogHelper.VerifyHandleableNames, which passes a database column name.
        /// First throws if no row has that DbColumnName.
        /// </summary>
        private Control FindItemControl(string columnName)
        {
            ColumnRow fcli = mFilterColumnCollection.First(x => x.DbColumnName == columnName);
            return WpfUtil.FindItemControl<ColumnNameTextBox>(FilterColumns, fcli, StringTable.Get(1113207841), false);
        }


        /// <summary>
        /// Runs three checks in order and stops at the first failure. The checks are: at least one
        /// checked row, no checked row with a blank database column, and names the server can
        /// handle. Each failure runs actFocus first, so the caller can bring this control into view
        /// before the message box.
        /// </summary>
        public bool ValidateMappings(Action actFocus)
        {
            if (CollectionUtil.IsListNullOrEmpty(BuildSelectedPairs()))
            {
                if (actFocus != null) actFocus();
                this.Focus();
                MessageBoxService.ErrMsgBox("Filter column mapping cannot be empty.", this);
                return false;
            }

            foreach (ColumnRow fcli in mFilterColumnCollection)
            {
                if (fcli.IsSelected && string.IsNullOrWhiteSpace(fcli.DbColumnName))
                {
                    if (actFocus != null) actFocus();
                    ItemHighlighter.BringItemControlIntoView(this.FilterColumns, fcli, StringTable.Get(1113207841));
                    MessageBoxService.ErrMsgBox("If a file column is checked it must also contain a database column.", this);
                    return false;
                }
            }

            if (!DialogHelper.VerifyHandleableNames(BuildSelectedPairs().Names2, FindItemControl, "Mapped Database Fields must be column names that can be handled by Morph Server.", "Mapped Database Fields", actFocus))
                return false;

            return true;
        }


        private void ClearSelection(object sender, SelectionChangedEventArgs e)
        {
            UpdateControlState();
        }


        /// <summary>
        /// Removes the selected rows in reverse order, then reselects the same index clamped to the
        /// new last row. If the list becomes empty, Count - 1 is -1, which clears the selection.
        /// </summary>
        private void DeleteKeyDown(object sender, RoutedEventArgs e)
        {
            if (mFilterColumnCollection == null)
                return;

            int preservedSelectedIndex = selectionList.SelectedIndex;
            List<ColumnRow> itemsToRemove = selectionList.SelectedItems.Cast<ColumnRow>().ToList();
            for (int i = itemsToRemove.Count - 1; i >= 0; i += -1)
            {
                mFilterColumnCollection.Remove(itemsToRemove[i]);
            }

            selectionList.SelectedIndex = preservedSelectedIndex <= selectionList.Items.Count - 1 ? preservedSelectedIndex : selectionList.Items.Count - 1;
            OnChanged(EventArgs.Empty);
        }


        private void UpdateControlState()
        {
            removeButton.IsEnabled = selectionList.SelectedItems.Count > 0;
        }


        /// <summary>
        /// Row check boxes are assumed to be bound to ColumnRow.IsSelected, since this handler only
        /// raises the event and writes no state.
        /// </summary>
        private void CheckedChange(object sender, RoutedEventArgs e)
        {
            if (!mIsSelectAllInProgress)
            {
                OnChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// The row's ColumnRow travels in the text box's Tag. A null Text is stored as an empty
        /// string, so BuildSelectedPairs never yields a null database name.
        /// </summary>
        private void DatabaseColumnNameChanged(object sender, TextChangedEventArgs e)
        {
            if (mIsSelectAllInProgress)
                return;

            ColumnNameTextBox EditBox = (ColumnNameTextBox)sender;
            ((ColumnRow)EditBox.Tag).DbColumnName = EditBox.Text != null ? EditBox.Text : string.Empty;

            OnChanged(EventArgs.Empty);
        }


        public bool GetIsEditMode()
        {
            return mIsPickList;
        }

        /// <summary>
        /// The two layouts are mutually exclusive: mappingBorder holds the dataset-driven list and
        /// shows when the flag is false, and mappingPanel holds the editable list and shows when it
        /// is true.
        /// </summary>
        public void SetIsEditMode(bool isPickList)
        {
            mIsPickList = isPickList;

            WpfUtil.SetVisibility(!mIsPickList, this.mappingBorder);
            WpfUtil.SetVisibility(mIsPickList, this.mappingPanel);
        }


        /// <summary>
        /// Returns (file column, database column) pairs for checked rows in collection order.
        /// Before LoadMappings, or with no checked rows, it returns an empty collection rather than
        /// null.
        /// </summary>
        public NamePairCollection BuildSelectedPairs()
        {
            NamePairCollection np = new NamePairCollection();

            if (!CollectionUtil.IsListNullOrEmpty(mFilterColumnCollection))
            {
                foreach (ColumnRow fcli in mFilterColumnCollection)
                {
                    if (fcli.IsSelected)
                    {
                        np.Add(new NamePair(fcli.ColumnName, fcli.DbColumnName));
                    }
                }
            }

            return np;
        }


        public Thickness PanelBorderThickness
        {
            get { return mappingBorder.BorderThickness; }
            set { mappingBorder.BorderThickness = value; }
        }


        /// <summary>
        /// Copies each row's stored IsSelected and DbColumnName into its realized check box and
        /// text box. The in-progress flag stops those assignments from raising change events or
        /// writing back through DatabaseColumnNameChanged.
        /// </summary>
        private void SetPickListCheckBoxes()
        {
            if (FilterColumns.ItemsSource == null)
                return;

            if (mIsPickList)
                return;

            VirtualizingStackPanel pnl = WpfUtil.FindFirstVisualChild<VirtualizingStackPanel>(FilterColumns);
            if (pnl == null)
                return;

            mIsSelectAllInProgress = true;

            foreach (UIElement uie in pnl.Children)
            {
                CheckBox chkBox = WpfUtil.FindFirstVisualChild<CheckBox>(uie);
                if (chkBox != null)
                {
                    ColumnRow fcli = chkBox.Tag as ColumnRow;
                    if (fcli != null)
                    {
                        chkBox.IsChecked = fcli.IsSelected;

                        ColumnNameTextBox etb = WpfUtil.FindFirstVisualChild<ColumnNameTextBox>(uie);
                        if (etb != null)
                            etb.Text = fcli.DbColumnName;
                    }
                }
            }

            mIsSelectAllInProgress = false;
        }


        /// <summary>
        /// Lock-free add. If another thread replaced the delegate between the read and the
        /// CompareExchange, the returned value differs from the one used, so the loop retries with
        /// it.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler handler = FilterColumnSelectionChanged;
            EventHandler original;
            do
            {
                original = handler;
                EventHandler newHandler = (EventHandler)Delegate.Combine(original, value);
                handler = Interlocked.CompareExchange(ref FilterColumnSelectionChanged, newHandler, original);
            } while (handler != original);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler, using Delegate.Remove. Removing a handler that was
        /// never added leaves the list unchanged.
        /// </summary>
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler handler = FilterColumnSelectionChanged;
            EventHandler original;
            do
            {
                original = handler;
                EventHandler newHandler = (EventHandler)Delegate.Remove(original, value);
                handler = Interlocked.CompareExchange(ref FilterColumnSelectionChanged, newHandler, original);
            } while (handler != original);
        }

        protected void OnChanged(EventArgs e)
        {
            FilterColumnSelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Runs whenever the generator status changes, but acts only once containers exist. This is
        /// the point where newly created row editors receive the dataset, explorer and object name
        /// and get their stored values.
        /// </summary>
        private void OnFilterColumnsContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (FilterColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                UpdateFilterColumnsCurrentMetaDataset();
                UpdateFilterColumnsTypifiedTextBoxesSfObjectExplorer();
                UpdateFilterColumns();
                SetPickListCheckBoxes();
            }
        }
    }
}
