using System.Collections;
using System.Windows;

namespace Views
{
    /// <summary>
    /// The list picker the board selector opens (BoardSelectorField), under the name it calls: the desktop's list picker
    /// SelectFromItemsWindow, titled with the caption, the given item selected first; the built picker shows no prompt
    /// line.
    /// </summary>
    internal static class DataDialog
    {
        public static bool ShowPicker(IEnumerable items, ref object selected, string caption, string prompt, Window owner)
        {
            return SelectFromItemsWindow.ShowPicker(items, ref selected, null, caption, owner);
        }
    }
}
