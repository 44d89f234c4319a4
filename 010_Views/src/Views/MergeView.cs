/*
 * Displays one merge record through a dictionary of item objects keyed by RowKey, and lets the
 * user select one of them. Each item ties named XAML elements to the view model's cell for its
 * key, so the constructor builds the items after InitializeComponent has created those elements.
 * ShowMerge stores the merge, passes it to the view model, writes a text into every item's border
 * and switches some cells on or off by mode. Clicks on borders, cell labels and title text, plus
 * item-selected events, all go through SelectItem. SelectItem keeps a single selected item and
 * raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// Shows the values of a merge for the left table, the right table and their overlap, and lets one item be selected.
    /// </summary>
    internal sealed partial class MergeView : UserControl
    {
        /// <summary>
        /// Merge last passed to ShowMerge; null until the first call.
        /// </summary>
        private MergeRecord currentMerge;
        /// <summary>
        /// The one item whose IsSelected flag is set, or null; only SelectItem changes it.
        /// </summary>
        private MergeItem selectedItem;
        /// <summary>
        /// Every item, keyed by its RowKey; Dictionary.Add throws on a repeated key, so each key
        /// may be registered only once.
        /// </summary>
        private readonly Dictionary<RowKey, MergeItem> items = new Dictionary<RowKey, MergeItem>();

        /// <summary>
        /// Raised after every SelectItem call, including when the same item or null is passed.
        /// </summary>
        public event EventHandler SelectionChanged;

        public MergeView()
        {
            InitializeComponent();
            InitializeItems();
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected void OnSelectionChanged(EventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null) handler(this, e);
        }

        public MergeRecord GetCurrentMerge()
        {
            return currentMerge;
        }

        private void SetCurrentMerge(MergeRecord merge)
        {
            currentMerge = merge;
        }

        /// <summary>
        /// Keeps the view model's label column width equal to the rendered width of leftLabelColumn
        /// each time the control resizes.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            viewModel.SetLabelColumnWidth(leftLabelColumn.ActualWidth);
        }

        /// <summary>
        /// The view model gets the merge before the border texts are written, so both show the same
        /// record.
        /// </summary>
        public void ShowMerge(MergeRecord merge, MergeMode mode)
        {
            SetCurrentMerge(merge);
            viewModel.SetMerge(GetCurrentMerge());

            GetTextItem(RowKey.L).GetBorder().Text = merge.GetLeftTitle();
            GetCellItem(RowKey.LD).GetBorder().Text = GetCurrentMerge().GetLeftDown();
            GetCellItem(RowKey.LU).GetBorder().Text = GetCurrentMerge().GetLeftUp();
            GetCellItem(RowKey.LNM).GetBorder().Text = GetCurrentMerge().GetLeftNameMatch();

            GetTextItem(RowKey.R).GetBorder().Text = merge.GetRightTitle();
            GetCellItem(RowKey.RD).GetBorder().Text = GetCurrentMerge().GetRightDown();
            GetCellItem(RowKey.RU).GetBorder().Text = GetCurrentMerge().GetRightUp();
            GetCellItem(RowKey.RNM).GetBorder().Text = GetCurrentMerge().GetRightNameMatch();
            GetCellItem(RowKey.RMI).GetBorder().Text = GetCurrentMerge().GetRightMatch();

            GetTextItem(RowKey.C).GetBorder().Text = GetCurrentMerge().GetCenterTitle();
            GetCenterItem(RowKey.CLD).GetBorder().Text = GetCurrentMerge().GetCenterLeftDown();
            GetCenterItem(RowKey.CRD).GetBorder().Text = GetCurrentMerge().GetCenterRightDown();
            GetCenterItem(RowKey.CLU).GetBorder().Text = GetCurrentMerge().GetCenterLeftUp();
            GetCenterItem(RowKey.CRU).GetBorder().Text = GetCurrentMerge().GetCenterRightUp();
            GetCenterItem(RowKey.CLNM).GetBorder().Text = GetCurrentMerge().GetCenterLeftNameMatch();
            GetCenterItem(RowKey.CRNM).GetBorder().Text = GetCurrentMerge().GetCenterRightNameMatch();
            GetCellItem(RowKey.CLDD).GetBorder().Text = GetCurrentMerge().GetCenterLeftDd();
            GetCellItem(RowKey.CRDD).GetBorder().Text = GetCurrentMerge().GetCenterRightDd();

            // Mode splits the editable cells: with the default mode, RMI is enabled and CLDD and
            // CRDD are disabled; with any other mode it is the other way round.
            GetCellItem(RowKey.CLDD).SetEnabled(mode != default(MergeMode));
            GetCellItem(RowKey.CRDD).SetEnabled(mode != default(MergeMode));
            GetCellItem(RowKey.RMI).SetEnabled(mode == default(MergeMode));
        }

        /// <summary>
        /// Gives the same table name to all eighteen registered items: nine cell items, six center
        /// items and three title items.
        /// </summary>
        public void ApplyTableName(Table table)
        {
            foreach (MergeItem item in items.Values)
            {
                item.SetTableName(table.Name);
            }
        }

        /// <summary>
        /// Cell items carry a label and a border, center items carry only a border, and title items
        /// carry title text and a border. Clear lets a repeated call re-register the keys without
        /// Add throwing.
        /// </summary>
        private void InitializeItems()
        {
            items.Clear();
            AddCellItem(new CellItem(RowKey.LD, leftDownCell, leftDownBorder, viewModel.Cells[RowKey.LD]));
            AddCellItem(new CellItem(RowKey.LU, leftUpCell, leftUpBorder, viewModel.Cells[RowKey.LU]));
            AddCellItem(new CellItem(RowKey.LNM, leftNameMatchCell, leftNameMatchBorder, viewModel.Cells[RowKey.LNM]));
            AddCellItem(new CellItem(RowKey.RD, rightDownCell, rightDownBorder, viewModel.Cells[RowKey.RD]));
            AddCellItem(new CellItem(RowKey.RU, rightUpCell, rightUpBorder, viewModel.Cells[RowKey.RU]));
            AddCellItem(new CellItem(RowKey.RNM, rightNameMatchCell, rightNameMatchBorder, viewModel.Cells[RowKey.RNM]));
            AddCellItem(new CellItem(RowKey.RMI, rightMatchCell, rightMatchBorder, viewModel.Cells[RowKey.RMI]));
            AddCellItem(new CellItem(RowKey.CLDD, centerLeftDdCell, centerLeftDdBorder, viewModel.Cells[RowKey.CLDD]));
            AddCellItem(new CellItem(RowKey.CRDD, centerRightDdCell, centerRightDdBorder, viewModel.Cells[RowKey.CRDD]));

            AddCenterItem(new CenterItem(RowKey.CLD, centerLeftDiffBorder, viewModel.Cells[RowKey.CLD]));
            AddCenterItem(new CenterItem(RowKey.CRD, centerRightDiffBorder, viewModel.Cells[RowKey.CRD]));
            AddCenterItem(new CenterItem(RowKey.CLU, centerLeftUpBorder, viewModel.Cells[RowKey.CLU]));
            AddCenterItem(new CenterItem(RowKey.CRU, centerRightUpBorder, viewModel.Cells[RowKey.CRU]));
            AddCenterItem(new CenterItem(RowKey.CLNM, centerLeftNameBorder, viewModel.Cells[RowKey.CLNM]));
            AddCenterItem(new CenterItem(RowKey.CRNM, centerRightNameBorder, viewModel.Cells[RowKey.CRNM]));

            AddTextItem(new TextItem(RowKey.L, viewModel.GetTitles()[RowKey.L], leftTitleText, leftTitleBorder, viewModel.GetTitleCells()[RowKey.L]));
            AddTextItem(new TextItem(RowKey.R, viewModel.GetTitles()[RowKey.R], rightTitleText, rightTitleBorder, viewModel.GetTitleCells()[RowKey.R]));
            // The center title has no separate title text, so AddTextItem attaches only the border
            // handler for it.
            AddTextItem(new TextItem(RowKey.C, viewModel.GetTitles()[RowKey.C], null, centerBorder, viewModel.GetTitleCells()[RowKey.C]));
        }

        /// <summary>
        /// Returns null when the key is absent or when its item is a different kind, because of the
        /// as cast; for example, GetCellItem(RowKey.CLD) returns null because CLD is registered as
        /// a CenterItem.
        /// </summary>
        private CellItem GetCellItem(RowKey key)
        {
            if (items.ContainsKey(key))
            {
                return items[key] as CellItem;
            }
            return null;
        }

        private TextItem GetTextItem(RowKey key)
        {
            if (items.ContainsKey(key))
            {
                return items[key] as TextItem;
            }
            return null;
        }

        private CenterItem GetCenterItem(RowKey key)
        {
            if (items.ContainsKey(key))
            {
                return items[key] as CenterItem;
            }
            return null;
        }

        /// <summary>
        /// The old item's flag is cleared before the new one's is set, so at most one item is
        /// selected; passing null clears the selection.
        /// </summary>
        public void SelectItem(MergeItem item)
        {
            if (GetSelectedItem() != null)
            {
                GetSelectedItem().IsSelected = false;
            }
            SetSelectedItem(item);
            if (GetSelectedItem() != null)
            {
                GetSelectedItem().IsSelected = true;
            }
            OnSelectionChanged(EventArgs.Empty);
        }

        public MergeItem GetSelectedItem()
        {
            return selectedItem;
        }

        private void SetSelectedItem(MergeItem item)
        {
            selectedItem = item;
        }

        /// <summary>
        /// The sender's Tag must hold a MergeItem; the cast throws otherwise.
        /// </summary>
        private void OnCellLabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (MergeItem)((IconLabel)sender).Tag;
            SelectItem(item);
        }

        private void OnTitleMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (MergeItem)((TextBlock)sender).Tag;
            SelectItem(item);
        }

        private void OnBorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (MergeItem)((HighlightedBorder)sender).Tag;
            SelectItem(item);
        }

        /// <summary>
        /// Selection requests that arrive as ObjectEventArgs go through the same path as clicks.
        /// </summary>
        private void OnItemSelected(object sender, ObjectEventArgs<MergeItem> e)
        {
            SelectItem(e.Object);
        }

        /// <summary>
        /// Both the border and the label select the cell, so a click on either gives the same
        /// result.
        /// </summary>
        private void AddCellItem(CellItem item)
        {
            item.GetBorder().MouseLeftButtonDown += OnBorderMouseDown;
            item.GetLabel().MouseLeftButtonDown += OnCellLabelMouseDown;
            items.Add(item.GetKey(), item);
        }

        private void AddCenterItem(CenterItem item)
        {
            item.GetBorder().MouseLeftButtonDown += OnBorderMouseDown;
            items.Add(item.GetKey(), item);
        }

        private void AddTextItem(TextItem item)
        {
            item.GetBorder().MouseLeftButtonDown += OnBorderMouseDown;
            // The handler is attached only when title text exists; the center title passes null.
            if (item.GetTitleText() != null)
            {
                item.GetTitleText().MouseLeftButtonDown += OnTitleMouseDown;
            }
            items.Add(item.GetKey(), item);
        }
    }
}
