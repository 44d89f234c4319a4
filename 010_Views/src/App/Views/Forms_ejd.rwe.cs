/*
 * Adds two menu items to a column profile button that apply a specialized display format to the
 * button's column. Both items call ColumnFilterService.ApplySpecializedFormat with the same
 * arguments except the last flag: the default item passes false and the none item passes true. The
 * menu items are created in BuildItems, which must run before UpdateMenuHeaders, since that method
 * writes to their headers.
 */
namespace App.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Engine;
    using Morph.FSContracts;

    internal sealed class TextFormatProfileButton : ColumnProfileMenuButton
    {
        private MenuItem defaultFormatItem;

        private MenuItem noFormatItem;

        public TextFormatProfileButton()
        {
            // In design mode the icon, header key and brush are not set.
            if (WpfUtil.IsDesignMode())
            {
                return;
            }
            base.SetIcon("color_strings.png");
            base.SetHeaderKey("#context_menu_header_specialized_display_format");
            base.SetTextBrush(ColumnProfilePanel.GetTextBrush());
        }

        protected override void UpdateMenuHeaders(ColumnProfile e)
        {
            // Both headers and the count use the profile's TextCount, so they show the same
            // number.
            base.SetCount(e.TextCount);
            this.defaultFormatItem.Header = base.FormatHeader("#context_menu_header_specialized_display_format_default", e.TextCount);
            this.noFormatItem.Header = base.FormatHeader("#context_menu_header_specialized_display_format_none", e.TextCount);
        }

        protected override void BuildItems(ContextMenu e)
        {
            this.defaultFormatItem = ControlFactory.CreateMenuItem("#context_menu_header_specialized_display_format_default", new RoutedEventHandler(this.OnDefaultFormatClick), null, null);
            this.noFormatItem = ControlFactory.CreateMenuItem("#context_menu_header_specialized_display_format_none", delegate (object sender, RoutedEventArgs args)
   {
       ColumnFilterService.ApplySpecializedFormat(this.ColumnName, true, false, false, false, false, true);
   }, null, null);
            e.Items.Add(this.defaultFormatItem);
            e.Items.Add(this.noFormatItem);
        }

        private void OnDefaultFormatClick(object e, RoutedEventArgs s)
        {
            ColumnFilterService.ApplySpecializedFormat(this.ColumnName, true, false, false, false, false, false);
        }
    }
}
