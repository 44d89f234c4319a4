/*
 * A button-like control that lays out an image and a text block in a two-cell Grid, either side by
 * side or stacked, with the text optionally placed before the image. Changing Orientation or the
 * reversed flag rebuilds the grid through RecalibrateLayout, which clears every child, so an
 * overlay added by ShowOverlayImage is dropped on each relayout. The Image and Text dependency
 * properties forward changes to SetImage and SetText, which makes them bindable. Margin, font,
 * wrapping and trimming settings write straight to the inner elements, and disabling the control
 * dims the image and swaps the text brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed class IconTextControl : DragButton
{
    private readonly Image aImg;
    private Image aGlassImg;
    private readonly TextBlock lTextBlock;
    private readonly Grid lGrid;
    private int aImageMargin;
    private int lTextMargin;
    private int lTextLeft;
    private int lTextRight;
    private Orientation lOrientation;
    private bool lIsTextBeforeImage;

    public IconTextControl()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
        lGrid = new Grid();
        Content = lGrid;
        aImg = CreateImage();
        aImg.Stretch = Stretch.Uniform;
        RenderOptions.SetBitmapScalingMode(aImg, BitmapScalingMode.HighQuality);
        lTextBlock = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);

        TextMargin = 5;
        // FindResource throws if either resource key cannot be found from this control.
        Template = (ControlTemplate)FindResource("CustomItemContainerTemplate");
        FocusVisualStyle = (Style)FindResource("ListBoxItemFocusVisual");
        IsEnabledChanged += CustomItemContainerOnEnable;
        // The grid stays empty until this setter runs RecalibrateLayout, which it does even when
        // the value equals the default, so this line is what adds the image and the text.
        Orientation = Orientation.Horizontal;
    }

    public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(IconTextControl),
            new UIPropertyMetadata(null, SetImage));

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(IconTextControl),
            new UIPropertyMetadata(null, SetText));

    private void CustomItemContainerOnEnable(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Disabled state shows the image at 30% opacity and switches the text to the disabled
        // brush; enabling restores full opacity.
        aImg.Opacity = IsEnabled ? 1 : 0.3;
        lTextBlock.Foreground = IsEnabled ? EllipsisTextBlock.GetEnabledBrush() : EllipsisTextBlock.GetDisabledBrush();
    }

    protected Image CreateImage()
    {
        return ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
    }

    public double IconWidth {
        get => aImg.Width;
        set => aImg.Width = value;
    }

    public double IconHeight {
        get => aImg.Height;
        set => aImg.Height = value;
    }

    public int IconSpacing {
        get => aImageMargin;
        set
        {
            aImageMargin = value;
            // Horizontal reversed layout keeps only a right margin: IconSpacing 4 gives
            // Thickness(0,0,4,0) instead of (4,0,4,0). Vertical layout puts the spacing above the
            // image. The margin is applied only here, so a later change of Orientation or reversal
            // does not reapply it, and RecalibrateLayout sets a fixed margin of 2 in vertical
            // layout.
            if (Orientation == Orientation.Horizontal) {
                aImg.Margin = IsReversed() ? new Thickness(0, 0, aImageMargin, 0) : new Thickness(aImageMargin, 0, aImageMargin, 0);
            } else {
                aImg.Margin = new Thickness(0, aImageMargin, 0, 0);
            }
        }
    }

    public int TextMargin {
        get => lTextMargin;
        set
        {
            lTextMargin = value;
            // TextMargin, SetTextLeftMargin and SetTextRightMargin all write the same Margin.
            // TextMargin does not update lTextLeft or lTextRight, so a later SetTextLeftMargin
            // rebuilds both sides from the stored right value, which is 0 unless it was set.
            lTextBlock.Margin = new Thickness(lTextMargin, 0, lTextMargin, 0);
        }
    }

    public int GetTextLeftMargin()
    {
        return lTextLeft;
    }

    public void SetTextLeftMargin(int value)
    {
        lTextLeft = value;
        lTextBlock.Margin = new Thickness(lTextLeft, 0, GetTextRightMargin(), 0);
    }

    public int GetTextRightMargin()
    {
        return lTextRight;
    }

    public void SetTextRightMargin(int value)
    {
        lTextRight = value;
        lTextBlock.Margin = new Thickness(GetTextLeftMargin(), 0, lTextRight, 0);
    }

    public Orientation Orientation
    {
        get => lOrientation;
        set
        {
            lOrientation = value;
            RecalibrateLayout();
        }
    }

    public bool IsReversed()
    {
        return lIsTextBeforeImage;
    }

    public void SetReversed(bool value)
    {
        lIsTextBeforeImage = value;
        RecalibrateLayout();
    }

    public void SetText(string text)
    {
        lTextBlock.Text = text;
    }

    public void SetImage(ImageSource source)
    {
        aImg.Source = source;
    }

    public bool IsImageVisible()
    {
        return aImg.Visibility == Visibility.Visible;
    }

    public void SetImageVisible(bool displayImage)
    {
        WpfUtil.SetVisibility(displayImage, aImg);
    }

    public double TextFontSize
    {
        get => lTextBlock.FontSize;
        set => lTextBlock.FontSize = value;
    }

    public bool IsTextWrapping()
    {
        return lTextBlock.TextWrapping == TextWrapping.Wrap;
    }

    public void SetTextWrapping(bool wrap)
    {
        lTextBlock.TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
    }

    public bool IsTextTrimmed()
    {
        return lTextBlock.TextTrimming == TextTrimming.CharacterEllipsis;
    }

    public void SetTextTrimmed(bool trim)
    {
        lTextBlock.TextTrimming = trim ? TextTrimming.CharacterEllipsis : TextTrimming.None;
    }

    private void RecalibrateLayout()
    {
        // Rebuilds the grid from scratch: a Star cell takes the remaining space for the text, and
        // an Auto cell is sized to the image.
        lGrid.ColumnDefinitions.Clear();
        lGrid.RowDefinitions.Clear();
        lGrid.Children.Clear();
        // Clearing the children has already removed any overlay, so the reference is dropped and
        // ShowOverlayImage will create a new one.
        aGlassImg = null;

        if (Orientation == Orientation.Horizontal)
        {
            aImg.HorizontalAlignment = HorizontalAlignment.Left;
            aImg.VerticalAlignment = VerticalAlignment.Center;
            lTextBlock.TextAlignment = TextAlignment.Left;
            if (IsReversed())
            {
                WpfUtil.AddGridColumns(lGrid, new []{new GridLength(1, GridUnitType.Star), GridLength.Auto});
                WpfUtil.AddToGrid(aImg, lGrid, 1, 0);
                WpfUtil.AddToGrid(lTextBlock, lGrid, 0, 0);
            }
            else
            {
                WpfUtil.AddGridColumns(lGrid, new []{GridLength.Auto, new GridLength(1, GridUnitType.Star)});
                WpfUtil.AddToGrid(aImg, lGrid, 0, 0);
                WpfUtil.AddToGrid(lTextBlock, lGrid, 1, 0);
            }
        }
        else
        {
            aImg.HorizontalAlignment = HorizontalAlignment.Center;
            aImg.VerticalAlignment = VerticalAlignment.Top;
            aImg.Margin = new Thickness(2);
            lTextBlock.TextAlignment = TextAlignment.Center;
            if (IsReversed())
            {
                WpfUtil.AddGridRows(lGrid, new []{new GridLength(1, GridUnitType.Star), GridLength.Auto});
                WpfUtil.AddToGrid(aImg, lGrid, 0, 1);
                WpfUtil.AddToGrid(lTextBlock, lGrid, 0, 0);
            }
            else
            {
                WpfUtil.AddGridRows(lGrid, new []{GridLength.Auto, new GridLength(1, GridUnitType.Star)});
                WpfUtil.AddToGrid(aImg, lGrid, 0, 0);
                WpfUtil.AddToGrid(lTextBlock, lGrid, 0, 1);
            }
        }
    }

    public void ShowOverlayImage(ImageSource imageSource)
    {
        // The overlay is placed in cell (0,0) on top of the existing content and positioned by its
        // margin. Left is the image's x offset in the grid minus 5, and top is IconHeight minus
        // the overlay height plus 5: a 16-high icon with a 10-high overlay gives a top of 11.
        // Showing the same source again changes nothing; a different source updates the existing
        // overlay in place.
        if (aGlassImg == null || aGlassImg.Source != imageSource)
        {
            var top = IconHeight - imageSource.Height;
            var left = aImg.TranslatePoint(new Point(0, 0), lGrid).X;
            var margin = new Thickness(left - 5, top + 5, 0, 0);
            if (aGlassImg == null)
            {
                aGlassImg = ControlFactory.CreateImage(imageSource, 16, 16, margin, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                WpfUtil.AddToGrid(aGlassImg, lGrid, 0, 0);
                return;
            }

            if (aGlassImg.Source != imageSource)
            {
                aGlassImg.Source = imageSource;
                aGlassImg.Margin = margin;
            }
        }
    }

    public void HideOverlayImage()
    {
        if (aGlassImg != null)
        {
            lGrid.Children.Remove(aGlassImg);
            aGlassImg = null;
        }
    }

    public ImageSource Image
    {
        get => (ImageSource)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    /// <summary>
    /// Property-changed callback for ImageProperty that forwards the new value to the instance
    /// SetImage, so a binding on Image updates the inner image.
    /// </summary>
    private static void SetImage(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        ((IconTextControl)dependencyObject).SetImage(args.NewValue as ImageSource);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>
    /// Property-changed callback for TextProperty that pushes the new value into the inner text
    /// block.
    /// </summary>
    private static void SetText(DependencyObject dependencyObject,DependencyPropertyChangedEventArgs args)
    {
        ((IconTextControl)dependencyObject).SetText(args.NewValue as string);
    }
}
