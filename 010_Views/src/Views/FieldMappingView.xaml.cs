/*
 * Hosts a grid of field items beside an editor panel, where rows can be included or excluded,
 * flagged as missing from a dataset, added, hidden or stepped through. LoadFields builds the item
 * collection from a field set and an optional dataset and passes it to SetFieldItems, which binds
 * the grid and the view model. Selection changes flow through OnSelectionChanged into the view
 * model and then UpdateControls. Before a selection move, a search or an add, TryRunAction asks
 * the view model to confirm the current name and PrepareEdit applies the edited field, so pending
 * edits are committed before the selection leaves them.
 */
using Morph;
using Morph.Catalog.FieldControls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dataset = Morph.FSContracts.Dataset;
using OptionExt = Morph.FSContracts.OptionExt;

namespace Views
{
    internal sealed partial class FieldMappingView : UserControl
    {
        /// <summary>
        /// Read by every grid callback; it stays null until SetFieldItems runs, which is why the
        /// callbacks check it before indexing.
        /// </summary>
        private FieldListCollection fieldItems;

        public FieldMappingView()
        {
            InitializeComponent();
            InitializeGrid();

            searchControl.SetItemList(fieldGrid);
            searchControl.SetCanSearch(CanSearch);

            fieldGrid.SetCellImages(GetCellImages);
            fieldGrid.SetCellTextFormatter(GetCellText);
            fieldGrid.SetCellBrushProvider(GetCellBrush);
            // Excluded rows are drawn in italics; an empty list or an index outside 0..Count-1
            // falls back to normal style.
            fieldGrid.SetCellFontStyleProvider(index =>
            {
                if (!CollectionUtil.IsListNullOrEmpty(fieldItems) &&
                    NumberUtil.IsBetween(index, 0, fieldItems.Count - 1, true, true) &&
                    !fieldItems[index].IsIncluded)
                {
                    return FontStyles.Italic;
                }

                return FontStyles.Normal;
            });
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Caps the list column so the editor keeps its minimum width; for example, a width of
            // 900 with a 5-wide splitter and an editor minimum of 300 gives a cap of 595, and the
            // cap never goes below 0.
            double maxWidth = Math.Max(0d, e.NewSize.Width - splitterColumn.ActualWidth - editorColumn.MinWidth);
            listColumn.MaxWidth = maxWidth;

            // The list column is shrunk only when the three columns no longer fit; otherwise the
            // width the user dragged to is kept.
            if (e.NewSize.Width < listColumn.ActualWidth + splitterColumn.ActualWidth + editorColumn.MinWidth)
            {
                listColumn.Width = new GridLength(maxWidth);
            }
        }

        /// <summary>
        /// Callers in this class pass null and treat false as a veto on changing selection,
        /// searching or adding.
        /// </summary>
        public bool TryRunAction(Action action)
        {
            return ViewModel.ConfirmNameAvailable(action);
        }

        public void PrepareEdit()
        {
            ViewModel.ApplyField();
        }

        private void UpdateControls()
        {
            // The hint shows for no selection or several selected rows, and the editor shows only
            // for exactly one; the prevalidation label and read-only editor mark a selection made
            // only of excluded rows.
            WpfUtil.SetVisibility(GetSelectedItems().Count == 0 || GetSelectedItems().Count > 1, selectionHintText);
            WpfUtil.SetVisibility(GetSelectedItems().Count == 1, editorPanel);
            WpfUtil.SetVisibility(AllSelectedExcluded(), prevalidationLabel);

            ViewModel.SetReadOnly(AllSelectedExcluded());

            WpfUtil.EnableControls(CanMoveUp(), previousButton);
            WpfUtil.EnableControls(CanMoveDown(), nextButton);
            WpfUtil.EnableControls(HasSelection(), RemoveButton);
            // Add is enabled with no selection or a selection that is all excluded or all
            // included; a mixed selection disables it.
            WpfUtil.EnableControls(GetSelectedItems().Count == 0 || AllSelectedExcluded() || AllSelectedIncluded(), addButton);
            WpfUtil.EnableControls(fieldItems.HasNotIncluded, includeAllButton);

            searchControl.UpdateSearchButton();

            // Hint text is picked after visibility: one message for no selection, another for
            // several, and empty for a single item.
            if (GetSelectedItem() == null)
            {
                selectionHintText.Text = ResourceStrings.ResolveString(548547920);
                return;
            }

            if (GetSelectedItems().Count > 1)
            {
                selectionHintText.Text = ResourceStrings.ResolveString(548547946);
                return;
            }

            selectionHintText.Text = string.Empty;
        }

