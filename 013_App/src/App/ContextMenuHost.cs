/*
 * A toggle button that shows a context menu below itself while checked and closes it when
 * unchecked. Checking first raises Opening, so a subscriber can cancel the menu before it appears.
 * When the menu closes for any reason, its Closed event calls UncheckIfNotMouseOver from the base
 * class. The Menu setter moves that Closed subscription from the old menu to the new one.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace App
{
    internal sealed class ContextMenuHost : IconToggleButton
    {
        private ContextMenu contextMenu;

        public ContextMenuHost()
        {
            // Assigning through the Menu property rather than the field attaches the Closed
            // handler to the initial menu.
            Menu = new ContextMenu();
        }

        private void OnClosed(object sender, System.EventArgs e)
        {
            UncheckIfNotMouseOver();
        }

        public override void OnCheckedCore()
        {
            // The menu is opened only if it exists and is not already open, so a repeated check
            // does not raise Opening again.
            if (contextMenu != null && !contextMenu.IsOpen)
            {
                var args = new CancelEventArgs();
                OnOpening(args);
                if (args.Cancel)
                {
                    return;
                }
                // Target and placement are set on every open, so a menu assigned later still
                // appears directly below this button.
                contextMenu.PlacementTarget = this;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;
            }
        }

        public override void OnUncheckedCore()
        {
            // Unchecking with no menu, or with a menu already closed, does nothing.
            if (contextMenu != null && contextMenu.IsOpen)
            {
                contextMenu.IsOpen = false;
            }
        }
        /// <summary>
        /// Raised before the menu opens; a subscriber that sets Cancel keeps it closed.
        /// </summary>
        public event CancelEventHandler Opening;

        private void OnOpening(CancelEventArgs e)
        {
            Opening?.Invoke(this, e);
        }

        public ContextMenu Menu
        {
            get { return contextMenu; }
            // A null value clears the menu; a replaced menu loses its Closed subscription to this
            // host.
            set
            {
                if (contextMenu != null) contextMenu.Closed -= OnClosed;
                contextMenu = value;
                if (contextMenu != null) contextMenu.Closed += OnClosed;
            }
        }
    }
}
