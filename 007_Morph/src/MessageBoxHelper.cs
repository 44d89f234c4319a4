using System;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph {

  /// <summary>
  /// Помощник показа диалоговых окон. Некоторые из оболочек делают невозможными
  /// использование фокуса локального потока для выделения окна по отношению к активному окну совсем.
  /// </summary>
  static class MessageBoxHelper {

    /// <summary>
    /// This flag is true only inside the Window overloads, which the string-only and
    /// DependencyObject overloads call.
    /// </summary>
    public static bool IsMessageBoxShown { get; set; } = false;

    // обработчик для того, чтобы сим-клиент мог не отправлять ответы на запросы, если клиент заблокирован на отображении MessageBox-а
    public static event EventHandler MessageBoxShown;
    /// <summary>
    /// Raised after the box closes, but only if the call returns normally; an exception skips it.
    /// </summary>
    public static event EventHandler MessageBoxClosed;

    private static void OnMessageBoxShown() {
      MessageBoxShown?.Invoke(null, EventArgs.Empty);
    }

    private static void OnMessageBoxClosed() {
      MessageBoxClosed?.Invoke(null, EventArgs.Empty);
    }

    public static void InformationMessageBox(string message) {
      InformationMessageBox(message, null);
    }

    /// <summary>
    /// Resolves the window that hosts the element; if none is found, the box has no owner.
    /// </summary>
    public static void InformationMessageBox(string message, DependencyObject ownerObject = null) {
      Window owner = null;
      if(ownerObject != null)
        owner = Window.GetWindow(ownerObject);
      InformationMessageBox(message, owner);
    }

    public static void InformationMessageBox(string message, Window owner = null) {
      OnMessageBoxShown();
      IsMessageBoxShown = true;
      MessageBoxUtil.InformationMessageBox(message, null, owner);
      IsMessageBoxShown = false;
      OnMessageBoxClosed();
    }

    public static void ErrorMessageBox(string message) {
      // A bare null selects the Window overload, the more specific of the two optional
      // overloads (Window derives from DependencyObject).
      ErrorMessageBox(message, null);
    }

    public static void ErrorMessageBox(string message, DependencyObject ownerObject = null) {
      Window owner = null;
      if(ownerObject != null)
        owner = Window.GetWindow(ownerObject);
      ErrorMessageBox(message, owner);
    }

    public static void ErrorMessageBox(string message, Window owner = null) {
      OnMessageBoxShown();
      IsMessageBoxShown = true;
      MessageBoxUtil.ErrorMessageBox(message, null, owner);
      IsMessageBoxShown = false;
      OnMessageBoxClosed();
    }

    public static bool YesNoMessageBox(string message, DependencyObject ownerObject) {
      Window owner = null;
      if(ownerObject != null)
        owner = Window.GetWindow(ownerObject);
      return YesNoMessageBox(message, owner);
    }

    public static bool YesNoMessageBox(string message, Window owner = null) {
      OnMessageBoxShown();
      IsMessageBoxShown = true;
      var retVal = MessageBoxUtil.YesNoMessageBox(message, null, owner);
      IsMessageBoxShown = false;
      OnMessageBoxClosed();
      return retVal;
    }

    public static bool? YesNoCancelMessageBox(string message, Window owner = null) {
      OnMessageBoxShown();
      IsMessageBoxShown = true;
      var retVal = MessageBoxUtil.YesNoCancelMessageBox(message, null, owner);
      IsMessageBoxShown = false;
      OnMessageBoxClosed();
      return retVal;
    }

    public static bool? YesNoCancelMessageBox(string message, DependencyObject ownerObject) {
      Window owner = null;
      if(ownerObject != null)
        owner = Window.GetWindow(ownerObject);
      return YesNoCancelMessageBox(message, owner);
    }

    public static void ExceptionMessageBox(Exception ex, DependencyObject ownerObject = null) {
      ExceptionMessageBox(ex, string.Empty, ownerObject);
    }

    public static void ExceptionMessageBox(Exception ex, Window owner = null) {
      ExceptionMessageBox(ex, string.Empty, owner);
    }

    public static void ExceptionMessageBox(Exception ex, string msg, DependencyObject ownerObject = null) {
      Window owner = null;
      if(ownerObject != null)
        owner = Window.GetWindow(ownerObject);
      ExceptionMessageBox(ex, msg, owner);
    }

    /// <summary>
    /// MessageBoxShown and MessageBoxClosed are raised once around the error box shown here.
    /// </summary>
    public static void ExceptionMessageBox(Exception ex, string prepend, Window owner = null) {
      OnMessageBoxShown();
      IsMessageBoxShown = true;
      // The exception is flattened before its message is read, so nested causes are shown as one
      // message.
      ex = HelperUtil.FlattenException(ex, null);
      var msg = ex.Message;
      // The prefix is joined with no separator, so callers add their own, for example "Save
      // failed: ".
      if(!string.IsNullOrWhiteSpace(prepend))
        msg = prepend + msg;
      MessageBoxUtil.ErrorMessageBox(msg, null, owner);
      IsMessageBoxShown = false;
      OnMessageBoxClosed();
    }
  }
}
