/*
 * Places an icon in the Windows notification area through WinForms NotifyIcon and attaches a
 * context menu, forwarding clicks and menu opening to caller-supplied callbacks. Menu items are
 * added in call order and later found by their text. Warning and information balloons pop up from
 * the icon. Dispose hides the icon and releases both it and the menu.
 */
namespace Morph.Wpf.Common.Services
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class TrayIcon : IDisposable
    {
        private NotifyIcon mTrayIcon;
        private ContextMenuStrip mMenu;

        public TrayIcon(Icon icon, string text, System.Action clickCallback, System.Action menuOpeningCallback)
        {
            mMenu = new ContextMenuStrip();
            mMenu.Opening += (s, e) => menuOpeningCallback();

            mTrayIcon = new NotifyIcon()
            {
                Icon = icon,
                Text = text,
                Visible = true,
                ContextMenuStrip = mMenu
            };
            // MouseDown fires for any mouse button, so a right click runs clickCallback and also
            // opens the menu.
            mTrayIcon.MouseDown += (s, e) => clickCallback();
        }

        public void AddMenu(string text, System.Action clickCallback)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(text);
            menuItem.Click += (s, e) => clickCallback();
            mMenu.Items.Add(menuItem);
        }

        public void AddMenuSeparator()
        {
            mMenu.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Only top-level items are searched, and the first item with matching text wins; an
        /// unknown text is ignored.
        /// </summary>
        public void EnableMenuItem(string text, bool isEnabled)
        {
            ToolStripMenuItem? tr = FindMenuItem(mMenu.Items, text);

            if (tr is not null)
            {
                tr.Enabled = isEnabled;
            }
        }

        public void SetIcon(Icon icon)
        {
            mTrayIcon.Icon = icon;
        }

        public void SetText(string text)
        {
            mTrayIcon.Text = text;
        }

        public void ShowWarning(string text, string title)
        {
            if (String.IsNullOrEmpty(text)) return;
            // A balloon with the same text and icon as the last one is skipped, so an identical
            // message stays suppressed until a different text or icon has been shown.
            if (mTrayIcon.BalloonTipText == text && mTrayIcon.BalloonTipIcon == ToolTipIcon.Warning) return;

            mTrayIcon.BalloonTipTitle = title;
            mTrayIcon.BalloonTipText = text;
            mTrayIcon.BalloonTipIcon = ToolTipIcon.Warning;
            mTrayIcon.ShowBalloonTip(100);
        }

        public void ShowInformation(string text, string title)
        {
            if (String.IsNullOrEmpty(text)) return;
            if (mTrayIcon.BalloonTipText == text && mTrayIcon.BalloonTipIcon == ToolTipIcon.Info) return;
            mTrayIcon.BalloonTipTitle = title;
            mTrayIcon.BalloonTipText = text;
            mTrayIcon.BalloonTipIcon = ToolTipIcon.Info;
            mTrayIcon.ShowBalloonTip(100);
        }

        public void Dispose()
        {
            // Hiding first removes the icon from the notification area before it is released.
            mTrayIcon.Visible = false;
            mTrayIcon.Dispose();
            mMenu.Dispose();
        }

        private ToolStripMenuItem? FindMenuItem(ToolStripItemCollection lst, string text)
        {
            foreach (ToolStripItem o in lst)
            {
                if (o is ToolStripMenuItem menu && menu.Text == text)
                {
                    return menu;
                }
            }

            return null;
        }
    }
}
