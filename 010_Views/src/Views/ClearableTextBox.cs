/*
 * A text box whose template supplies a clear part that empties the text when clicked with the left
 * mouse button. That part is enabled only while there is text, rechecked when the template is
 * applied and on each text change. A separate container part is shown or hidden from a stored
 * flag. A helper rejects empty input by focusing the box and showing an error.
 */
namespace Views
{
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Animation;

  class ClearableTextBox : System.Windows.Controls.TextBox
  {
    public ClearableTextBox() : base()
    {
      Style = (System.Windows.Style)FindResource(ResourceStrings.Lookup(0x549E4772));
    }
    private System.Windows.Controls.Border clearButton;
    private bool clearVisible = true;
    public override void OnApplyTemplate()
    {
      // The template may lack this part; the result is then null, no click handler is attached and
      // UpdateClearButton does nothing.
      clearButton = (System.Windows.Controls.Border)GetTemplateChild(ResourceStrings.Lookup(0x549E4708));
      if (clearButton != null)
      {
        clearButton.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(OnClearButtonClick);
      }

      this.UpdateClearButton();
      base.OnApplyTemplate();
    }

    protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
    {
      this.UpdateClearButton();
      base.OnTextChanged(e);
    }

    private void UpdateClearButton()
    {
      if (clearButton != null)
      {
        // Null or "" disables the part, and "a" enables it.
        clearButton.IsEnabled = (false == string.IsNullOrEmpty(Text));
      }
    }

    public bool ValidateNotEmpty(string fieldName)
    {
      if (string.IsNullOrEmpty(Text))
      {
        Focus();
        MessageService.ShowError(fieldName + ResourceStrings.Lookup(0x549E637C), null);
        return false;
      }

      return true;
    }

    public bool IsClearVisible()
    {
      return clearVisible;
    }

    public void SetClearVisible(bool visible)
    {
      clearVisible = visible;
      ApplyClearVisibility();
    }

    private void ApplyClearVisibility()
    {
      // Forces the template to be built, so the container can be found even when this is called
      // before the control has loaded.
      ApplyTemplate();
      var clearContainer = (System.Windows.Controls.Border)GetTemplateChild(ResourceStrings.Lookup(0x549E4720));
      if (clearContainer != null)
      {
        Morph.CSContracts.Util.WpfUtil.SetVisibility(clearVisible, clearContainer);
      }
    }

    private void OnClearButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      Clear();
    }
  }
}
