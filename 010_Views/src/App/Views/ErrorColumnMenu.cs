/*
 * Adds a column menu for error counts: the constructor sets title, description and accent brush,
 * BuildContextMenu creates two items that filter on ColumnName, and UpdateMenuHeaders puts the
 * profile's ErrorCount on the menu and both items.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace App.Views
{
    internal sealed class ErrorColumnMenu : ColumnMenuBase
    {
        System.Windows.Controls.MenuItem errorsItem;
        System.Windows.Controls.MenuItem errorsAltItem;
        public ErrorColumnMenu()
        {
            // In design mode the constructor returns before any resource lookup, so title,
            // description and brush stay unset.
            if(Morph.CSContracts.Util.WpfUtil.IsDesignMode()) return;

            SetTitle(StringResources.GetString(1620377155));

            SetDescription(StringResources.GetString(1620414215));
            SetAccentBrush(ColumnProfilePanel.GetErrorBrush());
        }
        protected override void UpdateMenuHeaders(Morph.FSContracts.ColumnProfile e)
        {
            // The item fields are assigned only in BuildContextMenu, so it must run first or these
            // lines hit null.
            SetCount(e.ErrorCount);
            errorsItem.Header= FormatCountHeader(StringResources.GetString(1620414261), e.ErrorCount);
            errorsAltItem.Header= FormatCountHeader(StringResources.GetString(1620412629), e.ErrorCount);

        }
        protected override void BuildContextMenu(System.Windows.Controls.ContextMenu e)
        {
            errorsItem=ScrollHostFactory.CreateMenuItem(StringResources.GetString(1620414261), OnErrorsItemClick, null, null);
            // Same filter call as OnErrorsItemClick except the last argument is true instead of
            // false.
            errorsAltItem=ScrollHostFactory.CreateMenuItem(StringResources.GetString(1620412629), (v, s) => {
                ColumnFilterService.ApplyFilter(ColumnName, false, false, false, true, false, true);
            }, null, null);

            e.Items.Add(errorsItem);
            e.Items.Add(errorsAltItem);

        }

        void OnErrorsItemClick(object v, System.Windows.RoutedEventArgs s)
        {
            ColumnFilterService.ApplyFilter(ColumnName,false, false, false, true, false, false);
        }
    }
}
