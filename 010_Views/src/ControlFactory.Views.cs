#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Morph.Controls;

/// <summary>
/// The builders under the names and argument orders the analysis tab header and the module bar items call them by.
/// </summary>
internal static partial class ControlFactory
{
    public static DockPanel NewDockPanel(bool lastChildFill, Thickness? margin, Brush? bckg) => CreateDockPanel(lastChildFill, margin, bckg);

    public static Image NewImage(ImageSource? img, double width, double height, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, string? tooltipText)
        => CreateImage(img, width, height, margin, horizontalAlignment, verticalAlignment, tooltipText);

    /// <summary>CreateImageButton without the image margin (none) and the focusable flag (focusable).</summary>
    public static ImageButton NewImageButton(ImageSource? img, string? tooltipText, double? width, double? height, double imgWidth, double imgHeight, Thickness? margin, Thickness? padding,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, string? templateName, dynamic? tag, RoutedEventHandler? clickHandler)
        => CreateImageButton(img, tooltipText, width, height, imgWidth, imgHeight, margin, padding, null, true, horizontalAlignment, verticalAlignment, templateName, tag, clickHandler);

    /// <summary>CreateTextBox with the change handler before the read-only flag, as these callers pass them.</summary>
    public static TextBox NewTextBox(string? text, double? width, double? height, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, TextChangedEventHandler? textChanged, bool readOnly)
        => CreateTextBox(text ?? string.Empty, width, height, margin, horizontalAlignment, verticalAlignment, readOnly, textChanged);

    /// <summary>CreateDropShadowEffect under the name the notification popup calls.</summary>
    public static DropShadowEffect CreateShadowEffect(double shadowDepth, double opacity) => CreateDropShadowEffect(shadowDepth, opacity);
}
