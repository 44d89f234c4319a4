/*
 * Hosts two image buttons in a grid that holds either two equal rows or two equal columns, chosen
 * by the orientation field, and turns their clicks and mouse-downs into plain EventArgs events.
 * The constructor creates every row and column definition once, and ArrangeButtons swaps them in
 * and out of the grid, so a change of orientation reuses the same objects and any heights already
 * set on them. SetButtonVisibility hides buttons and, only in vertical layout, collapses the
 * matching row. The two focus methods each prefer one button and fall back to the other.
 */
namespace Views{
    
    
    /// <summary>
    /// Two image buttons placed one above the other or side by side. Clicking the first one fires
    /// "PrimaryClicked", clicking the second one fires "SecondaryClicked".
    /// </summary>
    internal sealed class ImageButtonPair : System.Windows.Controls.UserControl {
        
        private readonly System.Windows.Controls.Grid grid;
        
        private readonly Morph.Controls.ImageButton primaryButton;
        
        private readonly Morph.Controls.ImageButton secondaryButton;
        
        private readonly System.Windows.Controls.RowDefinition topRow;
        
        private readonly System.Windows.Controls.RowDefinition bottomRow;
        
        private readonly System.Windows.Controls.ColumnDefinition leftColumn;
        
        private readonly System.Windows.Controls.ColumnDefinition rightColumn;
        
        /// <summary>
        /// Vertical is the starting layout, and the constructor's ArrangeButtons call builds rows
        /// from this value.
        /// </summary>
        private System.Windows.Controls.Orientation orientation = System.Windows.Controls.Orientation.Vertical;
        
