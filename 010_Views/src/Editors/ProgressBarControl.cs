/*
 * Draws a horizontal progress bar built in code: a bordered grid whose single cell holds a filled
 * rectangle and a text block, the text added last so it draws on top. Value is a percentage from 0
 * to 100, and the bar's width comes from a right margin that leaves the unfilled part empty,
 * recomputed on each value change and on each resize.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed class ProgressBarControl : UserControl
	{
		#region Fields

		private System.Windows.Controls.TextBlock mainText;
		private System.Windows.Shapes.Rectangle graphBar;
		private double percentage;

		#endregion

		#region Construction

		public ProgressBarControl()
		{
			// FindResource throws if any of the named brushes is not in scope when the control is
			// constructed.
			Border border = new Border()
			{
				BorderThickness = new System.Windows.Thickness(1),
               CornerRadius = new System.Windows.CornerRadius(0),
				BorderBrush = (System.Windows.Media.Brush)FindResource("BlueColor1"),
				Background = (System.Windows.Media.Brush)FindResource("BlueColor8"),
			};

			this.Content = border;

			System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
			border.Child = grid;

			this.mainText = new System.Windows.Controls.TextBlock()
			{
				VerticalAlignment = System.Windows.VerticalAlignment.Center,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				Margin = new System.Windows.Thickness(2),
				TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
			};

			this.graphBar = new System.Windows.Shapes.Rectangle()
			{
				Fill = (System.Windows.Media.Brush)FindResource("BlueColor10"),
				Stretch = System.Windows.Media.Stretch.Fill,
			};

			WpfUtil.AddToGrid(this.graphBar, grid, 0, 0, 1, 1);
			WpfUtil.AddToGrid(this.mainText, grid, 0, 0, 1, 1);

			// ActualWidth is 0 before the first layout, so a Value set early shows no bar until
			// this resize handler runs.
			SizeChanged += this.HandleSizeChangedEvent;
		}

		#endregion

		#region Public members

		public string GetText()
		{
			return this.mainText.Text;
		}

		public void SetText(string text)
		{
			this.mainText.Text = text;
			this.ToolTip = text;
		}

		public double Value
		{
			get
			{
				return this.percentage;
			}
			set
			{
				// Both bounds are inclusive, so 0 and 100 are accepted and anything outside
				// throws.
				if (!NumberUtil.IsBetween<double>(value, 0d, 100d, true, true))
					throw new ArgumentOutOfRangeException("value");

				this.percentage = value;
				this.UpdateGraphBar();
			}
		}

		#endregion

		#region Private helper methods

		private void UpdateGraphBar()
		{
			// For a width of 200 and a value of 25, the bar is 50 wide and the right margin is
			// 150.
			double barWidth = this.percentage * this.ActualWidth / 100d;
			this.graphBar.Margin = new System.Windows.Thickness(0d, 0d, this.ActualWidth - barWidth, 0d);
		}

		private void HandleSizeChangedEvent(object sender, System.Windows.SizeChangedEventArgs e)
		{
			this.UpdateGraphBar();
		}

		#endregion
	}
}
