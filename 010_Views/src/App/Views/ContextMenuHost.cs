using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Views
{
    /// <summary>
    /// Base for basestats, labels, and words panels
    /// </summary>
    sealed class ContextMenuHost : CommandButton
    {
        /// <summary>
        /// context menu used for this control
        /// </summary>
        ContextMenu _cm;

        public ContextMenuHost()
        {
            // The constructor installs a menu so that _cm is non-null from the start.
            SetContextMenu(new ContextMenu());
        }

        /// <summary>
        /// Is their a context menu already being shown by this control? If so, close it and don't show it
        /// </summary>
        protected override bool IsContextMenuShowing()
        {
            // Returns false when no menu is set.
            return _cm != null ? _cm.IsOpen : false;
        }

        /// <summary>
        /// Shows the context memu for this control
        /// </summary>
        protected override void OpenContextMenu(UIElement fe)
        {
            // Does nothing if the menu is already open, so a second request doesn't reopen it.
            // Otherwise the menu opens below fe.
            if (_cm != null && !_cm.IsOpen)
            {
                _cm.PlacementTarget = fe;
                _cm.Placement = PlacementMode.Bottom;
                _cm.IsOpen = true;
            }
        }

        /// <summary>
        /// Gets the context menu for this control
        /// </summary>
        public ContextMenu GetContextMenu() => _cm;
        /// <summary>
        /// Sets context menu for this control
        /// </summary>
        /// <param name="e"></param>
        public void SetContextMenu(ContextMenu e)
        {
            // A null e clears the menu; a replaced menu loses its Closed subscription.
            if (_cm != null) _cm.Closed -= ContextMenu_Closed;
            _cm = e;
            if (_cm != null) _cm.Closed += ContextMenu_Closed;
        }

        /// <summary>
        /// When the menu closes, the panel's error state is refreshed.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e) => SetPanelErrorState();
    }
}
