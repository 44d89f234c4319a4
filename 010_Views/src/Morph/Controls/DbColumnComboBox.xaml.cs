using System.Collections.Generic;
using System.Windows.Media;
using Morph.CSContracts.Database;

namespace Morph.Controls
{
    // Drop-down used to select one or more database columns.
    //
    internal class DbColumnComboBox : FilterableDropDown<DbColumn>
    {
        private readonly DbColumnComparer _comparer = new();

        // -- ctor --
        //
        public DbColumnComboBox()
        {
            SetItemHeader(ResourceStrings.ResolveString(548613903));
            SetItemProperty(ResourceStrings.ResolveString(548613150));
            SetGroupHeader(ResourceStrings.ResolveString(548613527));
            SetGroupProperty(ResourceStrings.ResolveString(548570419));
            SetSelectedProperty(ResourceStrings.ResolveString(548570402));
            SetHeaderText(ResourceStrings.ResolveString(548613527));
            SetIsMultiSelect(true);
        }

        // -- Functions --

        public void Initialize(List<DbColumn> items, string selectedItem = null)
        {
            if (string.IsNullOrEmpty(selectedItem))
            {
                // With no selected name, no item is preselected; otherwise a new column carrying
                // only that name stands for the selection.
                SetItems(items, null, _comparer, false, 1);
            }
            else
            {
                // Which existing column this matches depends on how the base class uses the
                // comparer.
                SetItems(items, new DbColumn(selectedItem), _comparer, false, 1);
            }
        }

        // Overrides base callback used to get the images for the specified item.
        //
        // Returns the Warning image for the current item,
        // otherwise the image of the column's data type.
        //
        protected override ImageSource[] GetImageCallback(int itemIndex)
        {
            var item = (DbColumn)GetGridItems()[itemIndex];

            // The current item shows the warning image in place of its data type image; it is
            // compared by reference.
            return (item != GetCurrentItem()) ?
                [Global.GetDbColumnTypeImage(item.DataType)] :
                [Global.WarningImageSource];
        }

        // -- Base override: return tool tip for the database image --
        //
        protected override string GetImageToolTipCallback(int itemIndex, int imageIndex)
        {
            var toolTip = base.GetImageToolTipCallback(itemIndex, imageIndex);
            // A base tooltip takes priority; otherwise the column's native type name is shown.
            return (!string.IsNullOrEmpty(toolTip)) ? toolTip : ((DbColumn)GetGridItems()[itemIndex]).NativeType;
        }
    }
}
