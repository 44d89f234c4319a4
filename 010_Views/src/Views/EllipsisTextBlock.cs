using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace Views
{
    /// <summary>
    /// For Singleline Textblocks
    /// </summary>
    internal class EllipsisTextBlock : TextBlock
    {
        private static readonly Brush? controlTextbrush;
        private static readonly Brush? disabledBrush;

        public EllipsisTextBlock()
        {
            SizeChanged += OnTextBlockSizeChanged;
            IsEnabledChanged += OnTextBlockIsEnabledChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private DependencyPropertyDescriptor? _descriptor;
        private object? _autoToolTip;

        /// <summary>
        /// Text changes are watched only while the control is loaded. Removing the handler on
        /// unload stops the static property descriptor from holding this control.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _descriptor = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock));
            _descriptor?.AddValueChanged(this, this.OnControlTextPropertyChanged);
        }

        private void OnUnloaded(object? sender, RoutedEventArgs e)
        {
            _descriptor?.RemoveValueChanged(this, this.OnControlTextPropertyChanged);
            _descriptor = null;
        }

        private void OnControlTextPropertyChanged(object? sender, EventArgs? e)
        {
            AddTooltipIfTextIsTruncated(this);
        }

        private void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AddTooltipIfTextIsTruncated(this);
        }

        private void OnTextBlockIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Applies the static brushes whenever IsEnabled changes.
            Foreground = IsEnabled ? GetEnabledForeground() : GetDisabledForeground();
        }

        /// <summary>
        /// Skips empty text, unmeasured (zero-width) layouts, wrapping text and controls with
        /// tooltips turned off, clearing a tooltip set here earlier.
        /// </summary>
        private static void AddTooltipIfTextIsTruncated(EllipsisTextBlock textBlock)
        {
            if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth == 0 || textBlock.TextWrapping != TextWrapping.NoWrap || !textBlock.IsTooltipEnabled())
            {
                ClearAutoToolTip(textBlock);
                return;
            }

            // Instantiate a Size object, specifying the height and width.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double textWidth = textBlock.DesiredSize.Width;

            if (textBlock.ActualWidth < textWidth)
            {
                // The tooltip text is shortened to 150 characters so very long values still give a
                // usable tooltip.
                textBlock._autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
                ToolTipService.SetToolTip(textBlock, textBlock._autoToolTip);
            }
            else
            {
                // The tooltip is cleared once the text fits again, so it does not stay after a
                // resize.
                ToolTipService.SetToolTip(textBlock, null);
            }
        }

        private static void ClearAutoToolTip(EllipsisTextBlock textBlock)
        {
            if (textBlock._autoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(textBlock), textBlock._autoToolTip))
            {
                ToolTipService.SetToolTip(textBlock, null);
            }

            textBlock._autoToolTip = null;
        }

        #region user settings
        private bool _isShowingTooltipWhenTextIsTruncatedDueToSpaceConstraints = true;
        public bool IsTooltipEnabled()
        {
            return _isShowingTooltipWhenTextIsTruncatedDueToSpaceConstraints;
        }

        public void SetTooltipEnabled(bool value)
        {
            _isShowingTooltipWhenTextIsTruncatedDueToSpaceConstraints = value;
        }
        #endregion

        #region Styling helpers
        public static Brush GetEnabledForeground()
        {
            return controlTextbrush;
        }

        public static Brush GetDisabledForeground()
        {
            return disabledBrush;
        }
        #endregion
    }
}
