/*
 * Builds a small focusable chip with a text, an optional validation icon and color swatch, and,
 * when more than one mapping is offered, a drop-down to choose among them. Choosing a mapping, by
 * the drop-down or SetSelectedIndex, copies the chosen value into the chip's text. Drop-down
 * changes also raise the chip's changed event. Callers toggle the selected and missing states,
 * which only restyle the border background or show the warning icon, and can store a linked
 * control to fetch later.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

internal sealed class ItemChipControl : UserControl
{
    /// <summary>
    /// The border whose background IsSelected swaps.
    /// </summary>
    private readonly Border _root;
    private readonly TextBlock _text;
    private readonly Image _validationIcon;
    private readonly Rectangle? _colorRect;
    /// <summary>
    /// Created only when a public constructor receives more than one mapping; GetSelectedIndex and
    /// SetSelectedIndex need it to exist.
    /// </summary>
    private readonly DropDownEditor? _mappingButton;
    private Control? _actionNodeUi;
    private bool _isSelected = false;
    private bool _isMissing = false;
    private EventHandler? NodeTextChanged;

    private ItemChipControl(string text, string tooltip, bool multipleNodesToChooseFrom, Color? color = null, object? tag = null)
    {
        AllowDrop = true;
        Background = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
        Focusable = true;
        // Focusable lets the chip take keyboard focus so F4 reaches OnKeyDown, and the null style
        // hides the default focus rectangle.
        FocusVisualStyle = null;

        Height = 28;
        Padding = new Thickness(1, 1, 3, 1);

        Grid mainGrid = new Grid();

        // Only the text column stretches; auto columns left empty (no swatch, no drop-down) take
        // no width.
        WpfUtil.AddGridColumns(mainGrid, GridLength.Auto, GridLength.Auto,
                                         new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto);

        // Column 0: Validation Icon
        _validationIcon = ControlFactory.CreateImage(null, 16, 16,
            null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
        WpfUtil.AddToGrid(_validationIcon, mainGrid, 0, 0, 1, 1);
        // Hidden until IsMissing becomes true.
        WpfUtil.SetVisibility(false, _validationIcon);

        // Column 1: Color Rect (Optional)
        if (color != null)
        {
            _colorRect = new Rectangle()
            {
                Width = 16,
                Height = 16,
                Fill = new SolidColorBrush(color.Value),
                StrokeThickness = 1,
                Stroke = (Brush)FindResource(ResourceStrings.ResolveString(548603512)),
                RadiusX = 2,
                RadiusY = 2,
                Margin = new Thickness(1, 1, 2, 1)
            };
            WpfUtil.AddToGrid(_colorRect, mainGrid, 1, 0, 1, 1);
        }

        // Column 2: Text
        _text = ControlFactory.CreateTextBlock(text, new Thickness(2, 1, 2, 1),
            HorizontalAlignment.Left, VerticalAlignment.Center,
            false, true, false, null, null);
        _text.MaxWidth = 300;
        _text.ToolTip = tooltip;
        WpfUtil.AddToGrid(_text, mainGrid, 2, 0, 1, 1);

        if (multipleNodesToChooseFrom)
        {
            // Column 3: Separator
            WpfUtil.AddToGrid(ControlFactory.CreateVerticalSeparator(24, new Thickness(2, 0, 2, 0), (Brush)FindResource(ResourceStrings.ResolveString(548603512))), mainGrid, 3, 0, 1, 1);

            // Column 4: Mapping Button
            DropDownEditor mappingButton = new DropDownEditor()
            {
                Width = 18,
                Height = 18,
                Margin = new Thickness(1, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };

            mappingButton.SetText(String.Empty);
            _mappingButton = mappingButton;

            _mappingButton.AddChangedHandler(new EventHandler((x, e) =>
            {
                // Copies the new selection into the text before notifying, so handlers that read
                // ToString see the new value.
                _text.Text = _mappingButton.GetSelectedValue();
                RaiseChanged(e);
            }));

            WpfUtil.AddToGrid(_mappingButton, mainGrid, 4, 0, 1, 1);
        }

        _root = ControlFactory.CreateBorder(mainGrid, ResourceStrings.ResolveString(548573856), ResourceStrings.ResolveString(548603512),
                              new Thickness(1), null,
                              new CornerRadius(2), new Thickness(3));

        Content = _root;
        Tag = tag;
        ToolTip = tooltip;
    }

    public ItemChipControl(string text, string tooltip,
                     Color? color = null, object? tag = null, IEnumerable<string>? mappings = null, IEnumerable<string>? selectedMappings = null) :
                     this(text, tooltip, mappings != null && mappings.Count() > 1, color, tag)
    {
        // Repeats the count test passed to this(...), so _mappingButton exists exactly when
        // SetItems runs: one mapping gives a plain chip, two or more give the drop-down.
        if (mappings != null && mappings.Count() > 1)
        {
            _mappingButton.SetItems(mappings, selectedMappings, true);
        }
    }

    public ItemChipControl(string text, string tooltip,
              Color? color = null, object? tag = null, IEnumerable<object>? mappings = null, Func<object, bool>? isDisplayedAsSelected = null) :
              this(text, tooltip, mappings != null && mappings.Count() > 1, color, tag)
    {
        if (mappings != null && mappings.Count() > 1)
        {
            _mappingButton.SetItems(mappings, isDisplayedAsSelected);
        }
    }

    public Control? GetLinkedControl()
    {
        return _actionNodeUi;
    }

    public void SetLinkedControl(Control value)
    {
        _actionNodeUi = value;
    }

    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            // Repaints only when the value actually changes.
            if (_isSelected != value)
            {
                _isSelected = value;

                _root.Background = _isSelected
                    ? (Brush)FindResource(ResourceStrings.ResolveString(548578715))
                    : (Brush)FindResource(ResourceStrings.ResolveString(548573856));
            }
        }
    }

    public bool IsMissing
    {
        get
        {
            return _isMissing;
        }
        set
        {
            if (_isMissing != value)
            {
                _isMissing = value;

                // The icon source is set only when the chip becomes missing; clearing the flag
                // just hides the icon and leaves its source in place.
                if (_isMissing)
                {
                    _validationIcon.Source = ResourceLoader.GetImage(ResourceStrings.ResolveString(548539491));
                }

                WpfUtil.SetVisibility(_isMissing, _validationIcon);
            }
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Taking focus on click sends later key presses such as F4 to this chip.
        Focus();
        base.OnMouseDown(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.F4 && _mappingButton != null)
        {
            _mappingButton.Open();
        }

        base.OnKeyDown(e);
    }

    public int GetSelectedIndex()
    {
        return _mappingButton.GetSelectedIndex();
    }

    public void SetSelectedIndex(int value)
    {
        _mappingButton.SetSelectedIndex(value);
        // Keeps the shown text in step with the new selection.
        _text.Text = _mappingButton.GetSelectedValue();
    }

    public override string ToString()
    {
        // Returns the displayed text, which after a mapping choice is the selected mapping.
        return _text.Text;
    }

    public void AddChangedHandler(EventHandler handler)
    {
        NodeTextChanged += handler;
    }

    public void RemoveChangedHandler(EventHandler handler)
    {
        NodeTextChanged -= handler;
    }

    protected void RaiseChanged(EventArgs e)
    {
        // The chip itself is passed as sender, not the drop-down.
        NodeTextChanged?.Invoke(this, e);
    }
}
