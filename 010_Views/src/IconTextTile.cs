/*
 * Builds a tile on a grid with two rows and two columns. Its icon part is a bordered canvas
 * holding the image, a thin selection line, a small note mark and, when set, a badge. A text block
 * is added to the grid only while the text is non-empty. The size setters keep the image, canvas,
 * border and dashed selection rectangle in step, and while selected that rectangle, drawn through
 * a VisualBrush, becomes the border brush. The Image and Text setters both end in
 * UpdateTextLayout, so the text's margin and alignment follow whether an icon is present.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Wpf.Common.Utils;

/// <summary>
/// A tile that shows an icon with an optional badge, note mark and text.
/// </summary>
internal sealed class IconTextTile : Grid
{
    private readonly Border iconBorder;
    private readonly Image iconImage;
    private Image badgeImage;
    private readonly Image noteMark;
    private TextBlock textBlock;
    private readonly Canvas iconCanvas;
    private readonly Rectangle selectionLine;
    private readonly VisualBrush selectionBrush;
    private readonly Rectangle selectionRectangle;
    private bool isSelected;
    private int textLines;

    public IconTextTile()
    {
        WpfUtil.AddGridRows(this, new GridLength[] { GridLength.Auto, new GridLength(1d, GridUnitType.Star) });
        WpfUtil.AddGridColumns(this, new GridLength[] { GridLength.Auto, new GridLength(1d, GridUnitType.Star) });

        // FindResource throws when the key is not found, so these brushes must be reachable from
        // the tile when it is constructed.
        selectionRectangle = new Rectangle
        {
            StrokeDashArray = new DoubleCollection { 3d, 3d },
            StrokeThickness = 1d,
            Stroke = (Brush)FindResource(ResourceStrings.ResolveString(548571885))
        };
        selectionBrush = new VisualBrush { Visual = selectionRectangle };

        iconCanvas = new Canvas { Margin = new Thickness(3d) };

        iconImage = new Image { Stretch = Stretch.Fill };
        iconCanvas.Children.Add(iconImage);
        Canvas.SetLeft(iconImage, 0d);
        Canvas.SetTop(iconImage, 0d);

        selectionLine = new Rectangle
        {
            Width = 1d,
            VerticalAlignment = VerticalAlignment.Stretch,
            Fill = (Brush)FindResource(ResourceStrings.ResolveString(548571795))
        };
        iconCanvas.Children.Add(selectionLine);
        // The negative offsets place the line left of and above the canvas; a Canvas does not clip
        // to its bounds by default, so the line still draws.
        Canvas.SetLeft(selectionLine, -6d);
        Canvas.SetTop(selectionLine, -3d);

        noteMark = new Image { Width = 5d, Height = 5d };
        iconCanvas.Children.Add(noteMark);
        // Fixed at 21 from the left, which is near the top-right corner of the default 24-wide
        // icon; it does not follow SetIconWidth.
        Canvas.SetLeft(noteMark, 21d);
        Canvas.SetTop(noteMark, -3d);

        iconBorder = new Border
        {
            Child = iconCanvas,
            BorderThickness = new Thickness(1d),
            VerticalAlignment = VerticalAlignment.Center
        };
        WpfUtil.AddToGrid(iconBorder, this, 0, 0, 1, 1);

        // Called after every part exists, because the size setters write to the image, canvas,
        // border, selection rectangle and selection line.
        SetIconWidth(24d);
        SetIconHeight(24d);
        SetSelectionLineVisible(false);
        SetNoteMarkVisible(false);

        IsEnabledChanged += OnIsEnabledChanged;
    }

    private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        iconImage.Opacity = IsEnabled ? 1d : 0.3;
        if (textBlock != null)
        {
            textBlock.Foreground = IsEnabled
                ? (Brush)FindResource(ResourceStrings.ResolveString(548664223))
                : (Brush)FindResource(ResourceStrings.ResolveString(548637001));
        }
    }

    private void UpdateTextLayout()
    {
        bool hasImage = iconImage.Source != null;
        if (textBlock != null)
        {
            // With an icon, the text sits 10 units from it and is left-aligned; without one, it is
            // centered with no margin.
            textBlock.Margin = new Thickness(hasImage ? 10 : 0, 0d, 0d, 0d);
            textBlock.TextAlignment = hasImage ? TextAlignment.Left : TextAlignment.Center;
        }
    }

    public ImageSource Image
    {
        get => iconImage.Source;
        set
        {
            iconImage.Source = value;
            // A null source hides the whole bordered icon, not just the image.
            WpfUtil.SetVisibility(iconImage.Source != null, new UIElement[] { iconBorder });
            UpdateTextLayout();
        }
    }

    public double GetIconWidth()
    {
        return iconImage.Width;
    }

    public void SetIconWidth(double width)
    {
        iconImage.Width = width;
        iconCanvas.Width = width;
        // Adds the canvas margins plus one more unit, so a width of 24 gives 24 + 3 + 3 + 1 = 31.
        // The selection rectangle copies this width so its dashes trace the border.
        iconBorder.Width = width + iconCanvas.Margin.Left + iconCanvas.Margin.Right + 1d;
        selectionRectangle.Width = iconBorder.Width;
    }

    public double GetIconHeight()
    {
        return iconImage.Height;
    }

    public void SetIconHeight(double height)
    {
        iconImage.Height = height;
        iconCanvas.Height = height;
        iconBorder.Height = height + iconCanvas.Margin.Top + iconCanvas.Margin.Bottom + 1d;
        selectionRectangle.Height = iconBorder.Height;
        // The selection line takes the full border height, which is 31 for a 24-high icon.
        selectionLine.Height = iconBorder.Height;
    }

    public ImageSource GetBadgeImage()
    {
        return badgeImage?.Source;
    }

    public void SetBadgeImage(ImageSource source)
    {
        if (source != null)
        {
            if (badgeImage == null)
            {
                badgeImage = new Image();
                iconCanvas.Children.Add(badgeImage);
                badgeImage.Width = 16d;
                badgeImage.Height = 16d;
                Canvas.SetLeft(badgeImage, 0d);
                // Placed once, at creation: with a 24-high icon the top is 24 - 16 + 3 = 11. A
                // later SetIconHeight does not move it.
                Canvas.SetTop(badgeImage, GetIconHeight() - badgeImage.Height + 3d);
            }

            badgeImage.Source = source;
            return;
        }

        if (badgeImage != null)
        {
            // A null source removes the badge image, so the next non-null source creates and
            // positions a new one.
            iconCanvas.Children.Remove(badgeImage);
            badgeImage = null;
        }
    }

    public string Text
    {
        get => textBlock?.Text;
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (textBlock == null)
                {
                    textBlock = new TextBlock
                    {
                        VerticalAlignment = VerticalAlignment.Center,
                        TextWrapping = TextWrapping.Wrap,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    // The layout is set before the block joins the grid. OnIsEnabledChanged only
                    // runs on changes, so a tile that is already disabled gets the disabled brush
                    // here.
                    UpdateTextLayout();
                    if (!IsEnabled)
                    {
                        textBlock.Foreground = (Brush)FindResource(ResourceStrings.ResolveString(548637001));
                    }
                    WpfUtil.AddToGrid(textBlock, this, 1, 0, 1, 1);
                }

                textBlock.Text = value;
                return;
            }

            if (textBlock != null)
            {
                // Null or empty text drops the block and returns the first row to automatic
                // height, which undoes SetTextLines.
                Children.Remove(textBlock);
                RowDefinitions[0].Height = GridLength.Auto;
                textBlock = null;
            }
        }
    }

    public int GetTextLines()
    {
        return textLines;
    }

    public void SetTextLines(int lines)
    {
        textLines = lines;
        // Each line is given 16 units, so 2 lines make the first row 32 high.
        RowDefinitions[0].Height = new GridLength(textLines * 16);
    }

    public bool IsSelected()
    {
        return isSelected;
    }

    public void SetSelected(bool selected)
    {
        isSelected = selected;
        // Selected tiles draw the dashed rectangle, through the VisualBrush, as their border.
        iconBorder.BorderBrush = isSelected ? selectionBrush : Brushes.Transparent;
    }

    public bool IsSelectionLineVisible()
    {
        return selectionLine.Visibility == Visibility.Visible;
    }

    public void SetSelectionLineVisible(bool visible)
    {
        WpfUtil.SetVisibility(visible, new UIElement[] { selectionLine });
    }

    public bool IsNoteMarkVisible()
    {
        return noteMark.Visibility == Visibility.Visible;
    }

    public void SetNoteMarkVisible(bool visible)
    {
        WpfUtil.SetVisibility(visible, new UIElement[] { noteMark });
        if (visible && noteMark.Source == null)
        {
            // The note image is loaded the first time the mark is shown and kept afterwards.
            noteMark.Source = Morph.Global.OverlayNoteMarkImageSource;
        }
    }
}
