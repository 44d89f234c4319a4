/*
 * Wraps a Windows Forms NotifyIcon and its classic ContextMenu so callers can show a tray icon,
 * add menu items and enable or disable them by their text, change the icon and tooltip, and raise
 * warning or information balloons. The constructor wires the caller's callbacks to the mouse-down
 * and menu-popup events, later calls act on that same icon and menu, and Dispose hides and
 * releases both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Morph.CSContracts
{
    public class TrayIcon : IDisposable
    {
        NotifyIcon ni;
        ContextMenu cm;

        public TrayIcon(Icon icon, string text, Action clickCallback, Action menuOpeningCallback)
        {
            this.cm = new ContextMenu();
            // The callback runs each time the menu is about to open, so items can be updated, for
            // example through EnableMenuItem, just before they are shown.
            this.cm.Popup += (sender, e) => menuOpeningCallback();
            this.ni = new NotifyIcon
            {
                Icon = icon,
                Text = text,
                Visible = true,
                ContextMenu = cm,
            };

            // MouseDown fires for any button, so a right-click that opens the menu also invokes
            // clickCallback.
            this.ni.MouseDown += (sender, e) => clickCallback();

        }

        public void AddMenu(string text, Action clickCallback)
        {
            var item = cm.MenuItems.Add(text);
            item.Click += (sender, e) => clickCallback();
        }

        public void AddMenuSeparator()
        {
            // In the classic menu API a caption of a single hyphen is drawn as a separator line.
            this.cm.MenuItems.Add("-");
        }

        /// <summary>
        /// Only top-level items are searched; the first exact, case-sensitive text match wins, and
        /// null means no match.
        /// </summary>
        System.Windows.Forms.MenuItem FindMenuItem(Menu.MenuItemCollection items, string text)
        {
            // Search for the string in the Items collection.
            for (int i = 0; i < items.Count; i++)
                if (items[i].Text == text)
                    return items[i];

            // Return null if we didn't find the string.
            return null;
        }

        public void EnableMenuItem(string text, bool isEnabled)
        {
            // Text that matches no item is ignored silently.
            var item = FindMenuItem(cm.MenuItems, text);
            if (item != null)
            {
                item.Enabled = isEnabled;
            }
        }

        public void SetIcon(Icon icon)
        {
            this.ni.Icon = icon;
        }

        public void SetText(string text)
        {
            this.ni.Text = text;
        }

        public void ShowWarning(string text, string title)
        {
            // Don't make any work
            if (string.IsNullOrEmpty(text))
                return;

            // Don't show any work
            if (this.ni.BalloonTipText == text && this.ni.BalloonTipIcon == ToolTipIcon.Warning)
                return;

            this.ni.BalloonTipTitle = title;
            this.ni.BalloonTipText = text;
            this.ni.BalloonTipIcon = ToolTipIcon.Warning;
            // 100 is the display timeout in milliseconds passed to NotifyIcon.
            this.ni.ShowBalloonTip(100);
        }

        public void ShowInformation(string text, string title)
        {
            // Don't make any work
            if (string.IsNullOrEmpty(text))
                return;

            // Don't show any work
            if (this.ni.BalloonTipText == text && this.ni.BalloonTipIcon == ToolTipIcon.Info)
                return;

            this.ni.BalloonTipTitle = title;
            this.ni.BalloonTipText = text;
            this.ni.BalloonTipIcon = ToolTipIcon.Info;
            this.ni.ShowBalloonTip(100);
        }

        public void Dispose()
        {

            // Hiding first takes the icon out of the tray before the NotifyIcon is released, and
            // the menu it referenced is disposed last.
            this.ni.Visible = false;
            this.ni.Dispose();
            this.cm.Dispose();
        }
    }
}
