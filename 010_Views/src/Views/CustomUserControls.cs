/*
 * Builds two small WPF controls out of a code-built Grid. IconLabel is a drag-initiating button
 * whose content is a grid holding an icon Image and an EllipsisTextBlock. Setting Orientation or
 * IconAfterText rebuilds that grid through ArrangeParts: the icon goes in an Auto column or row
 * and the text in a Star one. The Image and Text dependency properties forward their new values to
 * SetImageSource and SetText through change callbacks. ShowBadge overlays a second image in the
 * icon's cell, and each rebuild discards it. StackedRowPanel appends Auto-height rows to a
 * two-column grid inside a scroller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

internal class IconLabel : DragInitiatingButton
{
    private readonly Image _icon;
    private Image? _badge;
    private readonly EllipsisTextBlock _text;
    private readonly Grid _grid;
    private int _iconSpacing;
    private int _textMargin;
    private int _textLeftMargin;
    private int _textRightMargin;
    private Orientation _orientation;
    private bool _iconAfterText;

    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(ResourceStrings.ResolveString(548656417), typeof(ImageSource), typeof(IconLabel), new UIPropertyMetadata(null, OnImageChanged));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(ResourceStrings.ResolveString(548639935), typeof(string), typeof(IconLabel), new UIPropertyMetadata(null, OnTextChanged));

    public IconLabel()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;

        _grid = new Grid();
        Content = _grid;

        // CreateIcon is virtual and runs inside this constructor, so an override runs before any
        // derived constructor body and cannot rely on fields that constructor sets.
        _icon = CreateIcon();
        _icon.Stretch = Stretch.Fill;
        RenderOptions.SetBitmapScalingMode(_icon, BitmapScalingMode.HighQuality);

        _text = ControlFactory.CreateTextLabel(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
        // Sets both horizontal sides to 5 but leaves _textLeftMargin and _textRightMargin at 0.
        TextMargin = 5;

        // FindResource throws if either key cannot be resolved from this element's resource scope,
        // so the control cannot be built without these resources.
        Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548539475));
        FocusVisualStyle = (Style)FindResource(ResourceStrings.ResolveString(548539514));

        IsEnabledChanged += (_, _) =>
                            {
                                // A disabled label shows its icon at 30% opacity and switches the
                                // text to the disabled foreground.
                                _icon.Opacity = IsEnabled ? 1.0 : 0.3;
                                _text.Foreground = IsEnabled ? EllipsisTextBlock.GetEnabledForeground() : EllipsisTextBlock.GetDisabledForeground();
                            };

        // This must come last because its setter calls ArrangeParts, which puts _icon and _text
        // into the grid. The grid stays empty until this line, even though Horizontal is already
        // the field's default.
        Orientation = Orientation.Horizontal;
    }

    /// <summary>
    /// The default icon is 16 by 16, left-aligned and vertically centred. ArrangeParts later resets
    /// the alignment for the chosen orientation.
    /// </summary>
    protected virtual Image CreateIcon()
    {
        return ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
    }

    public double IconWidth
    {
        get { return _icon.Width; }
        set { _icon.Width = value; }
    }

    /// <summary>
    /// ShowBadge reads this height to place the badge against the icon's lower edge.
    /// </summary>
    public double IconHeight
    {
        get { return _icon.Height; }
        set { _icon.Height = value; }
    }

    /// <summary>
    /// The margin is applied at set time and again by each horizontal layout; the vertical layout
    /// overwrites it with a uniform 2.
    /// </summary>
    public int IconSpacing
    {
        get { return _iconSpacing; }
        set
        {
            _iconSpacing = value;
            if (Orientation == Orientation.Horizontal)
            {
                // With the icon after the text, spacing goes only on the icon's right side;
                // otherwise it goes on both sides.
                _icon.Margin = IconAfterText ? new Thickness(0, 0, _iconSpacing, 0) : new Thickness(_iconSpacing, 0, _iconSpacing, 0);
                return;
            }
            // In vertical mode the spacing goes above the icon, but only until the next
            // ArrangeParts replaces it.
            _icon.Margin = new Thickness(0, _iconSpacing, 0, 0);
        }
    }

    /// <summary>
    /// Whichever of the three margin setters runs last decides the text margin. This setter does
    /// not update the stored left and right values, so after TextMargin = 5, setting TextLeftMargin
    /// = 8 gives a margin of 8,0,0,0.
    /// </summary>
    public int TextMargin
    {
        get { return _textMargin; }
        set
        {
            _textMargin = value;
            _text.Margin = new Thickness(_textMargin, 0, _textMargin, 0);
        }
    }

    public int TextLeftMargin
    {
        get { return _textLeftMargin; }
        set
        {
            _textLeftMargin = value;
            _text.Margin = new Thickness(_textLeftMargin, 0, TextRightMargin, 0);
        }
    }

    public int TextRightMargin
    {
        get { return _textRightMargin; }
        set
        {
            _textRightMargin = value;
            _text.Margin = new Thickness(TextLeftMargin, 0, _textRightMargin, 0);
        }
    }

    public Orientation Orientation
    {
        get { return _orientation; }
        // Every assignment rebuilds the grid, even one with an unchanged value, and so drops any
        // shown badge.
        set
        {
            _orientation = value;
            ArrangeParts();
        }
    }

    public bool IconAfterText
    {
        get { return _iconAfterText; }
        set
        {
            _iconAfterText = value;
            ArrangeParts();
        }
    }

    /// <summary>
    /// Writes the text block directly, so the Text dependency property is not updated and its
    /// getter can differ from what is shown.
    /// </summary>
    public void SetText(string text)
    {
        _text.Text = text;
    }

    public void SetImageSource(ImageSource source)
    {
        _icon.Source = source;
    }

    public bool IsIconVisible()
    {
        // Both Hidden and Collapsed count as not visible.
        return _icon.Visibility == Visibility.Visible;
    }

    public void SetIconVisible(bool visible)
    {
        WpfUtil.SetVisibility(visible, _icon);
    }

    public double TextFontSize
    {
        get { return _text.FontSize; }
        set { _text.FontSize = value; }
    }

    public bool IsTextWrapped()
    {
        return _text.TextWrapping == TextWrapping.Wrap;
    }

    public void SetTextWrapped(bool wrapped)
    {
        _text.TextWrapping = wrapped ? TextWrapping.Wrap : TextWrapping.NoWrap;
    }

    public bool IsTextTrimmed()
    {
        // Only CharacterEllipsis counts as trimmed; WordEllipsis reads as false.
        return _text.TextTrimming == TextTrimming.CharacterEllipsis;
    }

    public void SetTextTrimmed(bool trimmed)
    {
        _text.TextTrimming = trimmed ? TextTrimming.CharacterEllipsis : TextTrimming.None;
    }

    /// <summary>
    /// Rebuilds the grid from scratch, which also removes any badge from the grid; _badge is
    /// reset so that ShowBadge can add it again.
    /// </summary>
    private void ArrangeParts()
    {
        _grid.ColumnDefinitions.Clear();
        _grid.RowDefinitions.Clear();
        _grid.Children.Clear();
        _badge = null;

        if (Orientation == Orientation.Horizontal)
        {
            _icon.HorizontalAlignment = HorizontalAlignment.Left;
            _icon.VerticalAlignment = VerticalAlignment.Center;
            _icon.Margin = IconAfterText ? new Thickness(0, 0, _iconSpacing, 0) : new Thickness(_iconSpacing, 0, _iconSpacing, 0);
            _text.TextAlignment = TextAlignment.Left;

            // In these grid calls the first number is the column and the second is the row. With
            // the icon after the text, the text fills Star column 0 and the icon sits in Auto
            // column 1.
            if (IconAfterText)
            {
                WpfUtil.AddGridColumns(_grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
                WpfUtil.AddToGrid(_icon, _grid, 1, 0, 1, 1);
                WpfUtil.AddToGrid(_text, _grid, 0, 0, 1, 1);
                return;
            }

            WpfUtil.AddGridColumns(_grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            WpfUtil.AddToGrid(_icon, _grid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(_text, _grid, 1, 0, 1, 1);
            return;
        }

        // In vertical mode the icon is centred at the top with a fixed margin of 2, and the text
        // is centred below it or above it.
        _icon.HorizontalAlignment = HorizontalAlignment.Center;
        _icon.VerticalAlignment = VerticalAlignment.Top;
        _icon.Margin = new Thickness(2);
        _text.TextAlignment = TextAlignment.Center;

        if (IconAfterText)
        {
            WpfUtil.AddGridRows(_grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddToGrid(_icon, _grid, 0, 1, 1, 1);
            WpfUtil.AddToGrid(_text, _grid, 0, 0, 1, 1);
            return;
        }

        WpfUtil.AddGridRows(_grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
        WpfUtil.AddToGrid(_icon, _grid, 0, 0, 1, 1);
        WpfUtil.AddToGrid(_text, _grid, 0, 1, 1, 1);
    }

    public void ShowBadge(ImageSource badge)
    {
        // Does nothing when a badge with the same source is already shown. The badge argument must
        // not be null, because its Height is read.
        if (_badge == null || _badge.Source != badge)
        {
            // Picks the cell that holds the icon: column 1 only for horizontal with the icon after
            // the text, and row 1 only for vertical with the icon after the text.
            int column = Orientation == Orientation.Horizontal && IconAfterText ? 1 : 0;
            int row = Orientation == Orientation.Vertical && IconAfterText ? 1 : 0;
            // Aligns the badge's bottom with the icon's bottom, then shifts it 5 down. For
            // example, a 16-high icon and an 8-high badge source give top 8 and a margin top of
            // 13.
            double top = IconHeight - badge.Height;
            // Converts the icon's position in the grid to an offset within its own cell by
            // subtracting column 1's offset. The badge then sits 5 left of the icon.
            double left = _icon.TranslatePoint(new Point(0, 0), _grid).X - (column == 1 ? _grid.ColumnDefinitions[1].Offset : 0);
            var margin = new Thickness(left - 5, top + 5, 0, 0);

            if (_badge == null)
            {
                _badge = ControlFactory.CreateImage(badge, 16, 16, margin, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                // Placed in the cell that holds the icon, whichever side of the text it is on.
                WpfUtil.AddToGrid(_badge, _grid, column, row, 1, 1);
                return;
            }

            if (_badge.Source != badge)
            {
                _badge.Source = badge;
                _badge.Margin = margin;
            }
        }
    }

    /// <summary>
    /// Does nothing when no badge is shown.
    /// </summary>
    public void HideBadge()
    {
        if (_badge != null)
        {
            _grid.Children.Remove(_badge);
            _badge = null;
        }
    }

    public ImageSource Image
    {
        get { return (ImageSource)GetValue(ImageProperty); }
        set { SetValue(ImageProperty, value); }
    }

    /// <summary>
    /// The as-cast turns any value that is not an ImageSource into null, which clears the icon.
    /// </summary>
    private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((IconLabel)d).SetImageSource(e.NewValue as ImageSource);
    }

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((IconLabel)d).SetText(e.NewValue as string);
    }
}

/// <summary>
/// Rows only accumulate until ClearRows. Header rows span both columns, plain text rows use column
/// 0, pair rows put the caption in column 0 and the value in column 1, and highlighted rows use
/// column 1 only.
/// </summary>
internal sealed class StackedRowPanel : UserControl
{
    private readonly Grid _grid = new();

    public StackedRowPanel()
    {
        WpfUtil.AddGridColumns(_grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
        Content = ControlFactory.CreateContentScroller(_grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
    }

    public void ClearRows()
    {
        _grid.RowDefinitions.Clear();
        _grid.Children.Clear();
    }

    public void AddHeaderRow(string text)
    {
        // An empty or null header adds no row at all.
        if (!string.IsNullOrEmpty(text))
        {
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(text, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, true, null, null), _grid, 0, _grid.RowDefinitions.Count - 1, 2, 1);
        }
    }

    public void AddTextRow(string text)
    {
        // The row is added even for empty text, leaving an Auto row with no child.
        _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (!string.IsNullOrEmpty(text))
        {
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(text, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);
        }
    }

    public void AddTextPairRow(string caption, string value)
    {
        _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        if (!string.IsNullOrEmpty(caption))
        {
            // The caption passes through StringUtil.AppendIfNotEndsWith with a resolved suffix.
            // The value, in the next block, is created with a different flag from the caption.
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(StringUtil.AppendIfNotEndsWith(caption, ResourceStrings.ResolveString(548610049), false), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null), _grid, 0, _grid.RowDefinitions.Count - 1, 1, 1);
        }
        if (!string.IsNullOrEmpty(value))
        {
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(value, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null), _grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);
        }
    }

    public void AddHighlightedRow(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The highlight brush comes from FindResource, which throws if the key is not found.
            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(text, new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, (Brush)FindResource(ResourceStrings.ResolveString(548637001)), null), _grid, 1, _grid.RowDefinitions.Count - 1, 1, 1);
        }
    }

    /// <summary>
    /// Counts children, not rows, so a panel holding only empty text rows still reports empty.
    /// </summary>
    public bool IsEmpty()
    {
        return _grid.Children.Count == 0;
    }
}
