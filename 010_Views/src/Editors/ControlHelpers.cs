using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Helpers for the controls an items control generates for its items.
    /// </summary>
    internal static class ControlHelpers
    {
        /// <summary>
        /// Finds the control named <paramref name="controlName"/> in the row that <paramref name="itemsControl"/> shows
        /// for <paramref name="item"/> and moves the focus to it, as the input the user is required to fix; null when
        /// the row is not shown.
        /// </summary>
        public static Control GetRequiredItem(ItemsControl itemsControl, object item, string controlName)
        {
            var control = WpfUtil.FindItemControl(itemsControl, item, controlName, true);
            control?.Focus();
            return control;
        }
    }
}
