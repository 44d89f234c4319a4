/*
 * A borderless, unfocusable colour swatch button that shows a check mark when checked. The
 * constructor applies the template at once so OnApplyTemplate can capture the template's border.
 * SetCornerStyle and SetColor both write to that border. The check-mark path is the button's
 * content, and its fill follows the swatch colour.
 */
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed class ColorSwatchButton : Button
{
    private CornerStyle _cornerStyle;
    private Border _border = null!;
    private Color _color;
    private readonly Path _checkMark;
    private bool _isChecked;

    public ColorSwatchButton()
    {
        _checkMark = new Path { Data = Geometry.Parse(ResourceStrings.GetString(548572494)) };
        HorizontalContentAlignment = HorizontalAlignment.Center;
        VerticalContentAlignment = VerticalAlignment.Center;
        Focusable = false;
        // ApplyTemplate has to run here, before any setter is called, because SetCornerStyle and
        // SetColor dereference _border, which only OnApplyTemplate assigns.
        Template = (ControlTemplate)FindResource("WhiteImageButton");
        ApplyTemplate();
        Content = _checkMark;
    }

    public override void OnApplyTemplate()
    {
        _border = (Border)GetTemplateChild(ResourceStrings.GetString(548571838));
        _border.BorderThickness = new Thickness(0);
        base.OnApplyTemplate();
    }

    public CornerStyle GetCornerStyle()
    {
        return _cornerStyle;
    }

    public void SetCornerStyle(CornerStyle cornerStyle)
    {
        _cornerStyle = cornerStyle;
        // CornerRadius takes top-left, top-right, bottom-right, bottom-left in that order. Any
        // style other than All or Left rounds the right side.
        if (_cornerStyle == CornerStyle.All)
        {
            _border.CornerRadius = new CornerRadius(3);
            return;
        }

        if (_cornerStyle == CornerStyle.Left)
        {
            _border.CornerRadius = new CornerRadius(3, 0, 0, 3);
            return;
        }

        _border.CornerRadius = new CornerRadius(0, 3, 3, 0);
    }

    public Color GetColor()
    {
        return _color;
    }

    public void SetColor(Color color)
    {
        _color = color;
        _border.Background = new SolidColorBrush(_color);
        // Dark swatches get a white check mark and light ones a black one. Only white and
        // transparent swatches get a 1-pixel border.
        _checkMark.Fill = WpfHelpers.IsDarkColor(_color) ? Brushes.White : Brushes.Black;
        _border.BorderThickness = HelperUtil.IsOneOf(_color, Colors.White, Colors.Transparent)
            ? new Thickness(1)
            : new Thickness(0);
    }

    public bool IsChecked
    {
        get { return _isChecked; }
        set
        {
            _isChecked = value;
            WpfUtil.SetVisibility(_isChecked, _checkMark);
        }
    }
}
