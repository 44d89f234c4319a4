namespace Workbench {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Shows the full text, cut to 150 characters, as a tooltip only when the single-line text is
    /// wider than the space it has.
    /// </summary>
    internal sealed class EllipsisTextBlock : TextBlock {
        /// <summary>
        /// Initializes a new instance of the <see cref="EllipsisTextBlock" /> class.
        /// </summary>
        public EllipsisTextBlock() {
            this.SizeChanged += new SizeChangedEventHandler(this.OnSizeChanged);
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
            // TextBlock has no TextChanged event, so the Text property is watched through its
            // descriptor while the block is loaded.
            this.Loaded += (sender, args) => {
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
                descriptor.RemoveValueChanged(this, new EventHandler(this.OnTextChanged));
                descriptor.AddValueChanged(this, new EventHandler(this.OnTextChanged));
                this.UpdateToolTip(this);
            };
            this.Unloaded += (sender, args) => DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock)).RemoveValueChanged(this, new EventHandler(this.OnTextChanged));
        }

        private object autoToolTip;

        private void UpdateToolTip(TextBlock textBlock) {
            // Before layout, ActualWidth is zero, so there is nothing to compare yet. Then and with
            // empty text, any earlier tooltip that was set here is cleared.
            if (!string.IsNullOrEmpty(textBlock.Text) && (textBlock.ActualWidth != 0.0)) {
                double desiredWidth;
                // Only NoWrap is measured; with wrapping on, a tooltip set here earlier is cleared.
                if (textBlock.TextWrapping == TextWrapping.NoWrap) {
                    // Measuring against infinite space gives the width of the whole unclipped
                    // text.
                    textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    desiredWidth = textBlock.DesiredSize.Width;
                    if (textBlock.ActualWidth < desiredWidth) {
                        this.autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
                        ToolTipService.SetToolTip(textBlock, this.autoToolTip);
                    } else {
                        ToolTipService.SetToolTip(textBlock, null);
                    }
                } else {
                    this.ClearAutoToolTip(textBlock);
                }
            } else {
                this.ClearAutoToolTip(textBlock);
            }
        }

        private void ClearAutoToolTip(TextBlock textBlock) {
            if ((this.autoToolTip != null) && ReferenceEquals(ToolTipService.GetToolTip(textBlock), this.autoToolTip)) {
                ToolTipService.SetToolTip(textBlock, null);
            }
            this.autoToolTip = null;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs args) {
            this.UpdateToolTip(this);
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs args) {
            // The foreground is switched between two theme brushes whenever the enabled state
            // changes.
            this.Foreground = this.IsEnabled ? ((Brush) this.FindResource(Strings.apm(155902689))) : ((Brush) this.FindResource(Strings.apm(155906386)));
        }

        private void OnTextChanged(object sender, EventArgs args) {
            this.UpdateToolTip(this);
        }
    }
}
