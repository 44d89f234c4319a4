/*
 * Keeps one shared popup window that switches between a list view of work items and a progress
 * view, with a header whose title, icon and buttons follow the current mode. GetInstance creates
 * the window on first use with whatever owner SetOwner stored, so the owner must be set before
 * then. IsCursorInside lets callers test whether the mouse is over the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class OverlayWindow : Window
    {
        /// <summary>
        /// True while the progress pane is shown; the drop-down button uses it to toggle modes.
        /// </summary>
        private bool _isHostExpanded;
        /// <summary>
        /// Created by GetInstance on first use and then reused.
        /// </summary>
        private static OverlayWindow _instance;
        /// <summary>
        /// Read only when the instance is first created; setting it afterwards does not change the
        /// existing window's owner.
        /// </summary>
        private static Window _owner;

        public OverlayWindow()
        {
            InitializeComponent();

            rootBorder.Effect = new DropShadowEffect
                                {
                                    Color         = Colors.Black,
                                    Opacity       = 0.12,
                                    ShadowDepth   = 4,
                                    Direction     = 345,
                                    RenderingBias = RenderingBias.Quality,
                                    BlurRadius    = 10
                                };
            // The right and bottom margin leaves room for the shadow, which is cast toward the
            // lower right.
            rootBorder.Margin = new Thickness(0, 0, 5, 3);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape hides instead of closing, so the shared instance stays usable.
                Hide();
            }

            base.OnKeyDown(e);
        }

        public void ShowWorkItem(WorkItem item)
        {
            // Switching to list mode first makes sure the list pane is visible before the item is
            // shown in it.
            ShowListMode();
            listPane.ShowItem(item);
        }

        public void RefreshList()
        {
            listPane.RefreshItems();
        }

        private void DropDownButton_Click(object    sender,
                                          EventArgs e)
        {
            // Each click flips between the two modes.
            if (_isHostExpanded)
            {
                ShowListMode();
                return;
            }

            ShowProgressMode();
        }

        public void ShowListMode()
        {
            _isHostExpanded = false;
            header.Title = General_Text.Expand_For_More_Option;
            header.SetIcon(ImageLoader.GetImage(ResourceStrings.Get(-1197568763)));
            header.SetCollapseButtonVisible(false);
            header.SetExpandButtonVisible(true);
            WpfUtil.SetVisibility(true, listPane);
            WpfUtil.SetVisibility(false, progressPane);
        }

        public void ShowProgressMode()
        {
            _isHostExpanded = true;
            header.Title = General_Text.Collapse_For_Fewer_Option;
            header.SetIcon(ImageLoader.GetImage(ResourceStrings.Get(-1197568550)));
            header.SetCollapseButtonVisible(true);
            header.SetExpandButtonVisible(false);
            WpfUtil.SetVisibility(true, progressPane);
            WpfUtil.SetVisibility(false, listPane);
            // The progress pane is activated only after it becomes visible.
            progressPane.Activate();
        }

        public bool IsCursorInside()
        {
            // A window not yet sized has no bounds to test and counts as outside.
            if (Width > 0 && Height > 0)
            {
                var dpiInfo = VisualTreeHelper.GetDpi(this);

                Rect bounds = new Rect(Left, Top, Width, Height);
                System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
                // The cursor position is in device pixels while Left and Top are in
                // device-independent units, so it is divided by the DPI scale; at 150% scaling a
                // cursor at (1500, 900) is tested as (1000, 600).
                return bounds.Contains(new Point(p.X / dpiInfo.DpiScaleX, p.Y / dpiInfo.DpiScaleY));
            }

            return false;
        }

        public static OverlayWindow GetInstance()
        {
            if (_instance == null)
            {
                _instance =
                    new OverlayWindow
                    {
                        Owner = GetOwner()
                    };
            }

            return _instance;
        }

        public static Window GetOwner()
        {
            return _owner;
        }

        public static void SetOwner(Window value)
        {
            _owner = value;
        }
    }
}
