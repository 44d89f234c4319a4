#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// The builders under the names and in the forms the progress bar, the run events panel, the parameter panel and the
/// column profile call them by.
/// </summary>
internal static partial class ControlFactory
{
    public static TextBlock NewTextBlock(string? text, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, bool wrapping, bool trimming, bool highlight = false, Brush? brush = null, double? fontSize = null)
        => CreateTextBlock(text, margin, horizontalAlignment, verticalAlignment, wrapping, trimming, highlight, brush, fontSize);

    /// <summary>
    /// The text box with the change handler before the read-only flag, as the column profile and the command parameter
    /// editors call it: the styled action text box of <see cref="CreateStyledTextBox{T}"/> (the editors keep it as an
    /// <see cref="App.Controls.ActionTextBox"/> and set its action).
    /// </summary>
    public static App.Controls.ActionTextBox CreateTextBox(string text, double? width, double? height, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextChangedEventHandler? textChanged, bool readOnly)
        => CreateStyledTextBox<App.Controls.ActionTextBox>(text, width, height ?? double.NaN, margin, horizontalAlignment, verticalAlignment, textChanged, readOnly);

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

    /// <summary>
    /// A scroll viewer around the content with the two bar visibilities, as the run events panel calls it: the
    /// <see cref="CreateScrollViewer(object, bool, ScrollBarVisibility, ScrollBarVisibility)"/> one, scrolling by pixels.
    /// </summary>
    public static Views.AutoScrollViewer NewScrollViewer(object content, ScrollBarVisibility scrollX, ScrollBarVisibility scrollY)
        => CreateScrollViewer(content, false, scrollX, scrollY);
}
