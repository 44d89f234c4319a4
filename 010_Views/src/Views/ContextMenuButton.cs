using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// A button that drops down a menu when clicked. The subclass owns the menu: it opens and
    /// closes it, asks MenuOpening first (a handler can cancel) and reports MenuClosed.
    /// </summary>
    internal abstract class ContextMenuButton : Button
    {
        public event CancelEventHandler MenuOpening;

        public event EventHandler MenuClosed;

        public abstract void OpenMenu();

        public abstract void CloseMenu();

        protected override void OnClick()
        {
            base.OnClick();
            OpenMenu();
        }

        protected void RaiseMenuOpening(CancelEventArgs e)
        {
            MenuOpening?.Invoke(this, e);
        }

        protected void RaiseMenuClosed()
        {
            MenuClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
