using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Controls
{
    /// <summary>
    /// A button that opens its menu below itself when clicked (the run tab parameter and field lists, the parameter
    /// list view): the menu is its ContextMenu, set in the page or made on first use, and ItemsList gives it to the
    /// callers that fill it.
    /// </summary>
    internal class MoreButton : Button
    {
        public ContextMenu ItemsList => ContextMenu ??= new ContextMenu();

        protected override void OnClick()
        {
            base.OnClick();
            ContextMenu menu = ItemsList;
            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }
}