        private bool CanSearch()
        {
            if (TryRunAction(null))
            {
                PrepareEdit();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rows flagged missing get an image; the array always has one entry, which is null for
        /// other rows.
        /// </summary>
        private ImageSource[] GetCellImages(int index)
        {
            ImageSource image = null;

            if (!CollectionUtil.IsListNullOrEmpty(fieldItems) &&
                NumberUtil.IsBetween(index, 0, fieldItems.Count - 1, true, true) &&
                fieldItems[index].IsMissing)
            {
                image = ResourceLoader.GetImage(ResourceStrings.ResolveString(548664447));
            }

            return new ImageSource[] { image };
        }

        private string GetCellText(int index, int column)
        {
            // Only rows flagged missing get text in this column, a localized resource string;
            // every other row gets an empty string.
            if (!CollectionUtil.IsListNullOrEmpty(fieldItems) &&
                NumberUtil.IsBetween(index, 0, fieldItems.Count - 1, true, true) &&
                fieldItems[index].IsMissing)
            {
                return Localizer.Localize(ResourceStrings.ResolveString(548547850));
            }

            return string.Empty;
        }

        private Brush GetCellBrush(int index)
        {
            // Excluded rows get a brush from the control's resources; null leaves the grid's
            // default.
            if (!CollectionUtil.IsListNullOrEmpty(fieldItems) &&
                NumberUtil.IsBetween(index, 0, fieldItems.Count - 1, true, true) &&
                !fieldItems[index].IsIncluded)
            {
                return (Brush)FindResource(ResourceStrings.ResolveString(548637001));
            }

            return null;
        }

        private void InitializeGrid()
        {
            fieldGrid.SetItemType(typeof(FieldListItem));
            fieldGrid.Columns.Add(new ColumnSpec(ResourceStrings.ResolveString(548548055), ResourceStrings.ResolveString(548625927), 200d));

            // The grid's existing row predicate is kept and chained, so a row change is refused if
            // that predicate or the name check says no, and PrepareEdit runs only once the change
            // is allowed.
            var previousPredicate = fieldGrid.GetRowPredicate();
            fieldGrid.SetRowPredicate(new Func<int, bool>(index =>
            {
                if (previousPredicate != null && !previousPredicate(index))
                {
                    return false;
                }

                if (!TryRunAction(null))
                {
                    return false;
                }

                PrepareEdit();
                return true;
            }));

            // Delegate combination appends OnSelectionChanged after any action the grid already
            // had, so those run first.
            fieldGrid.SetEmptyAction(fieldGrid.GetEmptyAction() + new Action(OnSelectionChanged));
        }

        private void OnSelectionChanged()
        {
            // The view model gets the selected item's field, or null when nothing is selected or
            // the item has no field.
            if (GetSelectedItem() != null && GetSelectedItem().Field != null)
            {
                ViewModel.SetField(GetSelectedItem().Field);
            }
            else
            {
                ViewModel.SetField(null);
            }

            UpdateControls();
        }

        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                RemoveSelected();
                e.Handled = true;
            }
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            // With only excluded rows selected, Add re-includes them instead of creating a new
            // field.
            if (AllSelectedExcluded())
            {
                IncludeSelected();
                return;
            }

            AddField();
        }

        private void OnIncludeAllClick(object sender, RoutedEventArgs e)
        {
            IncludeAll();
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            RemoveSelected();
        }

        private bool HasSelection()
        {
            return fieldGrid.GetSelectedItem() != null;
        }

