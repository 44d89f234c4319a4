/*
 * Copies text, or data under a named clipboard format, to the clipboard. On failure it passes the
 * exception to ExceptionHandlerCallback and shows a localized error box owned by the window that
 * holds ownerObject.
 */
using System;
using Morph.CSContracts.Localization;

namespace Morph.Util {
  using System.Reflection;

  [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
  static class ClipboardHelper {

    /// <summary>
    /// Null by default, in which case a failure only produces the error box.
    /// </summary>
    public static Action<Exception /*exception*/, string /*operation*/, string /*fileName*/> ExceptionHandlerCallback { get; set; } = null;

    public static void Copy(string text, System.Windows.DependencyObject ownerObject) {
      System.Windows.Window owner = null;
      // With a null ownerObject the error box is shown without an owner window.
      if(ownerObject != null)
        owner = System.Windows.Window.GetWindow(ownerObject);

      try {
        Wpf.Common.Utils.WinFormsUtil.CopyToClipboard(text, 10, 10);
      }
      catch(Exception ex) {
        // The exception is reported before the error box is shown, tagged with an operation name
        // that differs per overload and no file name.
        ExceptionHandlerCallback?.Invoke(ex, "Copy text to Clipboard", string.Empty);
        MessageBoxHelper.ErrorMessageBox(string.Format(Localizer.Localize("Cannot copy value. An error has occurred:\r\n{0}"), ex.Message), owner);
      }
    }

    public static void Copy(string format, object data, System.Windows.DependencyObject ownerObject) {
      System.Windows.Window owner = null;
      if(ownerObject != null)
        owner = System.Windows.Window.GetWindow(ownerObject);

      try {
        // format names the clipboard format under which data is stored.
        Wpf.Common.Utils.WinFormsUtil.CopyToClipboard(format, data, 10, 10);  
      }
      catch(Exception ex) {
        ExceptionHandlerCallback?.Invoke(ex, "Copy data to Clipboard", string.Empty);
        MessageBoxHelper.ErrorMessageBox(string.Format(Localizer.Localize("Cannot copy value. An error has occurred:\r\n{0}"), ex.Message), owner);
      }
    }
  }
}
