using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Controls
{
    /// <summary>
    /// Text block that shows its full text as a tooltip when laid out narrower than the text needs,
    /// and switches its foreground brush with IsEnabled.
    /// </summary>
    internal class TextBlockEx : TextBlock
    {
        public TextBlockEx()
        {
            SizeChanged += (s, e) =>
            {
                ComputeAutoToolTip(this);
            };

            IsEnabledChanged += (s,e) =>
            {
                Brush brush;

                if (IsEnabled)
                    brush = (Brush)FindResource("ControlTextBrush");
                else
                    brush = (Brush)FindResource("DisabledTextBrush");

                Foreground = brush;
            };
            
			// TextBlock has no text-changed event, so the dependency property is watched instead,
			// for text changes that do not resize the block.
			DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).AddValueChanged(this,
            
                delegate (object sender, System.EventArgs args)
            {
                ComputeAutoToolTip(this);
            });
        }

        private void ComputeAutoToolTip(TextBlock textBlock)
        {
            // Before the first layout ActualWidth is 0, which would wrongly count as cut off.
            if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth == 0)
                return;

            // Measuring with unlimited space gives the width the whole text needs; if it exceeds
            // the laid-out width, the text is cut off.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            double textBlockWidth = textBlock.DesiredSize.Width;

            if (textBlock.ActualWidth < textBlockWidth)
            {
                ToolTipService.SetToolTip(textBlock, textBlock.Text);
            }
            else
            {
                ToolTipService.SetToolTip(textBlock, null);
            }
        }
    }
}
