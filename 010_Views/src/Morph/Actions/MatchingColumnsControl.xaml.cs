/*
 * A WPF control for editing a list of name pairs that match columns of one dataset to columns of
 * another. The pairs are the ItemsSource of ctlMatchingColumns. Once WPF has generated the row
 * containers, each row's two combo boxes are filled from Names1 and Names2. Each of those comes
 * from its dataset's field names when the dataset is calculated, and from List1 or List2
 * otherwise. Every data setter and every add or remove re-evaluates whether Add is enabled. Edits
 * raise PropertyChanged, and row changes ask Container to resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Actions
{
    internal partial class MatchingColumnsControl : UserControl
    {
        /// <summary>
        /// Holds the full table name; TableName2 shows a shortened form of it in tbTableName2.
        /// </summary>
        private string _tableName2 = string.Empty;
        private MetaDataset _metaDataset1;
        private MetaDataset _metaDataset2;
        private List<string> _list1;
        private List<string> _list2;

        public MatchingColumnsControl()
        {
            InitializeComponent();

            // Going through the property setter binds an empty collection at once, so btnAdd_Click
            // always has a collection to append to.
            MatchingColumns = new MatchingColumnCollection();

            // The row combo boxes exist only after container generation, so they are filled from
            // StatusChanged. Adds and removes of items re-check the Add button.
            ctlMatchingColumns.ItemContainerGenerator.StatusChanged += ctlMatchingColumns_ItemContainerGenerator_StatusChanged;
            ((System.Collections.Specialized.INotifyCollectionChanged)ctlMatchingColumns.Items).CollectionChanged += ctlMatchingColumns_CollectionChanged;
        }

        public ActionContainer Container { get; set; }

        void ctlMatchingColumns_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other generator states are skipped because the row controls cannot be located yet.
            if (ctlMatchingColumns.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (NamePair namePair in ctlMatchingColumns.Items)
                {
                    MissableItemComboBox ctlPairName1 = WpfUtil.FindItemControl<MissableItemComboBox>(ctlMatchingColumns, namePair, CommonConstants.PairName1, true);

                    // With no candidate names, the combo is loaded with just the pair's current
                    // name, so an existing choice still shows.
                    if (!CollectionUtil.IsListNullOrEmpty(Names1))
                        ctlPairName1.LoadItemsFromStrings(Names1, namePair.Name1, false);
                    else
                        ctlPairName1.LoadItemsFromStrings(new[] { namePair.Name1 }, namePair.Name1, false);

                    MissableItemComboBox ctlPairName2 = WpfUtil.FindItemControl<MissableItemComboBox>(ctlMatchingColumns, namePair, CommonConstants.PairName2, true);

                    if (!CollectionUtil.IsListNullOrEmpty(Names2))
                        ctlPairName2.LoadItemsFromStrings(Names2, namePair.Name2, false);
                    else
                        ctlPairName2.LoadItemsFromStrings(new[] { namePair.Name2 }, namePair.Name2, false);
                }
            }
        }

        public void SetAvailabilityOfControls()
        {
            // Add stays enabled only while there are fewer pairs than the shorter name list. For
            // example, with 5 names on the left and 3 on the right, a fourth pair cannot be added.
            btnAdd.IsEnabled = MatchingColumns != null && !CollectionUtil.IsListNullOrEmpty(Names1) && !CollectionUtil.IsListNullOrEmpty(Names2)
                && MatchingColumns.Count < Math.Min(Names1.Count(), Names2.Count());
        }

        private void ctlMatchingColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action.IsOneOf(System.Collections.Specialized.NotifyCollectionChangedAction.Add, System.Collections.Specialized.NotifyCollectionChangedAction.Remove))
                SetAvailabilityOfControls();
        }

        private void cboName1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        private void cboName2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged(EventArgs.Empty);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new pair starts blank. Its combos are filled when the generator raises
            // ContainersGenerated for the new row.
            MatchingColumns.Add(new NamePair());

            OnPropertyChanged(EventArgs.Empty);

            Container?.Resize();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Each remove button carries its row's NamePair in Tag, and that is the item removed.
            Controls.ImageButton imageButton = (Controls.ImageButton)sender;
            MatchingColumns.Remove((NamePair)imageButton.Tag);

            OnPropertyChanged(EventArgs.Empty);

            Container?.Resize();
        }

        public void InitializeDefaultValues()
        {
            if (!CollectionUtil.IsListNullOrEmpty(Names1) && !CollectionUtil.IsListNullOrEmpty(Names2))
            {
                // Replaces the whole collection through the setter, which rebinds the rows.
                MatchingColumns = MorphUtil.InitializeMatchingColumns(_metaDataset1, _metaDataset2);
            
                SetAvailabilityOfControls();
            }
        }

        public MatchingColumnCollection MatchingColumns
        {
            get { return (MatchingColumnCollection)ctlMatchingColumns.ItemsSource; }
            set
            {
                // Clearing ItemsSource first makes the list rebuild its rows even when the same
                // collection instance is assigned again, so the combos get refilled.
                ctlMatchingColumns.ItemsSource = null;
                ctlMatchingColumns.ItemsSource = value;

                SetAvailabilityOfControls();
            }
        }

        public MetaDataset MetaDataset1
        {
            get { return _metaDataset1; }
            set
            {
                _metaDataset1 = value;

                SetAvailabilityOfControls();
            }
        }

        public MetaDataset MetaDataset2
        {
            get { return _metaDataset2; }
            set
            {
                _metaDataset2 = value;

                SetAvailabilityOfControls();
            }
        }

        public string TableName2
        {
            get { return _tableName2; }
            set
            {
                // A null or empty name falls back to the localized "Table 2". The text is cut to
                // 20 characters, and the tooltip carries the full name only when cutting happened.
                _tableName2 = string.IsNullOrEmpty(value) ? Localizer.Localize("Table 2") : value;
                tbTableName2.Text = StringUtil.AbbreviateWithEllipsis(_tableName2, 20);
                tbTableName2.ToolTip = tbTableName2.Text != _tableName2 ? _tableName2 : null;
            }
        }

        public List<string> List1
        {
            get { return _list1; }
            set
            {
                _list1 = value;

                SetAvailabilityOfControls();
            }
        }

        public List<string> List2
        {
            get { return _list2; }
            set
            {
                _list2 = value;

                SetAvailabilityOfControls();
            }
        }

        public List<string> Names1
        {
            get
            {
                // A calculated dataset's field names take precedence over List1. A new list is
                // built on each read.
                return MetaDataset.IsCalculated(_metaDataset1) ? _metaDataset1.Dataset.FieldNames.ToList() : _list1;
            }
        }

        public List<string> Names2
        {
            get
            {
                // Same rule as Names1: a calculated second dataset wins over List2.
                return MetaDataset.IsCalculated(_metaDataset2) ? _metaDataset2.Dataset.FieldNames.ToList() : _list2;
            }
        }

        public event EventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
