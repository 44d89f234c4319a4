/*
 * Draws a horizontal bar whose filled part shows a value from 0 to 100, with a text label on top.
 * The fill rectangle and the label share a single grid cell inside a border, and the fill's extent
 * is set through its right margin instead of its width. UpdateFill recomputes that margin whenever
 * the value, the control's size or its visibility changes.
 */
namespace Views
{

    internal sealed class PercentageBar : global::System.Windows.Controls.UserControl
    {

        private global::System.Windows.Controls.TextBlock textBlock;

        private global::System.Windows.Shapes.Rectangle fillRectangle;

        private double percentValue;

        private global::System.Windows.Controls.Border border;

        public PercentageBar()
        {
            // Brushes come from resources found by looked-up keys; FindResource throws if a key is
            // not found, so construction fails without them.
            this.border = new global::System.Windows.Controls.Border
            {
                BorderThickness = new global::System.Windows.Thickness(1),
                CornerRadius = new global::System.Windows.CornerRadius(0),
                BorderBrush = (global::System.Windows.Media.Brush)base.FindResource(
                    ResourceStrings.Lookup(1419673229)),
                Background = (global::System.Windows.Media.Brush)base.FindResource(
                    ResourceStrings.Lookup(1419652239))
            };
            base.Content = this.border;
            global::System.Windows.Controls.Grid grid = new global::System.Windows.Controls.Grid();
            this.border.Child = grid;

            this.textBlock = new global::System.Windows.Controls.TextBlock
            {
                VerticalAlignment = global::System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = global::System.Windows.HorizontalAlignment.Left,
                Margin = new global::System.Windows.Thickness(2)
            };

            this.textBlock.TextTrimming = global::System.Windows.TextTrimming.CharacterEllipsis;
            this.fillRectangle = new global::System.Windows.Shapes.Rectangle
            {
                Fill = (global::System.Windows.Media.Brush)base.FindResource(
                    ResourceStrings.Lookup(1419665878)),
                Stretch = global::System.Windows.Media.Stretch.Fill
            };

            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(this.fillRectangle, grid, 0, 0, 1, 1);
            // Added after the rectangle, so the label draws over the fill.
            global::Morph.CSContracts.Util.WpfUtil.AddToGrid(this.textBlock, grid, 0, 0, 1, 1);
            // ActualWidth is 0 until layout, so these handlers redo the fill once the control has
            // a real size or becomes visible.
            this.SizeChanged += new global::System.Windows.SizeChangedEventHandler(this.OnSizeChanged);
            this.IsVisibleChanged += new global::System.Windows.DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);

        }

        public string GetText()
        {
            return this.textBlock.Text;
        }

        public void SetText(string text)
        {
            this.textBlock.Text = text;
            // The tooltip repeats the text, since the label trims with an ellipsis when it does
            // not fit.
            base.ToolTip = text;
        }

        public double Value
        {
            get { return this.percentValue; }
            set
            {
                // Rejected values throw before anything is stored, so the previous value and fill
                // stay unchanged.
                if (!global::Morph.CSContracts.Util.NumberUtil.IsBetween<double>(value, 0.0, 100.0, true, true))
                    throw new global::System.ArgumentOutOfRangeException(
                        ResourceStrings.Lookup(1419652265));

                this.percentValue = value;
                this.UpdateFill();
            }
        }

        public global::System.Windows.Thickness GetBorderThickness()
        {
            return this.border.BorderThickness;
        }

        public void SetBorderThickness(global::System.Windows.Thickness thickness)
        {
            this.border.BorderThickness = thickness;
        }

        public global::System.Windows.Media.Brush GetFillBrush()
        {
            return this.fillRectangle.Fill;
        }

        public void SetFillBrush(global::System.Windows.Media.Brush brush)
        {
            this.fillRectangle.Fill = brush;
        }

        private void UpdateFill()
        {
            // Filled width in pixels from the percentage: 25 on a 200-pixel bar gives 50, leaving
            // a right margin of 150.
            double d = this.percentValue * base.ActualWidth / 100.0;
            // Any value above zero shows at least one pixel: 0.2 on 200 pixels gives 0.4, which is
            // raised to 1. A value of 0 keeps 0, so the margin covers the full width.
            if (d < 1.0 && this.percentValue > 0.0)
            {
                d = 1.0;
            }

            this.fillRectangle.Margin = new global::System.Windows.Thickness(0, 0, base.ActualWidth - d, 0);
        }

        private void OnSizeChanged(object sender, global::System.Windows.SizeChangedEventArgs args)
        {
            this.UpdateFill();
        }

        private void OnIsVisibleChanged(object sender, global::System.Windows.DependencyPropertyChangedEventArgs args)
        {
            this.UpdateFill();
        }
    }
}