        public ImageButtonPair() {
            this.grid = new System.Windows.Controls.Grid();
            // All four definitions start at one star, so whichever axis is active splits the space
            // evenly between the two buttons.
            this.topRow = new System.Windows.Controls.RowDefinition();
            this.topRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            this.bottomRow = new System.Windows.Controls.RowDefinition();
            this.bottomRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            this.leftColumn = new System.Windows.Controls.ColumnDefinition();
            this.leftColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            this.rightColumn = new System.Windows.Controls.ColumnDefinition();
            this.rightColumn.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            base.Content = this.grid;
            this.primaryButton = ControlFactory.CreateImageButton(ResourceLoader.GetImage(ResourceStrings.ResolveString(548419351)), ResourceStrings.ResolveString(548419338), default(System.Nullable<double>), default(System.Nullable<double>), 16, 16, default(System.Nullable<System.Windows.Thickness>), default(System.Nullable<System.Windows.Thickness>), default(System.Nullable<double>), true, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, new System.Windows.RoutedEventHandler(this.OnPrimaryButtonClick));
            this.primaryButton.ImageMargin = 2;
            // Both buttons use this same handler, so ButtonMouseDown does not tell listeners which
            // button was pressed.
            this.primaryButton.AddMouseDownHandler(new System.Windows.Input.MouseEventHandler(this.OnButtonMouseDown));
            this.secondaryButton = ControlFactory.CreateImageButton(ResourceLoader.GetImage(ResourceStrings.ResolveString(548419388)), ResourceStrings.ResolveString(548419373), default(System.Nullable<double>), default(System.Nullable<double>), 16, 16, default(System.Nullable<System.Windows.Thickness>), default(System.Nullable<System.Windows.Thickness>), default(System.Nullable<double>), true, System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, null, null, new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) => {
                        this.RaiseSecondaryClicked(System.EventArgs.Empty);
                    }));
            this.secondaryButton.ImageMargin = 2;
            this.secondaryButton.AddMouseDownHandler(new System.Windows.Input.MouseEventHandler(this.OnButtonMouseDown));
            this.ArrangeButtons(this.orientation);
        }
        
        private void OnPrimaryButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            this.RaisePrimaryClicked(System.EventArgs.Empty);
        }
        
        private void OnButtonMouseDown(object sender, System.Windows.Input.MouseEventArgs e) {
            this.RaiseButtonMouseDown(System.EventArgs.Empty);
        }
        
        /// <summary>
        /// The parameters come secondary first, then primary. In horizontal layout the columns keep
        /// their star widths, so a hidden button leaves its half empty. In vertical layout its row
        /// drops to height 0 and the other row takes all the height: for example, secondaryVisible
        /// false gives the bottom row 0 and the top row the full height. The row objects keep these
        /// heights after a switch to horizontal and back.
        /// </summary>
        public void SetButtonVisibility(bool secondaryVisible, bool primaryVisible) {
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(secondaryVisible, this.secondaryButton);
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(primaryVisible, this.primaryButton);
            if ((this.orientation == System.Windows.Controls.Orientation.Vertical)) {
                this.bottomRow.Height = (secondaryVisible ? new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0));
                this.topRow.Height = (primaryVisible ? new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0));
            }
        }
        
        /// <summary>
        /// Focuses the primary button only when its Visibility is exactly Visible, so Hidden and
        /// Collapsed both send focus to the secondary button, whose own visibility is not checked.
        /// Focus() is skipped when the target already has keyboard focus.
        /// </summary>
        public void FocusPrimaryButton() {
            if ((this.primaryButton.Visibility == System.Windows.Visibility.Visible)) {
                if ((this.primaryButton.IsKeyboardFocused != true)) {
                    this.primaryButton.Focus();
                }
                return;
            }
            if ((this.secondaryButton.IsKeyboardFocused != true)) {
                this.secondaryButton.Focus();
            }
        }
        
        /// <summary>
        /// Mirror of FocusPrimaryButton with the two buttons' roles swapped.
        /// </summary>
        public void FocusSecondaryButton() {
            if ((this.secondaryButton.Visibility == System.Windows.Visibility.Visible)) {
                if ((this.secondaryButton.IsKeyboardFocused != true)) {
                    this.secondaryButton.Focus();
                }
                return;
            }
            if ((this.primaryButton.IsKeyboardFocused != true)) {
                this.primaryButton.Focus();
            }
        }
        
        /// <summary>
        /// The layout is read from the orientation field, so SetOrientation assigns it before
        /// calling. Children are cleared first so that the buttons can be added again without still
        /// being children of the grid.
        /// </summary>
        private void ArrangeButtons(System.Windows.Controls.Orientation value) {
            this.grid.Children.Clear();
            if ((this.orientation == System.Windows.Controls.Orientation.Vertical)) {
                // Rows are not cleared here; they are empty because the grid is new or the
                // previous arrangement was horizontal.
                this.grid.ColumnDefinitions.Clear();
                this.grid.RowDefinitions.Add(this.topRow);
                this.grid.RowDefinitions.Add(this.bottomRow);
                // AddToGrid takes the column before the row: the vertical case puts the second
                // button at (0, 1) and the horizontal case at (1, 0).
                Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.primaryButton, this.grid, 0, 0, 1, 1);
                Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.secondaryButton, this.grid, 0, 1, 1, 1);
                return;
            }
            this.grid.RowDefinitions.Clear();
            this.grid.ColumnDefinitions.Add(this.leftColumn);
            this.grid.ColumnDefinitions.Add(this.rightColumn);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.primaryButton, this.grid, 0, 0, 1, 1);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.secondaryButton, this.grid, 1, 0, 1, 1);
        }
        
        public System.Windows.Controls.Orientation GetOrientation() {
            return this.orientation;
        }
        
        public void SetOrientation(System.Windows.Controls.Orientation value) {
            // Returning on an unchanged value skips rebuilding the grid, and it keeps
            // ArrangeButtons from adding the same rows or columns a second time.
            if ((this.orientation == value)) {
                return;
            }
            this.orientation = value;
            this.ArrangeButtons(this.orientation);
        }
        
        public event System.EventHandler PrimaryClicked;
        
        public event System.EventHandler SecondaryClicked;
        
        public event System.EventHandler ButtonMouseDown;
        
        /// <summary>
        /// Because of the null-conditional call, raising the event with no subscribers does
        /// nothing.
        /// </summary>
        protected void RaisePrimaryClicked(System.EventArgs e) {
            this.PrimaryClicked?.Invoke(this, e);
        }
        
        protected void RaiseSecondaryClicked(System.EventArgs e) {
            this.SecondaryClicked?.Invoke(this, e);
        }
        
        protected void RaiseButtonMouseDown(System.EventArgs e) {
            this.ButtonMouseDown?.Invoke(this, e);
        }
    }
}
