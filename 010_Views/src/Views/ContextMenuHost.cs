/*
 * Hosts a context menu as the drop-down of a split button. The base class calls ShowDropDown to
 * open the menu below a target, and calls IsLeaveSuppressed, which returns true while the menu is
 * open. Closing the menu calls RefreshIdleStyle.
 */
using Morph.CSContracts.DataConnectors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    internal sealed class ContextMenuHost :
        SplitButtonBase
    {
        private ContextMenu menu;

        public ContextMenuHost()
        {
            // The empty menu is installed through SetMenu, so the Closed hook is attached from
            // construction onward.
            SetMenu(new System.Windows.Controls.ContextMenu());
        }
        protected override bool IsLeaveSuppressed()
        {
            return menu != null && menu.IsOpen;
        }
        protected override void ShowDropDown(System.Windows.UIElement target)
        {
            // A request while the menu is already open is ignored, so its placement target is not
            // changed mid-display.
            if (menu != null && !menu.IsOpen)
            {
                menu.PlacementTarget = target;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.IsOpen = true;
            }
        }
        public ContextMenu GetMenu()
        {
            return menu;
        }

        /// <summary>
        /// The Closed hook restores the idle look; a null menu clears the menu, and a replaced menu
        /// loses its subscription.
        /// </summary>
        public void SetMenu(ContextMenu contextMenu)
        {
            if (menu != null) menu.Closed -= OnMenuClosed;
            menu = contextMenu;
            if (menu != null) menu.Closed += OnMenuClosed;
        }

        private void OnMenuClosed(object sender, System.Windows.RoutedEventArgs args)
        {
            RefreshIdleStyle();
        }
    }
}
