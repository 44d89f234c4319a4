/*
 * Property editor for a ReportText report object, covering its text, font size, alignment and
 * color. ShowPropertiesOverride loads the object's values into the controls. Each control's change
 * handler compares the control with the object and, only when they differ, passes the change to
 * the base class's SetProperty as a property selector, old value and new value. Text is committed
 * only when the box loses focus or the apply button is clicked, and the button stays enabled while
 * the box differs from the object.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Mappers;

namespace Views
{

  internal sealed partial class ReportTextEditor : ReportObjectEditor
  {

    readonly ReportText _reportText;

    public ReportTextEditor(ReportText text)
    {
      InitializeComponent();
      // Each alignment button's last argument is its TextAlignment tag, which GetAlignment reads
      // and SetAlignment selects by. The font size buttons pass a null tag because size is read by
      // position.
      alignmentList.AddImageButton(ResourceStrings.ResolveString(548470823), Global.GetReportImageSource(ResourceStrings.ResolveString(548526873)), null, null, null, null, false, Orientation.Vertical, TextAlignment.Left);
      alignmentList.AddImageButton(ResourceStrings.ResolveString(548526852), Global.GetReportImageSource(ResourceStrings.ResolveString(548526903)), null, null, null, null, false, Orientation.Vertical, TextAlignment.Center);
      alignmentList.AddImageButton(ResourceStrings.ResolveString(548472796), Global.GetReportImageSource(ResourceStrings.ResolveString(548526880)), null, null, null, null, false, Orientation.Vertical, TextAlignment.Right);
      // The button order must follow the FontSize enum values, because GetFontSize and SetFontSize
      // cast the selected index directly.
      fontSizeList.AddImageButton(ResourceStrings.ResolveString(548537052), Global.GetReportImageSource(ResourceStrings.ResolveString(548526794)), null, null, null, null, false, Orientation.Vertical, null);
      fontSizeList.AddImageButton(ResourceStrings.ResolveString(548537040), Global.GetReportImageSource(ResourceStrings.ResolveString(548526841)), null, null, null, null, false, Orientation.Vertical, null);
      fontSizeList.AddImageButton(ResourceStrings.ResolveString(548526823), Global.GetReportImageSource(ResourceStrings.ResolveString(548526747)), null, null, null, null, false, Orientation.Vertical, null);
      // The palette is the ReportText standard colors converted to WPF colors.
      colorPicker.SetPalette(ReportText.StandardColors.Select(WpfColorMapper.ToWindowsColor).ToList());
      _reportText = text;
    }

    public override string Title => ResourceStrings.ResolveString(548533844);

    public override string MiniHelp => ResourceStrings.ResolveString(548526732);

    public override ReportObject ReportObject => _reportText;

    public override void ShowPropertiesOverride()
    {
      // These setters can fire the change handlers. Each handler compares with _reportText first,
      // so pushing the object's own values records no change.
      Text = _reportText.Text;
      SetFontSize(_reportText.FontSize);
      SetAlignment(WpfTextAlignmentMapper.ToWindowsAlignment(_reportText.Alignment));
      SetColor(WpfColorMapper.ToWindowsColor(_reportText.Color));
    }

    void SetReportText()
    {
      // The guard keeps each focus loss or click from recording text that has not changed.
      if (Text != _reportText.Text)
      {
        SetProperty<ReportText, string>
        (
          reportText => reportText.Text,
          _reportText.Text,
          Text
        );
        // The button state is recomputed from the updated object once the change has been
        // recorded.
        UpdateApplyButton();
      }
    }

    void UpdateApplyButton()
    {
      // The button is enabled exactly while the box text differs from the object's text.
      applyButton.IsEnabled = Text != _reportText.Text;
    }

    void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
      SetReportText();
    }

    void OnTextChanged(object sender, TextChangedEventArgs e)
    {
      // Typing only updates the button and does not commit. Committing waits for focus loss or the
      // apply button.
      UpdateApplyButton();
    }

    void OnApplyButtonClick(object sender, RoutedEventArgs e)
    {
      SetReportText();
    }

    void OnFontSizeChanged(object sender, System.EventArgs e)
    {
      var fontSize = GetFontSize();
      if (fontSize != _reportText.FontSize)
      {
        SetProperty<ReportText, FontSize>
        (
          reportText => reportText.FontSize,
          _reportText.FontSize,
          fontSize
        );
      }
    }

    void OnTextAlignmentChanged(object sender, System.EventArgs e)
    {
      var alignment = GetAlignment();
      // The comparison is made in WPF terms, and the new alignment is converted back with
      // ToMorphAlignment before it is stored.
      if (alignment != WpfTextAlignmentMapper.ToWindowsAlignment(_reportText.Alignment))
      {
        SetProperty<ReportText, TextAlignmentModel>
        (
          reportText => reportText.Alignment,
          _reportText.Alignment,
          WpfTextAlignmentMapper.ToMorphAlignment(alignment)
        );
      }
    }

    void OnForegroundColorChanged(object sender, System.EventArgs e)
    {
      var color = GetColor();
      // The color is compared as a WPF color and stored as a ColorStruct through the gradient
      // mapper.
      if (color != WpfColorMapper.ToWindowsColor(_reportText.Color))
      {
        SetProperty<ReportText, Morph.FSContracts.ColorStruct>
        (
          reportText => reportText.Color,
          _reportText.Color,
          WpfColorGradientMapper.ToColorStruct(color)
        );
      }
    }

    public string Text
    {
      get => textBox.Text;
      set => textBox.Text = value;
    }

    public FontSize GetFontSize()
    {
      // For example, selected index 2 becomes the FontSize whose value is 2.
      return (FontSize)fontSizeList.SelectedIndex;
    }

    public void SetFontSize(FontSize fontSize)
    {
      fontSizeList.SelectedIndex = (int)fontSize;
    }

    public Color GetColor()
    {
      return colorPicker.GetSelectedColor();
    }

    public void SetColor(Color color)
    {
      colorPicker.SetSelectedColor(color);
    }

    public TextAlignment GetAlignment()
    {
      // A selected button with a TextAlignment tag is required. The ! only silences the
      // nullability warning, and a null tag would make the unboxing cast throw.
      return (TextAlignment) alignmentList.GetSelectedTag()!;
    }

    public void SetAlignment(TextAlignment alignment)
    {
      alignmentList.SelectByTag(alignment);
    }
  }
}
