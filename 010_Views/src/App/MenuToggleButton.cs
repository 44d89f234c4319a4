/*
 * A toggle button that, while checked, shows a context menu to its right and closes it when
 * unchecked, keeping IsChecked in step with the menu. Checking raises MenuOpening, which a
 * subscriber can cancel; the button then reverts to unchecked. When the menu closes by other
 * means, the button unchecks itself unless the mouse is over it. SetContextMenu replaces the menu
 * and moves the Closed subscription with it.
 */
namespace App
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    internal sealed partial class MenuToggleButton : ToggleButton
    {
        /// <summary>
        /// May be null; checking then opens nothing, and OnChecked unchecks the button at once.
        /// </summary>
        private ContextMenu menu;

        public MenuToggleButton()
        {
            this.InitializeComponent();
            // Starts with an empty menu so the Closed handler is attached from the outset.
            this.SetContextMenu(new ContextMenu());
        }

        /// <summary>
        /// Registered with handledEventsToo set to true, so this runs even after the button's own
        /// handling has marked the press handled.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ((MenuToggleButton)sender).AddHandler(UIElement.MouseLeftButtonDownEvent, new RoutedEventHandler(this.OnMouseLeftButtonDown), true);
        }

        /// <summary>
        /// Clears Handled so that handlers further along the route that ignore handled events still
        /// see the press.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// When disabled, the icon and check mark drop to 0.3 opacity and the text switches to the
        /// ghosted brush; the shortcut always follows the label's brush.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.iconImage.Opacity = this.IsEnabled ? 1.0 : 0.3;
            this.labelText.Foreground = this.IsEnabled ? ((Brush)this.FindResource("VertexDeleteForegroundBrush")) : ((Brush)this.FindResource("ControlGhostedForegroundBrush"));
            this.shortcutText.Foreground = this.labelText.Foreground;
            this.checkMark.Opacity = this.iconImage.Opacity;
        }

        /// <summary>
        /// If the mouse is over the button or one of its children, IsChecked is left alone so that
        /// the click's own toggle unchecks it; unchecking here as well would let that toggle check
        /// the button again and reopen the menu.
        /// </summary>
        private void OnMenuClosed(object sender, EventArgs e)
        {
            Visual over = Mouse.DirectlyOver as Visual;
            if ((this != Mouse.DirectlyOver) && ((over == null) || !this.IsAncestorOf(over)))
            {
                this.IsChecked = false;
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            this.OpenMenu();
            base.OnChecked(e);
            // A cancelled MenuOpening leaves no menu open, so the button is unchecked again.
            if ((this.menu == null) || !this.menu.IsOpen)
            {
                this.IsChecked = false;
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            this.CloseMenu();
            base.OnUnchecked(e);
        }

        /// <summary>
        /// Does nothing if the menu is already open, so it is safe to call again while checked. A
        /// cancelled MenuOpening leaves the menu closed (OnChecked then unchecks the button).
        /// </summary>
        public void OpenMenu()
        {
            if ((this.menu != null) && !this.menu.IsOpen)
            {
                // New arguments on each open, so Cancel always starts false.
                CancelEventArgs e = new CancelEventArgs();
                this.OnMenuOpening(e);
                if (e.Cancel)
                {
                    return;
                }
                // Placement is set on every open, so any menu given to SetContextMenu appears to
                // the right of this button whatever its own settings.
                this.menu.PlacementTarget = this;
                this.menu.Placement = PlacementMode.Right;
                this.menu.IsOpen = true;
            }
        }

        private void CloseMenu()
        {
            if ((this.menu != null) && this.menu.IsOpen)
            {
                this.menu.IsOpen = false;
            }
        }

        public ContextMenu GetContextMenu()
        {
            return this.menu;
        }

        /// <summary>
        /// Each call moves the Closed handler from the old menu to the new one. A null value
        /// clears the menu.
        /// </summary>
        public void SetContextMenu(ContextMenu value)
        {
            // Removing a fresh delegate works because delegates compare by target and method, so
            // setting the same menu twice still leaves one subscription.
            if (this.menu != null) this.menu.Closed -= new RoutedEventHandler(this.OnMenuClosed);
            this.menu = value;
            if (this.menu != null) this.menu.Closed += new RoutedEventHandler(this.OnMenuClosed);
        }

        /// <summary>
        /// Plain properties passing through to the named child elements; they are not dependency
        /// properties, so they cannot be binding targets.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return this.iconImage.Source;
            }
            set
            {
                this.iconImage.Source = value;
            }
        }

        public string Label
        {
            get
            {
                return this.labelText.Text;
            }
            set
            {
                this.labelText.Text = value;
            }
        }

        public string Shortcut
        {
            get
            {
                return this.shortcutText.Text;
            }
            set
            {
                this.shortcutText.Text = value;
            }
        }

        /// <summary>
        /// Raised before each open; setting Cancel keeps the menu closed, and when the open came
        /// from checking, the button is unchecked again.
        /// </summary>
        public event CancelEventHandler MenuOpening;

        protected void OnMenuOpening(CancelEventArgs e)
        {
            this.MenuOpening?.Invoke(this, e);
        }
    }
}