        private void AddField()
        {
            try
            {
                // The name check runs only when an item is selected; with no selection the new
                // field is added directly.
                if (GetSelectedItem() != null && !TryRunAction(null))
                {
                    return;
                }

                PrepareEdit();

                // The new field's name comes from a resource base name made unique against the
                // names already in the list.
                var item = new FieldListItem(new Field
                {
                    FieldName = ContractsUtil.GetUniqueName(ResourceStrings.ResolveString(548547900), fieldItems.FieldNames, false)
                });

                fieldGrid.UpdateRowState(item, true, true, true, true);
                fieldGrid.FocusGrid();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void IncludeSelected()
        {
            try
            {
                if (!AllSelectedExcluded())
                {
                    return;
                }

                foreach (FieldListItem item in GetSelectedItems())
                {
                    item.IsIncluded = true;
                }

                // Included state lives only on the items, so the grid is re-laid out to refresh
                // italics and brushes, and the buttons are re-evaluated.
                fieldGrid.InvalidateLayout();
                UpdateControls();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void IncludeAll()
        {
            try
            {
                if (!fieldItems.HasNotIncluded)
                {
                    return;
                }

                foreach (FieldListItem item in fieldItems.NotIncludedItems)
                {
                    item.IsIncluded = true;
                }

                fieldGrid.InvalidateLayout();
                UpdateControls();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private void RemoveSelected()
        {
            if (!HasSelection())
            {
                return;
            }

            try
            {
                List<FieldListItem> items = GetSelectedItems();

                // A single selected item is asked about by field name, several by their count.
                string question = items.Count == 1
                    ? string.Format(ResourceStrings.ResolveString(548547780), GetSelectedItem().FieldName)
                    : string.Format(ResourceStrings.ResolveString(548547888), items.Count);

                if (MessageDialogs.ConfirmYesNo(question, this))
                {
                    foreach (FieldListItem item in items)
                    {
                        // Confirmed items are hidden in the grid through UpdateRowVisibility
                        // rather than being taken out of fieldItems.
                        fieldGrid.UpdateRowVisibility(item, false);
                    }
                }

                // The first column stays frozen while any item is still flagged missing.
                fieldGrid.FrozenColumnCount = fieldItems.HasMissing ? 1 : 0;
                fieldGrid.InvalidateLayout();
                UpdateControls();
            }
            catch (Exception ex)
            {
                Global.HandleException(ex, null, null);
            }
        }

        private bool CanMoveUp()
        {
            // Moving up needs a selected index above 0.
            return !CollectionUtil.IsListNullOrEmpty(fieldItems) && fieldGrid.GetSelectedIndex() > 0;
        }

        private bool CanMoveDown()
        {
            // With three items, only indices below 2 can move down.
            return !CollectionUtil.IsListNullOrEmpty(fieldItems) && fieldGrid.GetSelectedIndex() < fieldItems.Count - 1;
        }

        private void SelectPrevious()
        {
            // The move is refused when the name check fails; otherwise pending edits are applied
            // before the neighbouring item is selected.
            if (CanMoveUp() && TryRunAction(null))
            {
                PrepareEdit();
                fieldGrid.SelectItem(fieldItems[fieldGrid.GetSelectedIndex() - 1]);
            }
        }

        private void SelectNext()
        {
            if (CanMoveDown() && TryRunAction(null))
            {
                PrepareEdit();
                fieldGrid.SelectItem(fieldItems[fieldGrid.GetSelectedIndex() + 1]);
            }
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            SelectPrevious();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            SelectNext();
        }

        public FieldListCollection GetFieldItems()
        {
            return fieldItems;
        }

        public void SetFieldItems(FieldListCollection items)
        {
            // The collection is stored first because UpdateControls reads fieldItems; the view
            // model receives only the included fields.
            fieldItems = items;
            fieldGrid.SetItemsSource(fieldItems);
            ViewModel.SetFieldList(fieldItems.IncludedFields);
            UpdateControls();
        }

        private bool AllSelectedExcluded()
        {
            // An empty selection counts as neither all excluded nor all included, whereas LINQ All
            // on an empty list would return true.
            if (GetSelectedItems().Count >= 1)
            {
                return GetSelectedItems().All(item => !item.IsIncluded);
            }

            return false;
        }

        private bool AllSelectedIncluded()
        {
            if (GetSelectedItems().Count >= 1)
            {
                return GetSelectedItems().All(item => item.IsIncluded);
            }

            return false;
        }

        public FieldCollection GetIncludedFields()
        {
            // Returns null until items have been loaded.
            if (fieldItems == null)
            {
                return null;
            }

            return fieldItems.IncludedFields;
        }

        public void LoadFields(FieldCollection fields, Dataset dataset)
        {
            var items = new FieldListCollection(fields);

            // The dataset is compared only when it is given and has at least one field; otherwise
            // items keep the flags they were built with.
            if (dataset != null && dataset.Fields.Length != 0)
            {
                // First pass flags each existing item whose name the dataset cannot find.
                for (int i = 0; i <= items.Count - 1; i++)
                {
                    if (OptionExt.IsNone(dataset.FindField(items[i].FieldName)))
                    {
                        items[i].IsMissing = true;
                    }
                }

                // Second pass appends each dataset field not yet listed as a new item built from
                // its name; fields A and B against a dataset with B and C give A flagged missing,
                // B unchanged and a new C.
                for (int i = 0; i <= dataset.Fields.Length - 1; i++)
                {
                    if (items.FindByFieldName(dataset.Fields[i].Name) == null)
                    {
                        items.Add(new FieldListItem(dataset.Fields[i].Name));
                    }
                }
            }

            // The frozen column count is set before SetFieldItems binds the grid.
            fieldGrid.FrozenColumnCount = items.HasMissing ? 1 : 0;
            SetFieldItems(items);
        }

        public int GetSelectedIndex()
        {
            return fieldGrid.GetSelectedIndex();
        }

        public void SetSelectedIndex(int index)
        {
            fieldGrid.SetSelectedIndex(index);
        }

        public List<FieldListItem> GetSelectedItems()
        {
            // A new list is built on every call, so each call queries the grid again.
            return fieldGrid.GetSelectedItems().Cast<FieldListItem>().ToList();
        }

        public FieldListItem GetSelectedItem()
        {
            return fieldGrid.GetSelectedItem() as FieldListItem;
        }

        public void SelectItem(FieldListItem item)
        {
            fieldGrid.SetSelectedItem(item);
            UpdateControls();
        }

        public string GetColumnWidth()
        {
            return ConfigurationUtil.GridLengthToString(listColumn.Width);
        }

        public void SetColumnWidth(string width)
        {
            // The stored string is parsed by ConfigurationUtil, and the callback assigns the
            // resulting length to the list column.
            ConfigurationUtil.SetGridLengthFromString(width, length => listColumn.Width = length);
        }
    }
}
