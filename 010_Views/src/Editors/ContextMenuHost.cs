using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Extensions;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class ContextMenuHost : MenuButtonBase
    {
        private ContextMenu ContextMenu;

        public ContextMenuHost()
        {
         SetContextMenu(new ContextMenu());
        }
        protected override bool IsMenuOpen()
        {
         // A null menu counts as closed.
         return (ContextMenu != null && ContextMenu.IsOpen);
        }

        protected override void OpenMenuAt(System.Windows.UIElement parent)
        {
         // An already open menu is left untouched, so a repeated click does not reopen it or move
         // it.
         if (ContextMenu==null || ContextMenu.IsOpen) return;
         ContextMenu.PlacementTarget = parent;
         // Open the menu below the potentially clicked element (button)
         ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
         ContextMenu.IsOpen = true;
        }

        public ContextMenu GetContextMenu()
        {
            return this.ContextMenu;
        }

        public void SetContextMenu(ContextMenu undoContextMenu)
        {
            // A replaced menu loses its Closed handler, so only the current menu reports
            // MenuClosed; a null value clears the menu.
            if (this.ContextMenu != null) this.ContextMenu.Closed -= OnContextMenuClosed;
            this.ContextMenu = undoContextMenu;
            if (this.ContextMenu != null) this.ContextMenu.Closed += OnContextMenuClosed;
        }

        private void OnContextMenuClosed(object v, RoutedEventArgs s)
        {
            MenuClosed();
        }
}
}
