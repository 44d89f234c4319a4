/*
 * Drop-target header for an And or Or condition group: a rounded border around a centred
 * placeholder text whose prompt depends on the group type. Normal and dimmed styles take And or Or
 * background brushes from resources. The highlight style paints both the background and the text
 * with the brush stored through SetHighlightBrush. IsHighlighted reports whether the highlight
 * style was the last one applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

internal sealed class ConditionGroupHeader : UserControl
{
    private ConditionGroupType _type;
    private readonly Border _border;
    private readonly TextBlock _placeholderText;
    private Brush _originalBackground;
    private bool _highlighted;

    public ConditionGroupHeader(ConditionGroupType type)
    {
        base.SizeChanged += ConditionGroupPlaceholder_SizeChanged;
        base.AllowDrop = true;

        // The type must be set before the text block is built, because the prompt text is chosen
        // from GetGroupType.
        SetGroupType(type);

        _placeholderText = ControlFactory.CreateTextBlock(
            GetGroupType() == ConditionGroupType.And ? Loc._AddNonGroupingConditions : Loc._AddGroupingConditions,
            new Thickness(2), HorizontalAlignment.Center, VerticalAlignment.Center,
            false, false, false, (Brush)FindResource("PlaceholderForetextColorBrush"), null);

        _border = ControlFactory.CreateBorder(_placeholderText, Loc._DropConditionHere, ResourceStrings.ResolveString(548603512),
            new Thickness(0), null, new CornerRadius(2), null);

        // Both the control and its border accept drops.
        _border.AllowDrop = true;

        Content = _border;
    }

    public ConditionGroupType GetGroupType()
    {
        return _type;
    }

    private void SetGroupType(ConditionGroupType value)
    {
        _type = value;
    }

    /// <summary>
    /// Returns the brush stored by SetHighlightBrush, which is used only by ApplyHighlightStyle.
    /// </summary>
    public Brush GetHighlightBrush()
    {
        return _originalBackground;
    }

    public void SetHighlightBrush(Brush value)
    {
        _originalBackground = value;
    }

    public bool IsHighlighted()
    {
        return _highlighted;
    }

    private void SetHighlighted(bool value)
    {
        _highlighted = value;
    }

    void ConditionGroupPlaceholder_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The text shows only above 15 units of height: at 15 it is hidden, and at 16 it is
        // visible.
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(e.NewSize.Height > 15, _placeholderText);
    }

    public void ApplyNormalStyle()
    {
        _border.Background = GetGroupType() == ConditionGroupType.And
                                 ? (Brush)FindResource("PlaceholderAndHighlightBrush")
                                 : (Brush)FindResource("PlaceholderOrHighlightBrush");
        _placeholderText.Foreground = (Brush)FindResource("PlaceholderForetextColorBrush");
        SetHighlighted(false);
    }

    public void ApplyDimmedStyle()
    {
        _border.Background = GetGroupType() == ConditionGroupType.And
                                 ? (Brush)FindResource("PlaceholderAndBrush")
                                 : (Brush)FindResource("PlaceholderOrBrush");
        _placeholderText.Foreground = (Brush)FindResource("PlaceholderForetextColorBrush");
        SetHighlighted(false);
    }

    public void ApplyHighlightStyle()
    {
        // The same brush is used for the background and the text.
        _border.Background = GetHighlightBrush();
        _placeholderText.Foreground = GetHighlightBrush();
        SetHighlighted(true);
    }
}
