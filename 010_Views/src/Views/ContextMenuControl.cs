/*
 * Uses a WPF ContextMenu as the drop-down of a button-style control. Opening raises a cancellable
 * notification first and then shows the menu below this control. The menu's own Closed event is
 * passed on as this control's closed notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views
{
    internal class ContextMenuControl : ContextMenuButton
    {
        private ContextMenu _menu;

        #region Constructor

        public ContextMenuControl()
        {
            Menu = new ContextMenu();
        }
        #endregion

        #region Properties

        public ContextMenu Menu
        {
            get { return _menu; }
            set
            {
                // The handler is removed from a replaced menu, so only the current menu raises
                // MenuClosed through this control; a null value clears the menu.
                if (_menu != null) _menu.Closed -= OnContextMenuClosed;
                _menu = value;
                if (_menu != null) _menu.Closed += OnContextMenuClosed;
            }
        }
        #endregion

        #region Overrides

        public override void OpenMenu()
        {
            if (_menu != null && !_menu.IsOpen)
            {
                // Handlers of the opening notification can set Cancel to keep the menu shut, and
                // nothing about the menu is changed then.
                var args = new CancelEventArgs();
                RaiseMenuOpening(args);
                if (args.Cancel)
                    return;

                // Placement is set again on every open, so the menu sits under this control and
                // not at the mouse position.
                _menu.PlacementTarget = this;
                _menu.Placement = PlacementMode.Bottom;
                _menu.IsOpen = true;
            }
        }

        public override void CloseMenu()
        {
            // Closing a menu that is already closed, or that is null, does nothing.
            if (_menu != null && _menu.IsOpen)
                _menu.IsOpen = false;
        }
        #endregion

        private void OnContextMenuClosed(object sender, EventArgs e)
        {
            RaiseMenuClosed();
        }
    }
}
