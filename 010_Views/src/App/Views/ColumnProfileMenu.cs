/*
 * Builds a column menu with two null-related filter items whose headers show the column's null
 * count; BuildMenu creates the items, and RefreshNullCounts later relabels them with each new
 * count.
 */
namespace App.Views
{
    using Morph.FSContracts;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class ColumnProfileMenu : ColumnMenuBase
    {
        private MenuItem nullsOnlyItem;
        private MenuItem excludeNullsItem;

        public ColumnProfileMenu()
        {
            // In design mode the constructor returns before any string or icon lookup.
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode())
            {
                return;
            }

            SetTitle(StringLookup.GetString(-1811261554));
            SetDescription(StringLookup.GetString(-1811261566));
            SetIcon(ColumnMenuDefaults.GetIcon());
        }

        protected override void RefreshNullCounts(ColumnProfile e)
        {
            // This relies on BuildMenu having run first, since both item fields are only assigned
            // there.
            SetCount(e.NullCount);
            nullsOnlyItem.Header = FormatHeader(StringLookup.GetString(-1811261525), e.NullCount);
            excludeNullsItem.Header = FormatHeader(StringLookup.GetString(-1811261503), e.NullCount);
        }

        protected override void BuildMenu(ContextMenu e)
        {
            // Both items call ApplyFilter with identical flags except the last argument, which is
            // false here and true in OnExcludeNullsClick.
            nullsOnlyItem = ControlFactory.CreateMenuItem(StringLookup.GetString(-1811261525), (v, s) => ColumnFilterService.ApplyFilter(ColumnName, false, false, false, false, true, false), null, null);
            excludeNullsItem = ControlFactory.CreateMenuItem(StringLookup.GetString(-1811261503), OnExcludeNullsClick, null, null);
            e.Items.Add(nullsOnlyItem);
            e.Items.Add(excludeNullsItem);
        }

        private void OnExcludeNullsClick(object e, RoutedEventArgs s)
        {
            ColumnFilterService.ApplyFilter(ColumnName, false, false, false, false, true, true);
        }
    }
}
