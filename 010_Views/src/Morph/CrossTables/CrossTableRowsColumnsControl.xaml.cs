/*
 * Edits the fields used as the rows or columns of a cross table, following the same pattern as the
 * metrics editor. The host sets the metadataset and the Rows collection, and once item containers
 * exist, each row's name combo is filled with the metadataset's known column names. Add and remove
 * change the bound collection and raise CollectionChanged, while a name selection raises
 * PropertyChanged. Validate rejects blank names first and then hands the name list to
 * ValidationHelper.ValidateUnique, passing FindFirstColumnNameControl so that the helper can focus
 * the offending row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.CrossTables;
using Morph.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.CrossTables
{
    /// <summary>
    /// Interaction logic for CrossTableRowsColumnsControl.xaml
    /// </summary>
    internal partial class CrossTableRowsColumnsControl : UserControl
    {
        /// <summary>
        /// Null until SetMetaDataset is called; button availability and the combo contents both
        /// read it.
        /// </summary>
        private MetaDataset _metaDataset;

        public CrossTableRowsColumnsControl()
        {
            InitializeComponent();
            // The row combos can only be loaded once containers have been generated, and item adds
            // and removes re-evaluate the buttons.
            ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
        }

        /// <summary>
        /// Returns the current ItemsSource, so it is null until a collection is assigned.
        /// </summary>
        public CrossTableRowsColumnCollection Rows
        {
            get => (CrossTableRowsColumnCollection)ctlItems.ItemsSource;
            set
            {
                // Force the listbox to ignore the previous value, because while they might
                // be the same for the purpose of a Equals check, it doesn't handle a change
                // to the underlying Rows collection, so a manual refresh is needed.
                ctlItems.ItemsSource = null;
                ctlItems.ItemsSource = value;
                SetAvailabilityOfControls();
            }
        }

        public void SetMetaDataset(MetaDataset mds)
        {
            _metaDataset = mds;
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Returns false at the first blank name after focusing that row and showing an error, with
        /// the optional callback run just before the message. Otherwise the result depends on the
        /// uniqueness check.
        /// </summary>
        public bool Validate(Action beforeMessageCallback = null)
        {
            foreach (var rc in Rows)
            {
                if (string.IsNullOrWhiteSpace(rc.Name))
                {
                    if (beforeMessageCallback != null)
                        beforeMessageCallback();
                    WpfHelpers.SetFocusOnFirstAccessibleControl(ctlItems, rc, "ctlColumnName");
                    MessageDialogs.ShowError("Please specify name to the column.", this);
                    return false;
                }
            }
            // The helper receives every row's name, plus a lookup from a name to the control it
            // should focus.
            if (!ValidationHelper.ValidateUnique(Rows.Names.ToList(), this.FindFirstColumnNameControl, "rows/columns", "the same column", null))
                return false;
            return true;
        }

        private void SetAvailabilityOfControls()
        {
            btnAdd.IsEnabled = MetaDataset.IsCalculated(_metaDataset);
            var childCount = ctlItems.Items.Count;
            btnReorder.IsEnabled = childCount > 1;
        }

        /// <summary>
        /// Returns null when no row has that name. With two rows named the same, the first row's
        /// combo is returned.
        /// </summary>
        private Control FindFirstColumnNameControl(string name)
        {
            var key = name;
            var rc = this.Rows.FirstOrDefault(b => b.Name == key);
            return rc == null ? null : WpfUtil.FindItemControl<MissableItemComboBox>(ctlItems, rc, "ctlColumnName", false);
        }

        private void ctlItems_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Acts only in the ContainersGenerated state, when each row's combo can be found.
            if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (CrossTableRowsColumn rc in ctlItems.Items)
                {
                    var ctl = WpfUtil.FindItemControl<MissableItemComboBox>(ctlItems, rc, "ctlColumnName", true);
                    // The row's current name is both offered and preselected, so it shows even if
                    // the metadataset does not list it.
                    var names = MetaDataset.GetKnownColumnNames(_metaDataset, rc.Name);
                    ctl.LoadItemsFromStrings(names, rc.Name, false);
                }
            }
        }

        private void ctlItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A reset from replacing ItemsSource is handled by the Rows setter itself.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                SetAvailabilityOfControls();
            }
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            ListReorderDialog<CrossTableRowsColumn>.ShowReorderDialog(this.Rows, "ctlItems", null, "Cross Table Rows/Column", null, null, window);
        }

        /// <summary>
        /// No per-row state depends on the name, so a selection change only notifies the host.
        /// </summary>
        private void cboName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var button = (ImageButton)sender;
            // The button's Tag carries the row it removes.
            this.Rows.Remove((CrossTableRowsColumn)button.Tag);
            SetAvailabilityOfControls();
            OnCollectionChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.Rows.Add(new CrossTableRowsColumn());
            SetAvailabilityOfControls();
            OnCollectionChanged(EventArgs.Empty);
        }

        public event EventHandler CollectionChanged;
        public event EventHandler PropertyChanged;

        protected virtual void OnCollectionChanged(EventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
