using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Control that displays a primary and a secondary button for a chart.
    /// </summary>
    internal sealed class ChartToolbar : System.Windows.Controls.UserControl
    {
        
        private Grid grid;
        private ImageButton primaryButton;
        private ImageButton secondaryButton;
        private RowDefinition firstRow;
        private RowDefinition secondRow;
        private ColumnDefinition firstColumn;
        private ColumnDefinition secondColumn;
        private Orientation orientation = Orientation.Vertical;

        /// <summary>
        /// Creates a new ChartToolbar object.
        /// </summary>
        public ChartToolbar()
        {
            // Each axis gets two equal star-sized definitions, so the two buttons always split the
            // available space evenly.
            this.grid = new Grid();
            this.firstRow = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
            this.secondRow = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
            this.firstColumn = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
            this.secondColumn = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };

            this.Content = grid;

            this.primaryButton = new ImageButton()
            {
                ToolTip = MorphResources.DeleteFieldsTT,
                Image = AppContext.amq(ImageConstants.Minus_16x),
                ImageWidth = 16,
                ImageHeight = 16,
                ImageMargin = 2
            };
            // Clicks and mouse entry are re-raised as this control's own events, so listeners
            // never subscribe to the inner buttons.
            primaryButton.Click += this.OnPrimaryButtonClick;
            primaryButton.myk(this.OnButtonMouseEnter);

            this.secondaryButton = new ImageButton()
            {
                ToolTip = MorphResources.AddFieldTT,
                Image = AppContext.amq(ImageConstants.Plus_16x),
                ImageWidth = 16,
                ImageHeight = 16,
                ImageMargin = 2
            };
            secondaryButton.Click += delegate { OnSecondaryClicked(EventArgs.Empty); };
            secondaryButton.myk(this.OnButtonMouseEnter);
            // The layout is built once here; afterwards it is rebuilt only when SetOrientation
            // receives a different value.
            this.LoadLayout(this.orientation);
        }

        private void OnPrimaryButtonClick(object sender, RoutedEventArgs e) { this.OnPrimaryClicked(EventArgs.Empty); }
        private void OnButtonMouseEnter(object sender, MouseEventArgs e) { this.OnMouseActivated(EventArgs.Empty); }

        /// <summary>
        /// Shows or hides the buttons of this control.
        /// </summary>
        public void SetButtonVisibility(bool showSecondary, bool showPrimary)
        {
            // The parameters run secondary first, then primary, which is the reverse of the order
            // the buttons appear in the grid.
            WpfUtil.SetVisibility(showSecondary, this.secondaryButton);
            WpfUtil.SetVisibility(showPrimary, this.primaryButton);

            // Only the vertical layout reclaims space by setting a hidden button's row to zero
            // height, so the visible button fills the whole height. In the horizontal layout both
            // columns stay star-sized, and a hidden button keeps its half as empty space.
            if (this.orientation == Orientation.Vertical)
            {
                this.secondRow.Height = showSecondary ?
                    new GridLength(1, GridUnitType.Star) :
                    new GridLength(0);
                this.firstRow.Height = showPrimary ?
                    new GridLength(1, GridUnitType.Star) :
                    new GridLength(0);
            }
        }

        /// <summary>
        /// Loads the content for the ChartToolbar
        /// control based on the current orientation.
        /// </summary>
        private void LoadLayout(Orientation layoutOrientation)
        {
            // The same two button instances are moved between layouts, so they must be removed
            // from the grid before being added again.
            this.grid.Children.Clear();
            // Only one axis is in use at a time. The other axis is cleared here, and the current
            // axis was cleared when the layout last switched away from it, so each pair of
            // definitions is added to an empty collection.
            if (this.orientation == Orientation.Vertical)
            {
                this.grid.ColumnDefinitions.Clear();

                this.grid.RowDefinitions.Add(this.firstRow);
                this.grid.RowDefinitions.Add(this.secondRow);

                // The primary button always takes the first cell and the secondary button the
                // second, in either orientation.
                WpfUtil.AddToGrid(this.primaryButton, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.secondaryButton, this.grid, 0, 1, 1, 1);
            }
            else
            {
                this.grid.RowDefinitions.Clear();

                this.grid.ColumnDefinitions.Add(this.firstColumn);
                this.grid.ColumnDefinitions.Add(this.secondColumn);

                WpfUtil.AddToGrid(this.primaryButton, this.grid, 0, 0, 1, 1);
                WpfUtil.AddToGrid(this.secondaryButton, this.grid, 1, 0, 1, 1);
            }
        }

        /// <summary>
        /// Accesses the current orientation of this object.
        /// </summary>
        public Orientation GetOrientation() { return this.orientation; }

        /// <summary>
        /// Updates the orientation of this control
        /// </summary>
        public void SetOrientation(Orientation newOrientation)
        {
            // Returning early on an unchanged value skips a rebuild that would add the
            // already-present definitions a second time.
            if (this.orientation == newOrientation)
            {
                return;
            }
            else
            {
                this.orientation = newOrientation;
                this.LoadLayout(this.orientation);
            }
        }

        /// <summary>
        /// Raised when the primary button is clicked on this control
        /// </summary>
        public event EventHandler PrimaryClicked;
        /// <summary>
        /// Raised when the secondary button is clicked on this control
        /// </summary>
        public event EventHandler SecondaryClicked;
        /// <summary>
        /// Raised when the mouse cursor enters one of the buttons.
        /// </summary>
        public event EventHandler MouseActivated;

        /// <summary>
        /// Raises the PrimaryClicked event.
        /// </summary>
        protected void OnPrimaryClicked(EventArgs e) { this.PrimaryClicked?.Invoke(this, e); }
        /// <summary>
        /// Raises the SecondaryClicked event.
        /// </summary>
        protected void OnSecondaryClicked(EventArgs e) { this.SecondaryClicked?.Invoke(this, e); }
        /// <summary>
        /// Raises the MouseActivated event.
        /// </summary>
        protected void OnMouseActivated(EventArgs e) { this.MouseActivated?.Invoke(this, e); }
    }
}
