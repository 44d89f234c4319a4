/*
 * Shows an optional image beside a text block inside a border, with helpers that append buttons to
 * the same grid. The constructor nests a Grid in a Border, with an auto-width image column and a
 * star-width text column. The Text dependency property reaches the text block only through its
 * change callback, which calls the virtual SetText. Buttons added later share that grid, so each
 * helper first adds the rows or columns it needs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls;

internal class ImageLabel : UserControl
{
    public ImageLabel()
    {
        Border = new Border();
        Grid = new Grid();
        WpfUtil.AddGridColumns(Grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

        // The text sits in column 1 with a 5-unit left gap from the image, and MaxHeight caps tall
        // text at 200.
        _tb = ControlFactories.CreateTextBlock(string.Empty, new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null, null);
        _tb.MaxHeight = 200;
        _image = ControlFactories.CreateImage();

        WpfUtil.AddToGrid(_image, Grid, 0, 0);
        WpfUtil.AddToGrid(_tb, Grid, 1, 0);

        Border.Child = Grid;
        Content = Border;
    }

    /// <summary>
    /// Writes straight to the text block without touching the Text dependency property, so a direct
    /// call leaves Text reading its earlier value; an override changes what every Text assignment
    /// does.
    /// </summary>
    public virtual void SetText(string? text)
    {
        _tb.Text = text;
    }

    
    private readonly   Image     _image;
    private readonly   TextBlock _tb;
    /// <summary>
    /// Protected so subclasses can style the border and extend the layout; Border wraps Grid, which
    /// holds the image, the text and any added buttons.
    /// </summary>
    protected Grid   Grid;
    protected Border Border;

    #region Properties

    public InlineCollection Inlines => _tb.Inlines;

    public ImageSource? Image
    {
        get => _image.Source;
        set
        {
            _image.Source = value;
            // Passes whether a source is now present to WpfUtil.SetVisibility, so assigning null
            // also updates the image's visibility.
            WpfUtil.SetVisibility(_image.Source != null, _image);
        }
    }

    public double ImageWidth
    {
        get => _image.Width;
        set => _image.Width = value;
    }

    public double ImageHeight
    {
        get => _image.Height;
        set => _image.Height = value;
    }

    public HorizontalAlignment HorizontalCustomContentAlignment
    {
        get => Grid.HorizontalAlignment;
        set => Grid.HorizontalAlignment = value;
    }

    public VerticalAlignment VerticalCustomContentAlignment
    {
        get => Grid.VerticalAlignment;
        set => Grid.VerticalAlignment = value;
    }

    public Button AddButtonBelowText(string text, double? w = 75, double top = 5, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center, RoutedEventHandler? click = null)
    {
        // On the first call the grid has no rows, so this creates rows 0 and 1; the image and text
        // stay in row 0 and the button goes in row 1, column 0.
        WpfUtil.AddGridRows(Grid, GridLength.Auto, GridLength.Auto);
        var button = ControlFactories.CreateButton(text, w, 24, new Thickness(5, top, 5, 5), new Thickness(5,0,5,0),
                                     horizontalAlignment, VerticalAlignment.Center, click);

        WpfUtil.AddToGrid(button, Grid, 0, 1, 2);
        return button;
    }

    public Button AddButtonNextToText(string text, double? w = 75, RoutedEventHandler? click = null)
    {
        Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var button = ControlFactories.CreateButton(text, w, 24, new Thickness(10, 5, 5, 5), new Thickness(5,0,5,0),
            HorizontalAlignment.Right, VerticalAlignment.Center, click);

        // The new column is the last one: after construction there are two, so the first button
        // added here lands in column 2.
        WpfUtil.AddToGrid(button, Grid, Grid.ColumnDefinitions.Count - 1, 0);
        return button;
    }

    public ImageButton AddImageButtonNextToText(ImageSource? image, string toolTipText, double? w = 24, double? h = 24,
                                                Thickness? margin = null,
                                                Thickness? padding = null, RoutedEventHandler? click = null, bool withBorder = false)
    {
        Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        margin ??= new Thickness(5);
        var b = ControlFactories.CreateImageButton(image, toolTipText, w, h, 16D,16D,  margin, padding, null, true , HorizontalAlignment.Right, VerticalAlignment.Center, withBorder ?"MorphButton":null, null,  click);
        WpfUtil.AddToGrid(b, Grid, Grid.ColumnDefinitions.Count - 1, 0);
        return b;
    }

    public void AddCopyButton(Thickness? margin = null, bool withBorder = false)
    {
        // The click copies the Text property value, not the text block's content, so text built
        // only through Inlines is not what gets copied.
        AddImageButtonNextToText(ResourceHelper.GetImageSource("Query\\Copy"), "Copy", margin: margin, padding: new Thickness(0),
            click: (s, e) => ClipboardHelper.Copy(Text, this), withBorder: withBorder);
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Reads the text block directly, so it reflects SetText calls even when the Text property was
    /// never set.
    /// </summary>
    public bool HasText => !string.IsNullOrEmpty(_tb.Text);

    public virtual string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageLabel), new UIPropertyMetadata(null, OnTextChanged));

    static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
    {
        var ctrl = (ImageLabel)obj;
        ctrl.SetText(ev.NewValue as string);
    }

    #endregion
}
