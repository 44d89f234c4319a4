#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Controls;

/// <summary>
/// The unnamed Create calls of the 013 dialogs and panels (SelectionDialog, ItemToggleButton): the dock panel,
/// text block, text button and border makers under the one name their calls use; and the scroller and check box of the 013
/// lists (CheckBoxListControl), which are the drag-aware controls of App.Controls where the 010 makers give a
/// ScrollHost and a CheckBoxEx.
/// </summary>
internal static partial class ControlFactory
{
    public static DockPanel Create(bool lastChildFill, Thickness? margin, Brush? bckg) =>
        CreateDockPanel(lastChildFill, margin, bckg);

    public static TextBlock Create(string? text, Thickness? margin, HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment, bool wrapping, bool trimming, bool highlight, Brush? brush, double? fontSize) =>
        CreateTextBlock(text, margin, horizontalAlignment, verticalAlignment, wrapping, trimming, highlight, brush, fontSize);

    public static Button Create(string text, double? width, double? height, Thickness? margin, Thickness? padding,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? clickHandler) =>
        CreateButton(text, width, height, margin, padding, horizontalAlignment, verticalAlignment, clickHandler);

    public static Border Create(UIElement content, string? backgroundResourceKey, string? borderResourceKey,
        Thickness? borderThickness, Thickness? margin, CornerRadius? cornerRadius, Thickness? padding) =>
        CreateBorder(content, backgroundResourceKey, borderResourceKey, borderThickness, margin, cornerRadius, padding);

    public static DragScrollViewer CreateScrollViewer(object content, bool canContentScroll, Thickness? margin,
        ScrollBarVisibility hbar, ScrollBarVisibility vbar, Brush? bckg)
    {
        var result = new DragScrollViewer
        {
            HorizontalScrollBarVisibility = hbar,
            VerticalScrollBarVisibility = vbar,
            Focusable = false,
            Content = content,
            CanContentScroll = canContentScroll
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (bckg != null)
            result.Background = bckg;

        return result;
    }

    public static DragCheckBox CreateDragCheckBox(object content, bool? isChecked, Thickness? margin, object? tag,
        HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler? checkHandler,
        RoutedEventHandler? uncheckHandler)
    {
        var result = new DragCheckBox
        {
            Content = content,
            IsChecked = isChecked,
            Padding = new Thickness(5, 0, 0, 0),
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            Tag = tag
        };

        if (margin.HasValue)
            result.Margin = margin.Value;

        if (checkHandler != null)
            result.Checked += checkHandler;

        if (uncheckHandler != null)
            result.Unchecked += uncheckHandler;

        return result;
    }

    /// <summary>
    /// A menu item with an icon (header, image, tooltip, tag, click handler), as the launcher parameter list makes its
    /// menu: the App.Controls icon item, made as <see cref="CreateIconMenuItem"/>
    /// makes the 010 one.
    /// </summary>
    public static IconMenuItem CreateAppIconMenuItem(string header, ImageSource? img, string? tooltip, object? tag, RoutedEventHandler? clickHandler)
    {
        var result = new IconMenuItem
        {
            Header = Morph.Wpf.Common.Utils.WpfUtil.RemoveMnemonic(header),
            ToolTip = tooltip,
            IconImage = img,
            Tag = tag
        };

        if (clickHandler != null)
            result.Click += clickHandler;

        return result;
    }
}
