/*
 * Adds two context-menu entries to a column header, each calling ColumnSortService.ModifyColumn
 * for this header's ColumnName, and rewrites their captions using the profile's TextCount.
 * BuildMenuItems must run before UpdateHeaders, because UpdateHeaders writes to the menu items it
 * creates.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph;

namespace Editors
{
    internal sealed class ColumnHeaderCustomization : ColumnHeaderBase
    {
        private MenuItem hideTheseColumns;
        private MenuItem hideOtherColumns;

        public ColumnHeaderCustomization()
        {
            // In the designer the constructor returns early, so no style key, icon key or menu
            // builder is set.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }

            SetStyleKey(ResourceLookup.GetString(167739965));
            SetIconKey(ResourceLookup.GetString(167761328));
            SetMenuBuilder(ColumnMenuBuilder.Create());
        }

        protected override void UpdateHeaders(ColumnProfile e)
        {
            SetPivotTextTemplate(e.TextCount);

            // Both fields are null until BuildMenuItems has run, so calling this first would
            // throw.
            hideTheseColumns.Header = FormatHeader(ResourceLookup.GetString(167761319), e.TextCount);
            hideOtherColumns.Header = FormatHeader(ResourceLookup.GetString(167761402), e.TextCount);
        }

        protected override void BuildMenuItems(ContextMenu e)
        {
            hideTheseColumns = ControlFactory.CreateMenuItem(ResourceLookup.GetString(167761319), HideTheseColumnsClick, null, null);
            hideOtherColumns = ControlFactory.CreateMenuItem(ResourceLookup.GetString(167761402), HideOtherColumnsClick, null, null);
            e.Items.Add(hideTheseColumns);
            e.Items.Add(hideOtherColumns);
        }

        private void HideTheseColumnsClick(object sender, RoutedEventArgs e)
        {
            ColumnSortService.ModifyColumn(ColumnName, true, false, false, false, false, false);
        }

        private void HideOtherColumnsClick(object sender, RoutedEventArgs e)
        {
            // Same call as HideTheseColumnsClick except that the last argument is true.
            ColumnSortService.ModifyColumn(ColumnName, true, false, false, false, false, true);
        }
    }
}
