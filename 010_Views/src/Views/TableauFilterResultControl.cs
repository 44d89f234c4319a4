/*
 * Edits the filter list of the current asset result. LoadFilters copies the asset's filters into
 * an ObservableCollection bound as FilterList's ItemsSource, and the add and remove buttons change
 * only that collection. SaveFilters first has each row's TableauFilterEditor write its entered
 * values into its filter object, then stores a list copy of the collection back on the asset.
 * Validate checks each editor and then the filter names, mapping a failing name back to its
 * editor. Each editor is located per filter through WpfUtil.FindItemControl using one fixed name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class TableauFilterResultControl : CatalogResultControl
    {
        public TableauFilterResultControl()
        {
            this.InitializeComponent();
        }

        public TableauAssetResult CurrentAsset()
        {
            // Null when the base result is not a TableauAssetResult; LoadFilters and SaveFilters
            // then do nothing.
            return base.GetResult() as TableauAssetResult;
        }

        public override string ContentKey()
        {
            return ResourceStrings.ResolveString(548550343);
        }

        public override void LoadFilters()
        {
            if (this.CurrentAsset() == null)
            {
                return;
            }
            // Works on a copy, so the asset's own list stays unchanged until SaveFilters.
            this.SetFilters(new ObservableCollection<TableauAssetFilter>(this.CurrentAsset().Filters));
        }

        public override void SaveFilters()
        {
            if (this.CurrentAsset() == null)
            {
                return;
            }
            foreach (TableauAssetFilter filter in this.GetFilters())
            {
                TableauFilterEditor editor = WpfUtil.FindItemControl<TableauFilterEditor>(this.FilterList, filter, ResourceStrings.ResolveString(548643059), true);
                // A filter with no editor found keeps its existing values and is still saved.
                if (editor != null)
                {
                    editor.ApplyToFilter();
                }
            }
            // ToList gives the asset a new list, independent of the collection bound to the view.
            this.CurrentAsset().Filters = this.GetFilters().ToList<TableauAssetFilter>();
        }

        public override bool Validate(Action b = null)
        {
            foreach (TableauAssetFilter filter in this.GetFilters())
            {
                TableauFilterEditor editor = WpfUtil.FindItemControl<TableauFilterEditor>(this.FilterList, filter, ResourceStrings.ResolveString(548643059), true);
                // Stops at the first editor that fails and passes the callback through unchanged.
                if (editor != null && !editor.Validate(b))
                {
                    return false;
                }
            }
            // Names come only from editors that were found; the lookup returns the first editor
            // with the given name, or null, so the failure can point at a control.
            return ValidationHelper.ValidateNames(this.GetFilterNames(), new Func<string, Control>((string t) =>
            {
                foreach (TableauAssetFilter filter in this.GetFilters())
                {
                    TableauFilterEditor ctrl = WpfUtil.FindItemControl<TableauFilterEditor>(this.FilterList, filter, ResourceStrings.ResolveString(548643059), true);
                    if (ctrl?.GetName() == t)
                    {
                        return ctrl;
                    }
                }
                return null;
            }), ResourceStrings.ResolveString(548550378), ResourceStrings.ResolveString(548550302), null);
        }

        private List<string> GetFilterNames()
        {
            List<string> list = new List<string>();
            foreach (TableauAssetFilter filter in this.GetFilters())
            {
                TableauFilterEditor ctrl = WpfUtil.FindItemControl<TableauFilterEditor>(this.FilterList, filter, ResourceStrings.ResolveString(548643059), true);
                if (ctrl != null)
                {
                    list.Add(ctrl.GetName());
                }
            }
            return list;
        }

        private void AddIsFilter_Click(object b, RoutedEventArgs d)
        {
            // The ObservableCollection notifies FilterList, so the new row appears without
            // rebinding.
            this.GetFilters().Add(new TableauAssetFilter(TableauFilterTypeHint.IS));
            this.UpdateVisibility();
        }

        private void AddIsLikeFilter_Click(object b, RoutedEventArgs d)
        {
            this.GetFilters().Add(new TableauAssetFilter(TableauFilterTypeHint.IS_LIKE));
            this.UpdateVisibility();
        }

        private void AddBetweenFilter_Click(object b, RoutedEventArgs d)
        {
            this.GetFilters().Add(new TableauAssetFilter(TableauFilterTypeHint.BETWEEN));
            this.UpdateVisibility();
        }

        private void RemoveFilter_Click(object b, RoutedEventArgs d)
        {
            // The button's Tag holds the filter of its row.
            TableauAssetFilter item = (TableauAssetFilter)((ImageButton)b).Tag;
            this.GetFilters().Remove(item);
            this.UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(!this.HasFilters(), new UIElement[]
            {
                this.EmptyText
            });
            WpfUtil.SetVisibility(this.HasFilters(), new UIElement[]
            {
                this.FilterList
            });
        }

        private bool HasFilters()
        {
            // Also covers ItemsSource still being null before any filters are set.
            return !CollectionUtil.IsListNullOrEmpty(this.GetFilters());
        }

        public ObservableCollection<TableauAssetFilter> GetFilters()
        {
            // The cast throws if ItemsSource holds any other collection type.
            return (ObservableCollection<TableauAssetFilter>)this.FilterList.ItemsSource;
        }

        public void SetFilters(ObservableCollection<TableauAssetFilter> b)
        {
            // Clearing first makes FilterList rebind even when the same collection instance is
            // passed in again.
            this.FilterList.ItemsSource = null;
            this.FilterList.ItemsSource = b;
            this.UpdateVisibility();
        }
    }
}
