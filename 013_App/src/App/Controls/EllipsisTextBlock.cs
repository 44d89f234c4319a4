using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App.Controls;

/// <summary>
/// TextBlock that shows the full text as a tooltip only while the text is cut off by its width.
/// </summary>
internal class EllipsisTextBlock : TextBlock
{
    private DependencyPropertyDescriptor? propertyDescriptor;

    public EllipsisTextBlock()
    {
        enableTooltipOnTruncatedText = true;
        SizeChanged += onTruncatedTextBlock_SizeChanged;
        IsEnabledChanged += onTruncatedTextBlock_IsEnabledChanged;

        Loaded += onTruncatedTexBlock_Loaded;
        Unloaded += onTruncatedTexBlock_Unloaded;
    }

    private bool        enableTooltipOnTruncatedText;
    private object? autoToolTip;
    private static readonly Brush foreGroundEnable ;
    private static readonly Brush foreGroundDisable;

    /// <summary>
    /// Text changes do not raise SizeChanged, so a value-changed hook on Text re-checks truncation;
    /// it is attached on load and removed on unload so the descriptor does not keep an unloaded
    /// block alive.
    /// </summary>
    private void onTruncatedTexBlock_Loaded(object sender, RoutedEventArgs e)
    {
        propertyDescriptor = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock));
        propertyDescriptor?.AddValueChanged(this, onTruncatedTextBlock_SizeChanged);
    }

    private void onTruncatedTexBlock_Unloaded(object sender, RoutedEventArgs e)
    {
        propertyDescriptor?.RemoveValueChanged(this, onTruncatedTextBlock_SizeChanged);
        propertyDescriptor = null;
    }

    private void onTruncatedTextBlock_SizeChanged(object sender, EventArgs e)
    {
        SetTextWithTooltip(this);
    }

    private void onTruncatedTextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        SetTextWithTooltip(this);
    }

    private void onTruncatedTextBlock_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        Foreground = IsEnabled ? GetEnabledBrush() : GetDisabledBrush();
    }

    private static void SetTextWithTooltip(EllipsisTextBlock textBlock)
    {
        // Skips blocks with no text, no layout width yet, wrapping turned on, or tooltips switched
        // off; a tooltip set here earlier is cleared in these cases.
        if (string.IsNullOrEmpty(textBlock.Text) || textBlock.ActualWidth == 0 ||
            textBlock.TextWrapping != TextWrapping.NoWrap || !textBlock.IsTruncationEnabled())
        {
            ClearAutoToolTip(textBlock);
            return;
        }

        // Measuring with unlimited space gives the width the whole text would need; a smaller
        // actual width means the text is cut off.
        textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
        var textBlockWidth = textBlock.DesiredSize.Width;
        if (textBlock.ActualWidth < textBlockWidth)
        {
            // The tooltip text is itself shortened to 150 characters.
            textBlock.autoToolTip = StringUtil.AbbreviateWithEllipsis(textBlock.Text, 150);
            ToolTipService.SetToolTip(textBlock, textBlock.autoToolTip);
        }
        else
        {
            ToolTipService.SetToolTip(textBlock, null);
        }
    }

    private static void ClearAutoToolTip(EllipsisTextBlock textBlock)
    {
        if (textBlock.autoToolTip != null && ReferenceEquals(ToolTipService.GetToolTip(textBlock), textBlock.autoToolTip))
        {
            ToolTipService.SetToolTip(textBlock, null);
        }

        textBlock.autoToolTip = null;
    }

    public bool IsTruncationEnabled()
    {
        return enableTooltipOnTruncatedText;
    }

    public void SetTruncationEnabled(bool value)
    {
        enableTooltipOnTruncatedText = value;
    }

    public static Brush GetEnabledBrush()
    {
        return foreGroundEnable;
    }

    public static Brush GetDisabledBrush()
    {
        return foreGroundDisable;
    }
}
