/*
 * Provides a single shared floating tool window with a drop shadow. It switches between a main
 * help panel and an alternate settings panel. GetInstance creates the window on first use and
 * gives it the owner that was stored through SetDefaultOwner. Escape hides the window instead of
 * closing it, so the same instance can be shown again. The showingAlternate flag records which
 * panel is visible, and the header toggle uses it to flip between them.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Views
{
    /// <summary>
    /// Interaction logic for OverlayDiagramWindow.xaml
    /// </summary>
    internal partial class ToolWindow : Window
    {
        private bool showingAlternate;
        private static ToolWindow instance;
        private static Window defaultOwner;
        public ToolWindow()
        {
            InitializeComponent();

            // The shadow falls slightly below and to the right. Its depth is 4 at 345 degrees.
            ShadowBorder.Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                Opacity = .12,
                ShadowDepth = 4,
                Direction = 345,
                RenderingBias = RenderingBias.Quality,
                BlurRadius = 10
            };
            // The right and bottom margins leave room inside the window for the offset shadow.
            ShadowBorder.Margin = new Thickness(0, 0, 5, 3);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Switches to the main panel before loading help, so the help is visible even if the
        /// alternate panel was showing.
        /// </summary>
        public void ShowContent(ActionInfo action)
        {
            this.ShowMainPanel();
            ToolPanel.ShowActionHelpAsync(action);
        }

        public void ClearContent()
        {
            ToolPanel.NavigateIfReady();
        }

        private void Header_ToggleClick(object sender, EventArgs e)
        {
            if (showingAlternate)
            {
                this.ShowMainPanel();
            }
            else
            {
                this.ShowAlternatePanel();
            }
        }

        /// <summary>
        /// Each panel method sets the flag, header title, icon and header buttons, and shows one
        /// panel while hiding the other.
        /// </summary>
        public void ShowMainPanel()
        {
            showingAlternate = false;
            Header.Title = ResourceStrings.ResolveString(548449963);
            Header.SetIcon(ResourceLoader.GetImage(ResourceStrings.ResolveString(548449880)));
            Header.SetActionButtonVisible(false);
            Header.SetSecondaryPanelVisible(true);
            WpfUtil.SetVisibility(true, ToolPanel);
            WpfUtil.SetVisibility(false, AlternatePanel);
        }

        public void ShowAlternatePanel()
        {
            showingAlternate = true;
            Header.Title = ResourceStrings.ResolveString(548449857);
            Header.SetIcon(ResourceLoader.GetImage(ResourceStrings.ResolveString(548449893)));
            Header.SetActionButtonVisible(true);
            Header.SetSecondaryPanelVisible(false);
            WpfUtil.SetVisibility(true, AlternatePanel);
            WpfUtil.SetVisibility(false, ToolPanel);
            // Settings are reloaded each time the alternate panel is shown.
            AlternatePanel.LoadSetting();
        }

        /// <summary>
        /// A Width or Height that is NaN or zero fails the check and gives false. Cursor.Position
        /// is in physical pixels, so it is divided by the DPI scale to match the window's
        /// device-independent bounds. For example, a cursor at 300,150 with a scale of 1.5 is
        /// tested as 200,100.
        /// </summary>
        public bool IsCursorInside()
        {
            if ((this.Width > 0) && (this.Height > 0))
            {
                DpiScale dpi = VisualTreeHelper.GetDpi(this);
                Rect bounds = new Rect(Left, Top, Width, Height);
                System.Drawing.Point cursor = System.Windows.Forms.Cursor.Position;
                return bounds.Contains(new Point(cursor.X / dpi.DpiScaleX, cursor.Y / dpi.DpiScaleY));
            }

            return false;
        }

        /// <summary>
        /// The owner is read only when the first instance is created. Calling SetDefaultOwner
        /// afterwards does not change the existing window.
        /// </summary>
        public static ToolWindow GetInstance()
        {
            if (instance == null)
            {
                instance = new ToolWindow
                {
                    Owner = GetDefaultOwner()
                };
            }
            return instance;
        }

        public static Window GetDefaultOwner()
        {
            return defaultOwner;
        }

        public static void SetDefaultOwner(Window owner)
        {
            defaultOwner = owner;
        }
    }
}
