/*
 * A toggle button whose content is a grid, with a 16x16 image and a text block built alongside it,
 * and whose image switches among three optional sources. Checking shows imageMouseOn, unchecking
 * shows imageNormal, and pointer entry shows imageOver. When the pointer leaves, it falls back to
 * the source that matches the checked state, or to the other one if that is missing. Each switch
 * on check, uncheck or entry is skipped when its source is null, leaving whatever image is
 * currently shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;


internal sealed partial class ImageToggleButton : DragToggleButton
{
    readonly Image image;
    readonly TextBlock text;
    readonly Grid grid;
    int imageColumn;
    int textColumn;
    ImageSource imageMouseOn;
    ImageSource imageNormal;
    ImageSource imageOver;
    Orientation orientation;


    public ImageToggleButton()
    {
        backForeground = Brushes.Black;
        checkForeground = Brushes.Black;

        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;

        grid = new Grid();
        Content = grid;

        image = ControlFactory.CreateImage(null, 16, 16, new Thickness(2), HorizontalAlignment.Left, VerticalAlignment.Center, null);
        image.Stretch = Stretch.Fill;
        // The image is stretched to fill its 16x16 box, so high-quality scaling keeps icons of
        // other sizes smooth.
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);

        text = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null);

        // Both resources are looked up at construction, and FindResource throws if either key is
        // missing.
        Template = (ControlTemplate)FindResource("treeViewItemTemplate_item");
        FocusVisualStyle = (Style)FindResource("indiFocusVisualKey");

        OnCheckedOrMouse(string.Empty);
        IsEnabledChanged += OnCheckedOrMouse;
        OnCheckedOrMouse(Orientation.Horizontal);
    }


    Brush backForeground;
    Brush checkForeground;


    protected override void OnChecked(RoutedEventArgs e)
    {
        if (imageMouseOn != null)
            image.Source = imageMouseOn;

        base.OnChecked(e);
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        if (imageNormal != null)
            image.Source = imageNormal;

        base.OnUnchecked(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        if (imageOver != null)
            image.Source = imageOver;
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Assumes IsChecked is never null; reading Value of a null three-state value throws here.
        if (IsChecked.Value)
            image.Source = imageMouseOn ?? imageNormal;
        else
            image.Source = imageNormal ?? imageMouseOn;
        base.OnMouseLeave(e);
    }
}
