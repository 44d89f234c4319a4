/*
 * Runs a modal prompt for one number. ShowNumericDialog builds the window, copies the prompt,
 * start value, bounds and step into NumericBox, and shows it under the given owner. The OK button
 * runs Save, which asks NumericBox to validate its text, using the prompt as the field name, and
 * closes the dialog only when the check passes. The caller's value is overwritten only on a true
 * result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed partial class NumericInputDialog : DialogWindowBase
  {
    public NumericInputDialog()
    {
      InitializeComponent();
      Loaded += onLoaded;
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      this.SizeToContent = SizeToContent.Manual;
    }

    protected override void OnActivated(EventArgs e)
    {
      // Runs on every activation, so focus returns to the number box each time the window comes
      // back to the front, not only when it is first shown.
      NumericBox.Focus();
      base.OnActivated(e);
    }

    private void onLoaded(object sender, EventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);
    }

    private void onBtnOK_Click(object sender, RoutedEventArgs e)
    {
      Save();
    }

    private string prompt = string.Empty;

    public string GetPrompt()
    {
      return prompt;
    }

    public void SetPrompt(string label)
    {
      prompt = label;
      // GetPrompt keeps the label exactly as passed, and Save uses it as the field name in
      // validation messages; only the displayed text goes through AppendIfNotEndsWith.
      MessageBlock.Text = StringUtil.AppendIfNotEndsWith(prompt, " ", ignoreCase: false);
    }

    public decimal? Value
    {
      get
      {
        return NumericBox.Value;
      }
      set
      {
        NumericBox.Value = value;
      }
    }


    public decimal? GetMinimum()
    {
      return NumericBox.Minimum;
    }

    public void SetMinimum(decimal? value)
    {
      NumericBox.Minimum = value;
    }

    public decimal? GetMaximum()
    {
      return NumericBox.Maximum;
    }

    public void SetMaximum(decimal? value)
    {
      NumericBox.Maximum = value;
    }

    public decimal GetIncrement()
    {
      return NumericBox.Increment;
    }

    public void SetIncrement(decimal value)
    {
      NumericBox.Increment = value;
    }

    public bool GetAllowDecimals()
    {
      return NumericBox.IsRequired;
    }

    public void SetAllowDecimals(bool value)
    {
      NumericBox.IsRequired = value;
    }

    private void Save()
    {
      // A failed check has already shown its message and focused the box. DialogResult stays
      // unset, so the dialog stays open for another try.
      bool isValid = NumericBox.Validate(this.GetPrompt(), null);
      if (isValid)
      {
        // Setting DialogResult closes the modal window and makes ShowDialog return true.
        this.DialogResult = true;
      }
    }

    public static bool ShowNumericDialog(ref decimal? value, string customText, string titleCustom, decimal? minValue, decimal? maxValue, bool allowDecimals, decimal increment, Window parent)
    {
      NumericInputDialog window = new NumericInputDialog();
      window.SetPrompt(customText);
      window.Owner = parent;
      window.Value = value;
      window.SetMinimum(minValue);
      window.SetMaximum(maxValue);
      window.SetAllowDecimals(allowDecimals);
      window.SetIncrement(increment);


      if (!string.IsNullOrEmpty(titleCustom))
      {
        window.Title = titleCustom;
      }
      else
      {
        window.Title = WpfUtil.GetApplicationProductName();
      }

      // Closing the window without OK gives false here, so value keeps what the caller passed in.
      bool returnValue = window.ShowDialog().Value;
      if (returnValue)
      {
        value = window.Value;
      }
      return returnValue;
    }

  }
}
