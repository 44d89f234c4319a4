/*
 * A progress-style bar with a text label on top. A Border holds a Grid, and the fill Rectangle and
 * a centred TextBlock sit in the same cell, so the text is drawn over the fill. Setting Value (a
 * percentage, or null) recomputes the Rectangle's Margin against the control's ActualWidth.
 * Resizing the control or changing its visibility does the same. A null Value swaps in the zero
 * brush and fills the whole width. A number switches back to the normal brush and sets a partial
 * width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class BarIndicator : UserControl
    {
        private readonly TextBlock textBlock;
        private readonly Rectangle fillRectangle;
        private readonly Border border;
        private double? percent;
        /// <summary>
        /// Records whether the zero brush is currently applied, so UpdateFill looks up resources
        /// only when Value moves between null and a number.
        /// </summary>
        private bool showsEmptyFill;
        private bool fillFromRight;

        public BarIndicator()
        {
            var grid = new Grid();
            border = ControlFactory.CreateBorder(
                grid, "ProgressBarBackgroundBrush", "ProgressBarPulsatingBorderBrush", null, null, null, null);

            Content = border;

            textBlock = ControlFactory.CreateTextBlock(
                string.Empty, new Thickness(2), HorizontalAlignment.Center, VerticalAlignment.Center,
                false, true, false, null, null);

            // The control starts with the greater-than-zero brush, which matches showsEmptyFill
            // starting as false.
            fillRectangle = new Rectangle {Fill = (Brush) FindResource("ProgressBarFillBrushForGreaterThanZero")};
            fillRectangle.Stretch = Stretch.Fill;

            WpfUtil.AddToGrid(fillRectangle, grid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(textBlock, grid, 0, 0, 1, 1);

            // The fill width is a pixel margin taken from ActualWidth, so it must be recomputed
            // whenever the size changes.
            SizeChanged += (b, d) => UpdateFill();
            IsVisibleChanged += (b, d) => UpdateFill();
        }

        public bool FillFromRight
        {
            get => fillFromRight;
            set => fillFromRight = value;
        }

        public new string Text
        {
            get => textBlock.Text;
            set
            {
                textBlock.Text = value;
                ToolTip = value;
            }
        }

        public HorizontalAlignment TextHorizontalAlignment
        {
            get => textBlock.HorizontalAlignment;
            set => textBlock.HorizontalAlignment = value;
        }

        public double? Value
        {
            get => percent;
            set
            {
                // Null is allowed and means empty. A number must lie in 0..100 inclusive,
                // otherwise the setter throws before the stored value changes.
                if (value.HasValue && !value.Value.IsBetween(0, 100, true, true))
                {
                    throw new System.ArgumentOutOfRangeException("Value");
                }
                percent = value;
                UpdateFill();
            }
        }

        public Thickness GetBorderThickness()
        {
            return border.BorderThickness;
        }

        public void SetBorderThickness(Thickness b)
        {
            border.BorderThickness = b;
        }

        public Brush GetFillBrush()
        {
            return fillRectangle.Fill;
        }

        /// <summary>
        /// This brush is replaced by a resource brush the next time Value moves between null and a
        /// number.
        /// </summary>
        public void SetFillBrush(Brush b)
        {
            fillRectangle.Fill = b;
        }

        private void UpdateFill()
        {
            if (!percent.HasValue)
            {
                if (!showsEmptyFill)
                {
                    // The rectangle now spans the full width with no margin, so the empty state
                    // paints the whole bar.
                    fillRectangle.Fill = (Brush) FindResource("ProgressBarFillBrushForZero");
                    fillRectangle.Margin = new Thickness(0, 0, 0, 0);
                    showsEmptyFill = true;
                }
                return;
            }

            if (showsEmptyFill)
            {
                fillRectangle.Fill = (Brush) FindResource("ProgressBarFillBrushForGreaterThanZero");
                showsEmptyFill = false;
            }

            // Example: Value 25 and ActualWidth 200 give width 50. Filling from the left then sets
            // a right margin of 150, and filling from the right sets a left margin of 150.
            var width = percent.Value * ActualWidth / 100;
            // A tiny positive value still shows one pixel, for example 0.2% of 200 is 0.4, raised
            // to 1. A value of exactly 0 stays at 0.
            if (width < 1 && percent > 0)
            {
                width = 1;
            }
            if (FillFromRight)
            {
                fillRectangle.Margin = new Thickness(ActualWidth - width, 0, 0, 0);
            }
            else
            {
                fillRectangle.Margin = new Thickness(0, 0, ActualWidth - width, 0);
            }
        }
    }
}
