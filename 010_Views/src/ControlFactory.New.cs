#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// The builders under the names the progress bar, the run events panel and the parameter panel call them by.
/// </summary>
internal static partial class ControlFactory
{
    public static TextBlock NewTextBlock(string? text, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, bool wrapping, bool trimming, bool highlight = false, Brush? brush = null, double? fontSize = null)
        => CreateTextBlock(text, margin, horizontalAlignment, verticalAlignment, wrapping, trimming, highlight, brush, fontSize);

    /// <summary>
    /// A border around the child: thickness and brush given as XAML texts ("1", "Azure"), or a style by its resource key.
    /// </summary>
    public static Border NewBorder(UIElement child, string? thick = null, string? border = null, string? style = null)
    {
        var result = new Border { Child = child };
        if (!string.IsNullOrEmpty(thick))
            result.BorderThickness = (Thickness)new ThicknessConverter().ConvertFromInvariantString(thick)!;
        if (!string.IsNullOrEmpty(border))
            result.BorderBrush = (Brush)new BrushConverter().ConvertFromInvariantString(border)!;
        if (!string.IsNullOrEmpty(style))
            result.SetResourceReference(FrameworkElement.StyleProperty, style);
        return result;
    }
}
