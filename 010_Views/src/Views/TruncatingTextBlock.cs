/*
 * A TextBlock that shows its full text as a tooltip only when the text is wider than the width it
 * is given. The check runs again on load, on resize and on text change. It also swaps Foreground
 * between two resource brushes whenever IsEnabled changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    internal sealed class TruncatingTextBlock : TextBlock
    {
        public TruncatingTextBlock()
        {
            this.SizeChanged += TruncatingTextBlock_SizeChanged;
            this.IsEnabledChanged += TruncatingTextBlock_IsEnabledChanged;
            // TextBlock has no text-changed event, so a property descriptor watches TextProperty
            // while the block is loaded; the handler is removed on unload so it does not keep the
            // control referenced.
            Loaded += (sender, e) =>
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
                // Removing before adding keeps a repeated Loaded, for example after re-parenting,
                // from attaching the handler twice.
                descriptor.RemoveValueChanged(this, TruncatingTextBlock_TextChanged);
                descriptor.AddValueChanged(this, TruncatingTextBlock_TextChanged);
                UpdateToolTip(this);
            };
            Unloaded += (sender, e) => DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock))
                .RemoveValueChanged(this, TruncatingTextBlock_TextChanged);
        }

        private void UpdateToolTip(TextBlock textBlock)
        {
            // Empty or null text always clears the tooltip.
            if (string.IsNullOrEmpty(textBlock.Text))
            {
                ToolTipService.SetToolTip(textBlock, null);
                return;
            }

            // Before layout the width is 0, so the tooltip is left as it is; SizeChanged runs the
            // check again once a width exists.
            if (textBlock.ActualWidth == 0d)
            {
                return;
            }

            // Measuring with infinite space gives the natural unwrapped width; for example,
            // ActualWidth 120 against a desired 180 sets the tooltip.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double desiredWidth = textBlock.DesiredSize.Width;
            if (textBlock.ActualWidth < desiredWidth)
            {
                ToolTipService.SetToolTip(textBlock, textBlock.Text);
                return;
            }

            ToolTipService.SetToolTip(textBlock, null);
        }

        private void TruncatingTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateToolTip(this);
        }

        private void TruncatingTextBlock_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when IsEnabled changes, so it does not set the initial Foreground.
            Foreground = this.IsEnabled
                ? (Brush)this.FindResource(ResourceStrings.Lookup(1419671708))
                : (Brush)this.FindResource(ResourceStrings.Lookup(1419664196));
        }

        private void TruncatingTextBlock_TextChanged(object sender, EventArgs e)
        {
            UpdateToolTip(this);
        }
    }
}
