using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Helper_Classes;

namespace App
{
    /// <summary>
    ///     our own text block implementation. Automatically sets a tool tip if the content won't fit.
    /// </summary>
    internal class AutoTooltipTextBlock : TextBlock
    {
        /// <summary>
        /// Read once per process from the current application's resources; null if the key is
        /// missing or not a Brush.
        /// </summary>
        private static readonly Brush _GreyedText = Application.Current.TryFindResource(ResourceKeysTheme.DarkColorBrushKey) as Brush;
        private static readonly Brush _NormalText = Application.Current.TryFindResource(ResourceKeysTheme.ControlDefaultForegroundKey) as Brush;
        private DependencyPropertyDescriptor _TextChangedWatcher;
        private bool _UseAutomaticToolTips = true;
        private object _AutoToolTip;

        /// <summary>
        ///     create the text block
        /// </summary>
        public AutoTooltipTextBlock()
        {
            this.SizeChanged += this.SetOrRemoveToolTipAndColor;
            this.IsEnabledChanged += this.SetOrRemoveToolTipAndColor;
            // The text watcher is only attached while loaded and detached on unload, so the
            // descriptor does not keep an unloaded block alive.
            this.Loaded += this.MonitorTextChanges;
            this.Unloaded += this.StopMonitoringTextChanges;
        }

        /// <summary>
        ///     start watching this text block for changes.
        /// </summary>
        private void MonitorTextChanges(object sender, RoutedEventArgs e)
        {
            this._TextChangedWatcher =
                DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock));
            this._TextChangedWatcher?.AddValueChanged(this, this.SetOrRemoveToolTipAndColor);
        }

        /// <summary>
        ///     stop watching this text block for changes
        /// </summary>
        private void StopMonitoringTextChanges(object sender, RoutedEventArgs e)
        {
            this._TextChangedWatcher?.RemoveValueChanged(this, this.SetOrRemoveToolTipAndColor);
            this._TextChangedWatcher = null;
        }


        /// <summary>
        ///     set or remove the automatic tool tip, if it should be removed
        /// </summary>
        private void SetOrRemoveToolTipAndColor(object sender, EventArgs e)
        {
            SetOrRemoveToolTipAndColor(this);
        }

        /// <summary>
        ///     set or remove the automatic tool tip, if it should be removed
        /// </summary>
        private void SetOrRemoveToolTipAndColor(object sender, SizeChangedEventArgs e)
        {
            SetOrRemoveToolTipAndColor(this);
        }

        /// <summary>
        ///     set the text color according to the enabled state
        /// </summary>
        private void SetOrRemoveToolTipAndColor(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the enabled-change handler sets the colour; size and text changes leave it
            // alone.
            this.Foreground = this.IsEnabled ? GetEnabledForeground() : GetDisabledForeground();
        }

        /// <summary>
        ///     set or remove the automatic tool tip, if it should be removed.
        /// </summary>
        private static void SetOrRemoveToolTipAndColor(AutoTooltipTextBlock item)
        {
            // Empty text, zero width before layout, or wrapped text never get a tool tip; a
            // tool tip set here earlier is cleared.
            if (string.IsNullOrEmpty(item.Text))
            {
                ClearAutoToolTip(item);
                return;
            }
            if (item.ActualWidth == 0)
            {
                ClearAutoToolTip(item);
                return;
            }
            if (item.TextWrapping != TextWrapping.NoWrap)
            {
                ClearAutoToolTip(item);
                return;
            }

            if (!item.GetAutoTooltipEnabled())
            {
                ClearAutoToolTip(item);
                return;
            }

            // Measuring with unbounded space gives the full one-line width of the text, to compare
            // with the width it actually got.
            item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var desiredWidth = item.DesiredSize.Width;
            if (item.ActualWidth < desiredWidth)
            {
                // Tool tip text is shortened to 150 characters so very long text does not produce
                // a huge popup.
                item._AutoToolTip = StringUtil.AbbreviateWithEllipsis(item.Text, 150);
                ToolTipService.SetToolTip(item, item._AutoToolTip);
            }
            else
                ToolTipService.SetToolTip(item, null);
        }

        /// <summary>
        ///     remove the tool tip, if it is still the one the automatic tool tip set.
        /// </summary>
        private static void ClearAutoToolTip(AutoTooltipTextBlock item)
        {
            if (item._AutoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(item), item._AutoToolTip))
                ToolTipService.SetToolTip(item, null);
            item._AutoToolTip = null;
        }

        /// <summary>
        ///     if true, we add a tool tip ourself when the text is truncated.
        /// </summary>
        public bool GetAutoTooltipEnabled()
        {
            return this._UseAutomaticToolTips;
        }

        /// <summary>
        ///     if true, we add a tool tip ourself when the text is truncated.
        /// </summary>
        public void SetAutoTooltipEnabled(bool useAutomaticToolTips)
        {
            // Takes effect on the next size or text change; a tool tip already set stays until
            // then.
            this._UseAutomaticToolTips = useAutomaticToolTips;
        }

        /// <summary>
        ///     the text color used while the text block is enabled
        /// </summary>
        public static Brush GetEnabledForeground()
        {
            return _NormalText;
        }

        /// <summary>
        ///     the text color used while the text block is disabled
        /// </summary>
        public static Brush GetDisabledForeground()
        {
            return _GreyedText;
        }
    }
}
