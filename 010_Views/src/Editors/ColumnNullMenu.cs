/*
 * Context menu for a column profile's null values: it shows the null count, and its two items add
 * a filter on the column that keeps or removes nulls. BuildContextMenu creates the items, and
 * UpdateFromProfile later rewrites their headers with the current count, so the items must exist
 * before a profile arrives.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Editors
{
    internal sealed class ColumnNullMenu : ColumnProfileMenuBase
    {
        private MenuItem keepNullsItem;
        private MenuItem removeNullsItem;

        public ColumnNullMenu()
        {
            // In the designer the constructor stops here, before any string-table lookup or brush
            // setup.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            SetTitle(StringTable.Get(1647240129));
            SetDescription(StringTable.Get(1647240157));
            SetBrush(ColumnProfileView.GetNullBrush());
        }

        protected override void UpdateFromProfile(ColumnProfile profile)
        {
            SetCount(profile.NullCount);
            keepNullsItem.Header = FormatHeader(StringTable.Get(1647240164), profile.NullCount);
            removeNullsItem.Header = FormatHeader(StringTable.Get(1647240222), profile.NullCount);
        }

        protected override void BuildContextMenu(ContextMenu menu)
        {
            keepNullsItem = ControlFactory.CreateMenuItem(StringTable.Get(1647240164), OnKeepNullsClick, null, null);
            removeNullsItem = ControlFactory.CreateMenuItem(StringTable.Get(1647240222), OnRemoveNullsClick, null, null);
            menu.Items.Add(keepNullsItem);
            menu.Items.Add(removeNullsItem);
        }

        private void OnKeepNullsClick(object sender, RoutedEventArgs e)
        {
            // The two handlers pass identical arguments apart from the last flag, which is false
            // here and true in the remove handler.
            Dialogs.AddFilter(ColumnName, false, false, false, false, true, false);
        }

        private void OnRemoveNullsClick(object sender, RoutedEventArgs e)
        {
            Dialogs.AddFilter(ColumnName, false, false, false, false, true, true);
        }
    }
}
