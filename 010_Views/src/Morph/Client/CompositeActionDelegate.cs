/*
 * Shows a context menu under a given element when the action opens. When that menu closes, the
 * action is closed as well, so its open state follows the menu.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Morph.Client
{
    internal sealed class CompositeActionDelegate : ActionDelegate
    {
        private ContextMenu _contextMenu;

        public CompositeActionDelegate()
        {
            // Assigned through the property so that the default menu also gets the Closed handler.
            ContextMenu = new ContextMenu();
        }

        protected override bool IsOpenCore()
        {
            return _contextMenu != null && _contextMenu.IsOpen;
        }

        protected override void OpenCore(UIElement e)
        {
            // If the menu is already open, the call is ignored and its current target and
            // placement are kept.
            if (_contextMenu != null && !_contextMenu.IsOpen)
            {
                _contextMenu.PlacementTarget = e;
                _contextMenu.Placement = PlacementMode.Bottom;
                _contextMenu.IsOpen = true;
            }
            
        }

        public ContextMenu ContextMenu
        {
            get { return _contextMenu; }

            set
            {
                _contextMenu = value;
                // Hooking Closed means that a menu dismissed by the user also calls Close on this
                // delegate.
                _contextMenu.Closed += ContextMenu_Closed;
            }
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
