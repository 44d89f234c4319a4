#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// The unnamed Create calls of the 013 dialogs and panels (SelectionDialog, ItemToggleButton): the dock panel,
/// text button and border makers under the one name their calls use.
/// </summary>
internal static partial class ControlFactory
{
    public static DockPanel Create(bool lastChildFill, Thickness? margin, Brush? bckg) =>
        CreateDockPanel(lastChildFill, margin, bckg);

    public static Button Create(string text, double? width, double? height, Thickness? margin, Thickness? padding,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? clickHandler) =>
        CreateButton(text, width, height, margin, padding, horizontalAlignment, verticalAlignment, clickHandler);

    public static Border Create(UIElement content, string? backgroundResourceKey, string? borderResourceKey,
        Thickness? borderThickness, Thickness? margin, CornerRadius? cornerRadius, Thickness? padding) =>
        CreateBorder(content, backgroundResourceKey, borderResourceKey, borderThickness, margin, cornerRadius, padding);
}
