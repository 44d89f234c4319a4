/*
 * Provides a text box that fills the panel, with a button docked at the bottom. The button opens a
 * text editor dialog on the current text and the optional filter set with SetTextFilter. A
 * non-null result that differs from the current text replaces it. Text changes in the box are
 * passed on to handlers added with AddTextChangedHandler, with the panel as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Morph.CSContracts.Localization;

namespace App.Views
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Not needed for Morph.")]
  internal class TextInputPanel : DockPanel
  {
    private TextBox _textBoxMorphParams;
    private ActionButton _morphParamsFileChooser;
    private Func<string, string> _setDefaultValue;

    public TextInputPanel()
    {
      // With LastChildFill, the text box, added last, takes the space the bottom-docked button
      // leaves; adding them in the other order would let the button fill instead.
      LastChildFill = true;

      // Labels and tooltip come from Localize, which gives an empty string for a missing key.
      _morphParamsFileChooser = ControlFactory.MakeActionButton(
        Localize("AddFromMorphParamsFileButtonLabel"),
        LabelProvider.GetLabel("pack://application:,,,/Resources/filter.png"),
        null, 25, 16, 16,
        new Thickness(0, 5, 0, 0), HorizontalAlignment.Right, VerticalAlignment.Center,
        Localize("AddFromMorphParamsFileTooltip"), new RoutedEventHandler(OnMorphParamsFileSelected));
      _morphParamsFileChooser.Padding = new Thickness(6, 3, 3, 3);
      _morphParamsFileChooser.Spacing = 3;
      DockPanel.SetDock(_morphParamsFileChooser, Dock.Bottom);
      this.Children.Add(_morphParamsFileChooser);

      // The change handler forwards every edit of the box to OnTextChanged.
      _textBoxMorphParams = ControlFactory.MakeTextBox(null, null, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, new TextChangedEventHandler(OnTextBoxTextChanged));
      // The font family name is read from a localized resource.
      _textBoxMorphParams.FontFamily = new FontFamily(Localize("ConsoleFontText"));
      _textBoxMorphParams.FontSize = 12;
      _textBoxMorphParams.AcceptsTab = true;
      DockPanel.SetDock(_textBoxMorphParams, Dock.Top);
      this.Children.Add(_textBoxMorphParams);
    }

    private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      OnTextChanged(e);
    }

    private void OnMorphParamsFileSelected(object sender, RoutedEventArgs e)
    {
      // The dialog starts from the current text and the filter; a null result leaves the text as
      // it is.
      var result = TextDialogs.ShowEditor(Text, GetTextFilter(), Window.GetWindow(this));
      if (result != null)
      {
        // Only a result that differs from the current text is assigned.
        if (Text != result)
          Text = result;
      }
    }

    /// <summary>
    /// Gets or sets the textual contents of the morph params text box.
    /// </summary>
    public string Text
    {
      get { return _textBoxMorphParams.Text; }
      set { _textBoxMorphParams.Text = value; }
    }

    public TextWrapping TextWrap
    {
      get { return _textBoxMorphParams.TextWrapping; }
      set { _textBoxMorphParams.TextWrapping = value; }
    }

    /// <summary>
    /// Give the input line focus.
    /// </summary>
    public void FocusText()
    {
      _textBoxMorphParams.Focus();
    }

    public bool AttachHint(string message, Action errorAction)
    {
      // Returns the result of the single-line validation helper applied to the inner text box.
      return TextBoxBehaviors.ValidateSingleLineControl(_textBoxMorphParams, message, false, errorAction);
    }
    public Func<string, string> GetTextFilter()
    {
      // Null until SetTextFilter is called.
      return _setDefaultValue;
    }

    public void SetTextFilter(Func<string, string> setDefaultValue)
    {
      _setDefaultValue = setDefaultValue;
    }

    protected string Localize(string key)
    {
      // A missing key yields an empty string, so callers never receive null.
      return Localizer.Localize(this, key) ?? string.Empty;
    }

    private event TextChangedEventHandler _TextChanged;
    public void AddTextChangedHandler(TextChangedEventHandler e)
    {
      _TextChanged += e;
    }
    public void RemoveTextChangedHandler(TextChangedEventHandler e)
    {
      _TextChanged -= e;
    }

    protected virtual void OnTextChanged(TextChangedEventArgs e)
    {
      // The sender is this panel, not the inner text box, so handlers see the TextInputPanel.
      if (_TextChanged != null) _TextChanged(this, e);
    }
  }
}
