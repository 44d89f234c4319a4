/*
 * A toolbar-styled button that lays out an image and a text block in one grid, with an optional
 * small overlay image on top of the main image. Setting Orientation or ShowImageAfterText rebuilds
 * the grid through InitializeContent, which uses columns for a horizontal layout and rows for a
 * vertical one and picks the image's cell. The Image and Text dependency properties forward
 * changes to SetImage and SetText. The enabled state dims the image and swaps the text brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls;

internal class ImageTextButton : ButtonEx
{

    public ImageTextButton()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;

        _grid = new Grid();
        Content = _grid;

        // CreateImage is virtual and is called here, so an override runs before the derived
        // class's own constructor body.
        _image = CreateImage();
        _image.Stretch = Stretch.Fill;

        _textBlock = ControlFactories.CreateTextBlockEx(null);
        TextMargin = 5;
            
        Template = (ControlTemplate)FindResource("MorphToolbarButton");
        FocusVisualStyle = (Style)FindResource("MorphFocusVisual");
        IsEnabledChanged += control_IsEnabledChanged;

        // Assigned last because the setter calls InitializeContent, which needs _grid, _image and
        // _textBlock to exist; until then the grid is empty.
        Orientation = Orientation.Horizontal;
    }

    private void control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // DisabledButtonOpacity comes from the base class; re-enabling restores full opacity 1.
        _image.Opacity = IsEnabled ? 1 : DisabledButtonOpacity;
        _textBlock.Foreground = IsEnabled ? TextBlockEx.TextBrush : TextBlockEx.DisabledTextBrush;
    }

    protected virtual Image CreateImage()
    {
        return ControlFactories.CreateImage(null);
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

    public int ImageMargin
    {
        get => _imageMargin;
        set
        {
            _imageMargin = value;
            // The side of the margin is chosen from Orientation when this is assigned and is not
            // recomputed when Orientation changes. A vertical layout also sets the image margin to
            // 2, so assign ImageMargin after Orientation.
            _image.Margin = Orientation == Orientation.Horizontal ? new Thickness(_imageMargin, 0, 0, 0) : new Thickness(0, _imageMargin, 0, 0);
        }
    }

    public int TextMargin
    {
        get => _textMargin;
        set
        {
            _textMargin = value;
            // Applied to left and right only; for example, the constructor's value 5 gives
            // Thickness(5, 0, 5, 0).
            _textBlock.Margin = new Thickness(_textMargin, 0, _textMargin, 0);
        }
    }

    public Orientation Orientation
    {
        get => _orientation;
        set
        {
            _orientation = value;
            InitializeContent();
        }
    }

    public bool ShowImageAfterText
    {
        get => _showImageAfterText;
        set
        {
            _showImageAfterText = value;
            InitializeContent();
        }
    }

    public void SetText(string? text)
    {
        _textBlock.Text = text;
    }

    public void SetImage(ImageSource? image)
    {
        _image.Source = image;
    }

    public double FontSize
    {
        get => _textBlock.FontSize;
        set => _textBlock.FontSize = value;
    }

    public bool WrapText
    {
        get => _textBlock.TextWrapping == TextWrapping.Wrap;
        set
        {
            _textBlock.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }
    }
        
    public bool ShowEllipsis
    {
        get => _textBlock.TextTrimming == TextTrimming.CharacterEllipsis;
        set
        {
            _textBlock.TextTrimming = value ? TextTrimming.CharacterEllipsis : TextTrimming.None;
        }
    }

    #region Privates
        
    private readonly Image _image;
    private Image? _overlay;
    private int _imageMargin;
    private readonly TextBlockEx _textBlock;
    private int _textMargin;
    private readonly Grid _grid;
    private bool _showImageAfterText;
    private Orientation _orientation;

    private void InitializeContent()
    {
        // Children.Clear also detaches any overlay, so the field is nulled to keep AddOverlay from
        // treating a removed image as present.
        _grid.ColumnDefinitions.Clear();
        _grid.RowDefinitions.Clear();
        _grid.Children.Clear();
        _overlay = null;

        if (_orientation == Orientation.Horizontal)
        {
            _image.HorizontalAlignment = HorizontalAlignment.Left;
            _image.VerticalAlignment = VerticalAlignment.Center;
            _textBlock.TextAlignment = TextAlignment.Left;
            if (_showImageAfterText)
            {
                // Image after text: the text fills star column 0 and the image takes the
                // auto-width column 1 at the right.
                WpfUtil.AddGridColumns(_grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
                WpfUtil.AddToGrid(_image, _grid, 1, 0);
                WpfUtil.AddToGrid(_textBlock, _grid, 0, 0);
            }
            else
            {
                // The default order puts the image in auto column 0 and lets the text take the
                // remaining width in column 1.
                WpfUtil.AddGridColumns(_grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                WpfUtil.AddToGrid(_image, _grid, 0, 0);
                WpfUtil.AddToGrid(_textBlock, _grid, 1, 0);
            }
        }
        else
        {
            _image.HorizontalAlignment = HorizontalAlignment.Center;
            _image.VerticalAlignment = VerticalAlignment.Top;
            _image.Margin = new Thickness(2);
            _textBlock.TextAlignment = TextAlignment.Center;
            if (_showImageAfterText)
            {
                // Vertical layouts mirror the horizontal ones using rows; AddToGrid takes the
                // column before the row, so (0, 1) here is the second row.
                WpfUtil.AddGridRows(_grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
                WpfUtil.AddToGrid(_image, _grid, 0, 1);
                WpfUtil.AddToGrid(_textBlock, _grid, 0, 0);
            }
            else
            {
                WpfUtil.AddGridRows(_grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
                WpfUtil.AddToGrid(_image, _grid, 0, 0);
                WpfUtil.AddToGrid(_textBlock, _grid, 0, 1);
            }
        }
    }

    public void AddOverlay(ImageSource overlaySrc)
    {
        // Does nothing when an overlay with the same source is already shown.
        if (_overlay == null || _overlay.Source != overlaySrc)
        {
            // Position the overlay in the bottom left corner of the image
            var top = ImageHeight - overlaySrc.Height;
            // TranslatePoint gives the image's current left offset within the grid, which depends
            // on the layout already having been arranged.
            var left = _image.TranslatePoint(new Point(0, 0), _grid).X;
            // Example: ImageHeight 32 and a 16-high overlay source give top 16, so the margin is
            // (left - 5, 21, 0, 0). The overlay is fixed at 16×16 and shares grid cell (0, 0) with
            // the image.
            var margin = new Thickness(left - 5, top + 5, 0, 0);
            if (_overlay == null)
            {
                _overlay = ControlFactories.CreateImage(overlaySrc, 16,16, margin);
                WpfUtil.AddToGrid(_overlay, _grid, 0, 0);
            }
            else if (_overlay.Source != overlaySrc)
            {
                _overlay.Source = overlaySrc;
                _overlay.Margin = margin;
            }
        }
    }

    public void RemoveOverlay()
    {
        // Does nothing when no overlay is present.
        if (_overlay != null)
        {
            _grid.Children.Remove(_overlay);
            _overlay = null;
        }
    }

    #endregion

    #region Dependency Properties

    public ImageSource? Image
    {
        get => (ImageSource?)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ImageTextButton), new UIPropertyMetadata(null, OnImageChanged));

    static void OnImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
    {
        var ctrl = (ImageTextButton)obj;
        ctrl.SetImage(ev.NewValue as ImageSource);
    }

    public string? Text
    {
        get => (string?) GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(ImageTextButton), new UIPropertyMetadata(null, OnTextChanged));

    static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
    {
        var ctrl = (ImageTextButton)obj;
        // SetText is public, so direct SetText calls can leave Text out of step with what the text
        // block shows.
        ctrl.SetText(ev.NewValue as string);
    }

    #endregion
}
