/*
 * Two image buttons laid out in a Grid, stacked in two rows when vertical (the default) or side by
 * side in two columns when horizontal, each taking an equal star share. Clicks on the first and
 * second button raise PrimaryClicked and SecondaryClicked, and the pointer entering either raises
 * ButtonHovered. SetButtonVisibility shows or hides buttons, SetOrientation rebuilds the layout,
 * and the FocusVisible methods move keyboard focus to a shown button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
	internal sealed class ExtenderButtonPanel : UserControl
	{
		private Grid grid;

		private ImageButton firstButton;

		private ImageButton secondButton;

		private RowDefinition firstRow;

		private RowDefinition secondRow;

		private ColumnDefinition firstColumn;

		private ColumnDefinition secondColumn;

		private Orientation orientation = Orientation.Vertical;

		public ExtenderButtonPanel()
		{
			this.grid = new Grid();
			// All four definitions are built up front, so ArrangeButtons only swaps which pair is
			// attached.
			this.firstRow = new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			};
			this.secondRow = new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			};
			this.firstColumn = new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			};
			this.secondColumn = new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			};
			base.Content = this.grid;
			this.firstButton = ControlFactory.NewImageButton(ImageLoader.Load("FolderOpenLargeHS.png"), "Browse for input file", null, null, 16.0, 16.0, null, null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, new RoutedEventHandler(this.FirstButtonClick));
			this.firstButton.ImageMargin = 2.0;
			this.firstButton.MouseEnter += new MouseEventHandler(this.ButtonHover);
			this.secondButton = ControlFactory.NewImageButton(ImageLoader.Load("FolderOpenLargeHS.png"), "Browse for input folder", null, null, 16.0, 16.0, null, null, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, new RoutedEventHandler(this.SecondButtonClick));
			this.secondButton.ImageMargin = 2.0;
			this.secondButton.MouseEnter += new MouseEventHandler(this.ButtonHover);
			this.ArrangeButtons(this.orientation);
		}

		private void FirstButtonClick(object sender, RoutedEventArgs e)
		{
			this.RaisePrimaryClicked(EventArgs.Empty);
		}

		private void SecondButtonClick(object sender, RoutedEventArgs e)
		{
			this.RaiseSecondaryClicked(EventArgs.Empty);
		}

		private void ButtonHover(object sender, MouseEventArgs e)
		{
			this.RaiseButtonHovered(EventArgs.Empty);
		}

		public void SetButtonVisibility(bool displayFile, bool displayFolder)
		{
			// displayFile governs the second button and displayFolder the first; the row heights
			// follow only in vertical mode. For example, vertical with displayFile false and
			// displayFolder true gives the second row height 0 and the first row the whole height.
			// Horizontal leaves both columns at one star, so the first button keeps half the
			// width.
			WpfUtil.SetVisibility(displayFile, new UIElement[]
			{
				this.secondButton
			});
			WpfUtil.SetVisibility(displayFolder, new UIElement[]
			{
				this.firstButton
			});
			if (this.orientation == Orientation.Vertical)
			{
				this.secondRow.Height = (displayFile ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0));
				this.firstRow.Height = (displayFolder ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0));
			}
		}

		public void FocusVisibleFirst()
		{
			// If the first button is shown but already focused, nothing happens; the second button
			// is tried only when the first is not visible.
			if (this.firstButton.Visibility == Visibility.Visible)
			{
				if (!this.firstButton.IsKeyboardFocused)
				{
					this.firstButton.Focus();
					return;
				}
			}
			else if (!this.secondButton.IsKeyboardFocused)
			{
				this.secondButton.Focus();
			}
		}

		public void FocusVisibleSecond()
		{
			if (this.secondButton.Visibility == Visibility.Visible)
			{
				if (!this.secondButton.IsKeyboardFocused)
				{
					this.secondButton.Focus();
					return;
				}
			}
			else if (!this.firstButton.IsKeyboardFocused)
			{
				this.firstButton.Focus();
			}
		}

		private void ArrangeButtons(Orientation orientation)
		{
			// Children and the other axis's definitions are cleared before the new pair is added,
			// so switching back and forth never attaches a row or column pair twice. Layout
			// follows the orientation field, which SetOrientation updates before calling this.
			this.grid.Children.Clear();
			if (this.orientation == Orientation.Vertical)
			{
				this.grid.ColumnDefinitions.Clear();
				this.grid.RowDefinitions.Add(this.firstRow);
				this.grid.RowDefinitions.Add(this.secondRow);
				WpfUtil.AddToGrid(this.firstButton, this.grid, 0, 0, 1, 1);
				WpfUtil.AddToGrid(this.secondButton, this.grid, 0, 1, 1, 1);
				return;
			}
			this.grid.RowDefinitions.Clear();
			this.grid.ColumnDefinitions.Add(this.firstColumn);
			this.grid.ColumnDefinitions.Add(this.secondColumn);
			WpfUtil.AddToGrid(this.firstButton, this.grid, 0, 0, 1, 1);
			WpfUtil.AddToGrid(this.secondButton, this.grid, 1, 0, 1, 1);
		}

		public Orientation GetOrientation()
		{
			return this.orientation;
		}

		public void SetOrientation(Orientation orientation)
		{
			// Returning on an unchanged value avoids clearing and refilling the grid.
			if (this.orientation == orientation)
			{
				return;
			}
			this.orientation = orientation;
			this.ArrangeButtons(this.orientation);
		}

		public event EventHandler PrimaryClicked;

		public event EventHandler SecondaryClicked;

		public event EventHandler ButtonHovered;

		protected void RaisePrimaryClicked(EventArgs e)
		{
			// The local copy means a handler removed on another thread cannot null the event
			// between the check and the call; the other two Raise methods use the same pattern.
			EventHandler eventHandler = this.PrimaryClicked;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}

		protected void RaiseSecondaryClicked(EventArgs e)
		{
			EventHandler eventHandler = this.SecondaryClicked;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}

		protected void RaiseButtonHovered(EventArgs e)
		{
			EventHandler eventHandler = this.ButtonHovered;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}
	}
}
