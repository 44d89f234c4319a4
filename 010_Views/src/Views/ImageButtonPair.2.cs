/*
 * Builds a pair of image buttons laid out in a two-cell grid, stacked or side by side depending on
 * the stored orientation, and re-raises their clicks and mouse activation as its own events. The
 * constructor creates the star-sized rows and columns, both buttons and their handlers, then lays
 * them out through ApplyOrientation. SetOrientation rebuilds the layout only when the value
 * changes. SetButtonVisibility hides buttons and, in vertical layout, collapses their rows. The
 * three events keep their handlers in private delegate fields that are updated with
 * compare-and-swap loops.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.Wpf.Common.Utils;
namespace Views {
    internal sealed class ImageButtonPair : UserControl {
        private readonly Grid grid;
        private readonly ImageButton firstButton;
        private readonly ImageButton secondButton;
        private readonly RowDefinition firstRow;
        private readonly RowDefinition secondRow;
        private readonly ColumnDefinition firstColumn;
        private readonly ColumnDefinition secondColumn;
        /// <summary>
        /// Starts vertical, so the constructor's first layout uses the two rows.
        /// </summary>
        private Orientation orientation = Orientation.Vertical;
        private EventHandler firstButtonClicked;
        private EventHandler secondButtonClicked;
        private EventHandler buttonMouseActivated;
        
        public ImageButtonPair() {
            this.grid = new Grid();
            // Two 1-star rows share the height equally: a 40-pixel-tall control gives each row 20
            // pixels.
            this.firstRow = new RowDefinition {Height = new GridLength(1.0, GridUnitType.Star)};
            this.secondRow = new RowDefinition {Height = new GridLength(1.0, GridUnitType.Star)};
            this.firstColumn = new ColumnDefinition {Width = new GridLength(1.0, GridUnitType.Star)};
            this.secondColumn = new ColumnDefinition {Width = new GridLength(1.0, GridUnitType.Star)};
            this.Content = this.grid;
            // The delegate passed last forwards to RaiseFirstButtonClicked with empty arguments.
            this.firstButton = ControlFactory.hur(ImageLoader.fkm(ResourceStrings.hzz(-1197531811)), ResourceStrings.hzz(-1197531832), default(double?), default(double?), 16.0, 16.0, default(Thickness?), default(Thickness?), default(double?), true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, delegate(object sender, RoutedEventArgs e) {
                RaiseFirstButtonClicked(EventArgs.Empty);
            });
            this.firstButton.ImageMargin = 2.0;
            // Both buttons pass the same kind of delegate here, so either one raises the shared
            // ButtonMouseActivated event.
            this.firstButton.zjo(delegate(object sender, MouseEventArgs e) {
                RaiseButtonMouseActivated(EventArgs.Empty);
            });
            this.secondButton = ControlFactory.hur(ImageLoader.fkm(ResourceStrings.hzz(-1197531846)), ResourceStrings.hzz(-1197531861), default(double?), default(double?), 16.0, 16.0, default(Thickness?), default(Thickness?), default(double?), true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, delegate(object sender, RoutedEventArgs e) {
                RaiseSecondButtonClicked(EventArgs.Empty);
            });
            this.secondButton.ImageMargin = 2.0;
            this.secondButton.zjo(delegate(object sender, MouseEventArgs e) {
                RaiseButtonMouseActivated(EventArgs.Empty);
            });
            // Runs after both buttons exist, because the layout places both of them in the grid.
            this.ApplyOrientation(this.orientation);
        }
        
        /// <summary>
        /// The second button's flag comes first in the parameter list.
        /// </summary>
        public void SetButtonVisibility(bool secondVisible, bool firstVisible) {
            WpfUtil.SetVisibility(secondVisible, this.secondButton);
            WpfUtil.SetVisibility(firstVisible, this.firstButton);
            // Only rows are resized; in horizontal layout the columns keep their 1-star widths,
            // and a hidden button's column still takes up half the width.
            if (this.orientation == Orientation.Vertical) {
                // A zero-height row gives its share to the other row: with the second row at 0, a
                // 40-pixel control gives the first row all 40 pixels.
                this.secondRow.Height = secondVisible ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0);
                this.firstRow.Height = firstVisible ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0);
            }
        }
        
        public void FocusFirstButton() {
            // If the first button is not visible, focus goes to the second button whatever its own
            // visibility.
            if (this.firstButton.Visibility == Visibility.Visible) {
                // Skips the call when the button already has keyboard focus.
                if (!this.firstButton.IsKeyboardFocused) {
                    this.firstButton.Focus();
                }
            }
            else if (!this.secondButton.IsKeyboardFocused) {
                this.secondButton.Focus();
            }
        }
        
        /// <summary>
        /// Mirrors FocusFirstButton with the roles swapped, falling back to the first button when
        /// the second is not visible.
        /// </summary>
        public void FocusSecondButton() {
            if (this.secondButton.Visibility == Visibility.Visible) {
                if (!this.secondButton.IsKeyboardFocused) {
                    this.secondButton.Focus();
                }
            }
            else if (!this.firstButton.IsKeyboardFocused) {
                this.firstButton.Focus();
            }
        }
        
        /// <summary>
        /// Reads the orientation field rather than the parameter. Callers set the field first.
        /// </summary>
        private void ApplyOrientation(Orientation value) {
            // Clears the children so each button sits in exactly one cell of the new layout.
            this.grid.Children.Clear();
            if (this.orientation == Orientation.Vertical) {
                this.grid.ColumnDefinitions.Clear();
                this.grid.RowDefinitions.Add(this.firstRow);
                this.grid.RowDefinitions.Add(this.secondRow);
                // Vertical layout: first button in row 0, second in row 1, both in column 0.
                WpfUtil.AddToGrid(this.firstButton, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.secondButton, this.grid, 0, 1, 1, 1);
            }
            else {
                this.grid.RowDefinitions.Clear();
                this.grid.ColumnDefinitions.Add(this.firstColumn);
                this.grid.ColumnDefinitions.Add(this.secondColumn);
                WpfUtil.AddToGrid(this.firstButton, this.grid, 0, 0, 1, 1);
                // Horizontal layout: first button in column 0, second in column 1, both in row 0.
                WpfUtil.AddToGrid(this.secondButton, this.grid, 1, 0, 1, 1);
            }
        }
        
        public Orientation GetOrientation() {
            return this.orientation;
        }
        
        public void SetOrientation(Orientation value) {
            // Returns early on an unchanged value, so the grid is not rebuilt needlessly.
            if (this.orientation == value) {
                return;
            }
            this.orientation = value;
            this.ApplyOrientation(this.orientation);
        }
        
        /// <summary>
        /// Each accessor uses a compare-and-swap loop. It combines the handler into the last-read
        /// delegate and stores the result only if the field still holds that delegate. If another
        /// thread changed the field in between, the loop retries with the new value, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event EventHandler FirstButtonClicked {
            add {
                var d = this.firstButtonClicked;
                EventHandler e;
                do {
                    e = d;
                    var cmp = (EventHandler)Delegate.Combine(e, value);
                    d = Interlocked.CompareExchange(ref this.firstButtonClicked, cmp, e);
                }
                while (d != e);
            }
            remove {
                var d = this.firstButtonClicked;
                EventHandler e;
                do {
                    e = d;
                    // Delegate.Remove returns the list without the handler, or null when none
                    // remain, which makes the raise method a no-op.
                    var cmp = (EventHandler)Delegate.Remove(e, value);
                    d = Interlocked.CompareExchange(ref this.firstButtonClicked, cmp, e);
                }
                while (d != e);
            }
        }
        
        /// <summary>
        /// Uses the same compare-and-swap pattern as FirstButtonClicked, on the secondButtonClicked
        /// field.
        /// </summary>
        public event EventHandler SecondButtonClicked {
            add {
                var d = this.secondButtonClicked;
                EventHandler e;
                do {
                    e = d;
                    var cmp = (EventHandler)Delegate.Combine(e, value);
                    d = Interlocked.CompareExchange(ref this.secondButtonClicked, cmp, e);
                }
                while (d != e);
            }
            remove {
                var d = this.secondButtonClicked;
                EventHandler e;
                do {
                    e = d;
                    var cmp = (EventHandler)Delegate.Remove(e, value);
                    d = Interlocked.CompareExchange(ref this.secondButtonClicked, cmp, e);
                }
                while (d != e);
            }
        }
        
        /// <summary>
        /// Raised by either button's mouse delegate. Uses the same compare-and-swap pattern.
        /// </summary>
        public event EventHandler ButtonMouseActivated {
            add {
                var d = this.buttonMouseActivated;
                EventHandler e;
                do {
                    e = d;
                    var cmp = (EventHandler)Delegate.Combine(e, value);
                    d = Interlocked.CompareExchange(ref this.buttonMouseActivated, cmp, e);
                }
                while (d != e);
            }
            remove {
                var d = this.buttonMouseActivated;
                EventHandler e;
                do {
                    e = d;
                    var cmp = (EventHandler)Delegate.Remove(e, value);
                    d = Interlocked.CompareExchange(ref this.buttonMouseActivated, cmp, e);
                }
                while (d != e);
            }
        }
        
        protected void RaiseFirstButtonClicked(EventArgs args) {
            // The null-conditional reads the field once, so a handler removed after the check
            // cannot cause a null call; with no subscribers nothing happens.
            this.firstButtonClicked?.Invoke(this, args);
        }
        
        protected void RaiseSecondButtonClicked(EventArgs args) {
            this.secondButtonClicked?.Invoke(this, args);
        }
        
        protected void RaiseButtonMouseActivated(EventArgs args) {
            this.buttonMouseActivated?.Invoke(this, args);
        }
    }
}
