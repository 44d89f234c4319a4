/*
 * A modal dialog that edits one nullable decimal with an optional minimum, maximum, step increment
 * and required flag. TryEditValue builds the dialog, copies the arguments into the input control
 * and shows it. It writes the edited value back through the ref parameter only when the dialog
 * returns true. The OK button sets that result only after the input passes validation, so an
 * invalid entry keeps the dialog open.
 */
using Morph.CSContracts.Util;
using System;
using System.Windows;
using Views;

namespace App.Dialogs
{
  /// <summary>
  /// Interaction logic for DecimalInputDialog.xaml.
  /// </summary>
  internal sealed partial class DecimalInputDialog : Views.DialogWindowBase
  {
    private string prompt = string.Empty;

    public DecimalInputDialog()
    {
      this.InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      // SizeToContent is switched to Manual after initialization, so later content changes do not
      // resize the window.
      this.SizeToContent = SizeToContent.Manual;
    }

    protected override void OnActivated(EventArgs e)
    {
      // Focus moves to the input on every activation, not only the first.
      this.decimalInput.Focus();
      base.OnActivated(e);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
      this.Accept();
    }

    public string GetPrompt()
    {
      return this.prompt;
    }

    public void SetPrompt(string value)
    {
      this.prompt = value;
      // The stored prompt keeps its original form, while the label gets a colon only when it is
      // missing: "Amount" shows as "Amount:", and "Amount:" is left as it is.
      this.promptBlock.Text = StringUtil.AppendIfNotEndsWith(this.prompt, ":", false);
    }

    public Decimal? Value
    {
      get
      {
        return this.decimalInput.Value;
      }
      set
      {
        this.decimalInput.Value = value;
      }
    }

    public Decimal? GetMinimum()
    {
      return this.decimalInput.MinValue;
    }

    public void SetMinimum(Decimal? value)
    {
      this.decimalInput.MinValue = value;
    }

    public Decimal? GetMaximum()
    {
      return this.decimalInput.MaxValue;
    }

    public void SetMaximum(Decimal? value)
    {
      this.decimalInput.MaxValue = value;
    }

    public Decimal GetIncrement()
    {
      return this.decimalInput.Increment;
    }

    public void SetIncrement(Decimal value)
    {
      this.decimalInput.Increment = value;
    }

    public bool GetIsRequired()
    {
      return this.decimalInput.IsRequired;
    }

    public void SetIsRequired(bool value)
    {
      this.decimalInput.IsRequired = value;
    }

    private void Accept()
    {
      // The raw prompt is passed to Validate; on failure DialogResult stays unset and the window
      // remains open.
      if (!this.decimalInput.Validate(this.GetPrompt(), null))
        return;
      this.DialogResult = new bool?(true);
    }

    public static bool TryEditValue(ref Decimal? value, string prompt, string title, Decimal? minimum, Decimal? maximum, bool isRequired, Decimal increment = 10M, Window owner = null)
    {
      DecimalInputDialog inputDialog = new DecimalInputDialog();
      inputDialog.SetPrompt(prompt);
      inputDialog.Owner = owner;
      inputDialog.Value = value;
      inputDialog.SetMinimum(minimum);
      inputDialog.SetMaximum(maximum);
      inputDialog.SetIsRequired(isRequired);
      inputDialog.SetIncrement(increment);
      // A null or empty title falls back to the application product name.
      inputDialog.Title = !string.IsNullOrEmpty(title) ? title : WpfUtil.GetApplicationProductName();
      DecimalInputDialog dialog = inputDialog;
      // ShowDialog returns false when the window is closed without Accept, so the ref value is
      // left unchanged in that case.
      bool result = dialog.ShowDialog().Value;
      if (result)
        value = dialog.Value;
      return result;
    }
  }
}
