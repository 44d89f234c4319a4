/*
 * Gives a text block two extra behaviours: when its single-line text is wider than the space it
 * has, the text becomes its tooltip, and its foreground switches between two static brushes as the
 * control is enabled or disabled. Size changes and, while the control is loaded, Text changes both
 * rerun the same width check. The Text subscription is added in Loaded and removed in Unloaded.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace AnalysisPanels
{
    /// <summary>
    /// A TextBlock extension that adds two more behaviours:
    /// 1) It adds a tooltip when the text does not fit in its width, e.g when the textblock is restricted in width.
    /// 2) If the control is disabled, the text will be grayed out.
    /// </summary>
    internal class TextBlockEx : TextBlock
    {
        private DependencyPropertyDescriptor _textDescriptor;
        /// <summary>
        /// Holds the tooltip value this control set itself, so ClearAutoToolTip removes only that
        /// one and leaves a tooltip set from outside in place.
        /// </summary>
        private object _autoToolTip;

        public TextBlockEx()
        {
            SizeChanged += OnSizeChanged;
            IsEnabledChanged += OnIsEnabledChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private static readonly Brush SGainsboroBrush;
        private static readonly Brush SWhiteSmokeBrush;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var tbd = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock));
            
            // Save the descriptor on the instance so we can unsubscribe in OnUnloaded.
            _textDescriptor = tbd;

            // The descriptor keeps a reference to this control until RemoveValueChanged runs, so
            // the pairing with OnUnloaded lets the control be released.
            _textDescriptor?.AddValueChanged(this, Handler);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _textDescriptor?.RemoveValueChanged(this, Handler);
            _textDescriptor = null;
        }

        private void Handler(object s, EventArgs e)
        {
            EvaluateAndSetOrRemoveTooltipIfTextWrapsTo2Lines(this);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            EvaluateAndSetOrRemoveTooltipIfTextWrapsTo2Lines(this);
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on each IsEnabled change, so the foreground follows the current state.
            Foreground = IsEnabled ? GetEnabledBrush() : GetDisabledBrush();
        }

        private static void EvaluateAndSetOrRemoveTooltipIfTextWrapsTo2Lines(TextBlockEx textBlock)
        {
            // Only text set to NoWrap is checked. ActualWidth is 0 before the first layout pass,
            // so nothing is measured then.
            if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth == 0 || textBlock.TextWrapping != TextWrapping.NoWrap)
            {
                ClearAutoToolTip(textBlock);
                return;
            }
            
            // Measuring with unlimited room makes DesiredSize the width the whole text needs; for
            // example, text needing 240 in a block 180 wide gets a tooltip.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var desiredWidth = textBlock.DesiredSize.Width;
            if (textBlock.ActualWidth < desiredWidth)
            {
                textBlock._autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
                ToolTipService.SetToolTip(textBlock, textBlock._autoToolTip);
            }
            else
            {
                ToolTipService.SetToolTip(textBlock, null);
            }
        }

        private static void ClearAutoToolTip(TextBlockEx textBlock)
        {
            if (textBlock._autoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(textBlock), textBlock._autoToolTip))
                ToolTipService.SetToolTip(textBlock, null);
            textBlock._autoToolTip = null;
        }

        public static Brush GetEnabledBrush()
        {
            return SGainsboroBrush;
        }

        public static Brush GetDisabledBrush()
        {
            return SWhiteSmokeBrush;
        }
    }
}
