/*
 * Provides the property panel for a ReportTitle, with its text, font size, horizontal alignment
 * and color. The constructor fills the alignment panel with three TextAlignment values, the font
 * panel with three sizes and the color picker with standard and configured colors.
 * ShowPropertiesOverride loads the title's values into these controls. Each value-changed handler
 * compares its control with the title and calls SetPropertyValue with the old and new values only
 * when they differ. The text is committed through UpdatePropertiesOperation on validation, on
 * Enter and on value change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.Parameters;

namespace Editors
{
  //#################################################################################################################
  internal sealed partial class ReportTitleEditor : ReportElement
  {
    /// <summary>
    /// The title being edited; it is set once in the constructor and read by every comparison
    /// below.
    /// </summary>
    private ReportTitle _title = null;
    //---------------------------------------------------------------------------------------------------------------
    public ReportTitleEditor(ReportTitle reportTitle)
    {
      InitializeComponent();

      // GetAlignment casts ImagePanel.SelectedItem straight to TextAlignment, and SetAlignment
      // assigns one, so these three alignment values identify the panel's items.
      ImagePanel.AddItem("CommonToolbarAlignHorizontalLeft".Loc(), Global.GetReportImageSource(@"/Resources/AlignH_left_16x16.png"),
                         null, null, false, Orientation.Vertical, System.Windows.TextAlignment.Left);
      ImagePanel.AddItem("CommonToolbarAlignHorizontalCenter".Loc(), Global.GetReportImageSource(@"/Resources/AlignH_center_16x16.png"),
                         null, null, false, Orientation.Vertical, System.Windows.TextAlignment.Center);
      ImagePanel.AddItem("CommonToolbarAlignHorizontalRight".Loc(), Global.GetReportImageSource(@"/Resources/AlignH_right_16x16.png"),
                         null, null, false, Orientation.Vertical, System.Windows.TextAlignment.Right);

      // FontSize casts FontPanel.SelectedIndex to the enum, so the order Huge, Bigger, Normal must
      // match the enum's values 0, 1 and 2.
      FontPanel.AddItem("Huge".Loc(), Global.GetReportImageSource(@"/Resources/FontSizeHuge_16x16.png"),
                        null, null, false, Orientation.Vertical, null);
      FontPanel.AddItem("Bigger".Loc(), Global.GetReportImageSource(@"/Resources/FontSizeBigger_16x16.png"),
                        null, null, false, Orientation.Vertical, null);
      FontPanel.AddItem((new FontSize()).CombineLocalized("Normal"), Global.GetReportImageSource(@"/Resources/FontSize_16x16.png"),
                        null, null, false, Orientation.Vertical, null);

      ColorPicker.SetStandardColors(ReportText.StandardColors);
      // Besides the fixed standard colors, the picker offers the custom colors held in the global
      // configuration.
      ColorPicker.SetCustomColors(Global.Configuration.CustomColors.Array);

      _title = reportTitle;
    }
    //---------------------------------------------------------------------------------------------------------------
    public override string Title
    {
      get { return "CommonPropertiesTypifiedTextPropertiesTitle".Loc(); }
    }
    //---------------------------------------------------------------------------------------------------------------
    public override string MiniHelp
    {
      get { return "Morph.CSContracts.PdfReporting.ReportTitle.Description".Config().Loc(); }
    }
    //---------------------------------------------------------------------------------------------------------------
    public override ReportObject ReportObject
    {
      get { return _title; }
    }
    //---------------------------------------------------------------------------------------------------------------
    public override void ShowPropertiesOverride()
    {
      TypifiedExpression = _title.Text.Clone();

      FontSize = _title.FontSize;
      // The alignment and color go through their setter methods, which select the panel item and
      // picker color matching the title.
      SetAlignment(_title.Alignment);
      SetColor(_title.Color);
    }
    //---------------------------------------------------------------------------------------------------------------
    private void UpdatePropertiesOperation()
    {
      TypifiedExpression titleText = TypifiedExpression;
      // Validated, Enter and ValueChanged can all reach this method, and only a text that differs
      // from the title is recorded.
      if (!titleText.Equals(_title.Text))
      {
        SetPropertyValue("CommonPropertiesTypifiedTextPropertiesText", _title.Text, titleText);
        
        // After the change is recorded, the box is reloaded from _title.Text, so it shows whatever
        // the title holds afterwards.
        TypifiedExpression = _title.Text.Clone();
      }
    }
    //---------------------------------------------------------------------------------------------------------------
    #region Events

    void TextBoxText_Validated(object sender, RoutedEventArgs e)
    {
      UpdatePropertiesOperation();
    }
    //---------------------------------------------------------------------------------------------------------------
    void TextBoxText_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        UpdatePropertiesOperation();
        // Marking the key handled stops Return from being processed further once the text has been
        // committed.
        e.Handled = true;
      }
    }
    //---------------------------------------------------------------------------------------------------------------
    void TextBoxText_ValueChanged(object sender, EventArgs e)
    {
      UpdatePropertiesOperation();
    }
    //---------------------------------------------------------------------------------------------------------------
    void FontSize_ValueChanged(object sender, EventArgs e)
    {
      // A change is recorded only when the selected size differs from the title's size.
      if (FontSize != _title.FontSize)
      {
        SetPropertyValue("CommonPropertiesParameterFontSize", _title.FontSize, FontSize);
      }
    }
    //---------------------------------------------------------------------------------------------------------------
    void AlignH_ValueChanged(object sender, EventArgs e)
    {
      if (GetAlignment() != _title.Alignment)
      {
        // Alignment is read through GetAlignment both for the comparison and as the new value
        // passed on.
        SetPropertyValue("CommonPropertiesParameterBlockAlignment", _title.Alignment, GetAlignment());
      }
    }
    //---------------------------------------------------------------------------------------------------------------
    void ColorPicker_ValueChanged(object sender, EventArgs e)
    {
      if (GetColor() != _title.Color)
      {
        SetPropertyValue("CommonPropertiesParameterTextColor", _title.Color, GetColor());
      }
    }

    #endregion

    #region helper properties

    private TypifiedExpression TypifiedExpression
    {
      get { return ExpressionBox.TypifiedExpression; }
      set { ExpressionBox.TypifiedExpression = value; }
    }

    public FontSize FontSize
    {
      // Maps by position, so a selection index translates directly to the matching FontSize value.
      get { return (FontSize)FontPanel.SelectedIndex; }
      set { FontPanel.SelectedIndex = (int)value; }
    }

    public System.Windows.Media.Color GetColor()
    {
      return ColorPicker.SelectedColor;
    }

    public void SetColor(System.Windows.Media.Color color)
    {
      ColorPicker.SelectedColor = color;
    }

    public System.Windows.TextAlignment GetAlignment()
    {
      // Unboxing throws when nothing is selected, so an item must be selected before this is
      // called.
      return (System.Windows.TextAlignment)ImagePanel.SelectedItem;
    }

    public void SetAlignment(System.Windows.TextAlignment alignment)
    {
      ImagePanel.SelectedItem = alignment;
    }

    #endregion
  }
  //#################################################################################################################
}
