/*
 * Paints a translucent rectangle over an adorned element, with an optional dashed border and a
 * centred message that may have an image before it. The highlighted flag picks both the fill
 * colour resource and which of the two opacities is used. SetHighlighted asks the element's
 * adorner layer to update only when the flag actually changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

/// <summary>
/// Useful for highlighting a UI element.
/// </summary>
internal sealed class MessageAdorner : Adorner
{
    private bool _drawDashBorders;
    private double _mousedOutTransparency;
    private double _mouseOverTransparency;
    private bool _isMouseOver;
    private readonly ImageSource? _image;
    private readonly string _message = string.Empty;

    public MessageAdorner(UIElement el) : base(el)
    {
        SetActiveOpacity(0.8);
        SetInactiveOpacity(0.85);
        // Hit testing is off, so mouse input passes through the overlay to the element below.
        IsHitTestVisible = false;
        SetDashed(true);
    }

    public MessageAdorner(UIElement el, ImageSource icon, string message, bool isHighlighted = true) : this(el)
    {
        _image = icon;
        _message = message;
        _isMouseOver = isHighlighted;
    }

    public double GetActiveOpacity()
    {
        return _mouseOverTransparency;
    }

    public void SetActiveOpacity(double value)
    {
        _mouseOverTransparency = value;
    }

    public double GetInactiveOpacity()
    {
        return _mousedOutTransparency;
    }

    public void SetInactiveOpacity(double value)
    {
        _mousedOutTransparency = value;
    }

    public bool IsDashed()
    {
        return _drawDashBorders;
    }

    public void SetDashed(bool value)
    {
        _drawDashBorders = value;
    }

    protected override void OnRender(DrawingContext dc)
    {
        var adornedElementRect = new Rect(AdornedElement.RenderSize);
        // Shrinking by half a unit on each side keeps the one-unit border stroke inside the
        // element's bounds; a 200 by 100 element gives a 199 by 99 rectangle.
        adornedElementRect.Inflate(-0.5, -0.5);

        Pen? renderPen = null;

        if (IsDashed())
        {
            var myPen = new Pen((Brush)FindResource("uiAdornerBrush"), 1);
            myPen.DashCap = PenLineCap.Square;
            myPen.DashStyle = new DashStyle(new List<double> { 3, 3 }, 0);
            renderPen = myPen;
            // Freezing the pen and brush makes them read-only, which lets WPF skip change tracking
            // for them while drawing.
            renderPen.Freeze();
        }

        var highlight = new SolidColorBrush((Color)FindResource(IsHighlighted()
            ? "adornerColorMouseOver"
            : "adornerColor"))
        {
            Opacity = IsHighlighted() ? GetActiveOpacity() : GetInactiveOpacity()
        };

        highlight.Freeze();
        dc.DrawRectangle(highlight, renderPen, adornedElementRect);

        OnRenderWaterMarkText(dc, adornedElementRect);
    }

    private void OnRenderWaterMarkText(DrawingContext dc, Rect adornedElementRect)
    {
        var ft = WpfUtil.FormatText(_message, "Segoe UI Semibold", 14, false,
            (Brush)FindResource("adornerTextColor")!);

        double x;
        if (_image is not null)
        {
            // The image and text are centred as one block with a 10-unit gap. For a 199-wide
            // rectangle, a 16-wide image and 100-wide text, the block is 126 wide, the image
            // starts at 36 and the text at 62.
            var width = _image.Width + ft.Width + 10;
            var imageX = (int)((adornedElementRect.Width - width) / 2);
            var imageY = (int)((adornedElementRect.Height - _image.Height) / 2);

            var imageRect = new Rect(imageX, imageY, _image.Width, _image.Height);
            dc.DrawImage(_image, imageRect);
            x = imageX + _image.Width + 10;
        }
        else
        {
            x = (int)((adornedElementRect.Width - ft.Width) / 2);
        }

        var y = (adornedElementRect.Height - ft.Height) / 2;

        dc.DrawText(ft, new Point(x, y));
    }

    public bool IsHighlighted()
    {
        return _isMouseOver;
    }

    public void SetHighlighted(bool value)
    {
        if (_isMouseOver == value)
            return;
        _isMouseOver = value;
        AdornerLayer.GetAdornerLayer(AdornedElement).Update();
    }
}
