/*
 * Modal dialog that shows a value to be replaced next to a box for the new value; the static
 * helper creates it with the old value, shows it, and hands back the typed text only when the user
 * confirms.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Morph
{
  internal partial class CellReplaceDialog
  {
    public CellReplaceDialog()
    {
      this.InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      this.ResizeMode = ResizeMode.CanResizeWithGrip;
      // Width follows the content, while height is left to the window's own size and the resize
      // grip.
      this.SizeToContent = SizeToContent.Width;
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
      this.btnOK.SetFocus();

      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return true.
      this.DialogResult = true;
    }

    public string ReplaceValue
    {
      get { return this.txtReplaceValue.Text; }
      set { this.txtReplaceValue.Text = value; }
    }

    public string Value
    {
      get { return this.txtValue.Text; }
      set { this.txtValue.Text = value; }
    }

    public static bool ShowCellReplaceDialog(string replaceValue, out string value)
    {
      CellReplaceDialog dlg = new CellReplaceDialog {ReplaceValue = replaceValue};
      var result = dlg.ShowDialog().Value;
      // On cancel or close the out value is empty rather than whatever was typed.
      value = result ? dlg.Value : string.Empty;
      return result;
    }
  }
}
