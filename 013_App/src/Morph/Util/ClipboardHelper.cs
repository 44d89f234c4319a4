/*
 * Copies text, or data under a named format, to the clipboard through WinFormsUtil. Both overloads
 * share one failure path: any exception goes first to the optional ExceptionHandlerCallback, then
 * into a localized information message that includes the exception text. The message is owned by
 * the window holding ownerObject when one is given.
 */
namespace Morph.Util;

using System.Windows;

using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;

using static Morph.Metadata.Messages;

internal static class ClipboardHelper {
	/// <summary>
	/// When this is null, failures still show the message box.
	/// </summary>
	public static Action<Exception, string, string>? ExceptionHandlerCallback { get; set; }

	#region Public methods

	public static void Copy(string text, DependencyObject? ownerObject) {
		var parentWindow = ownerObject == null ? null : Window.GetWindow(ownerObject);

		try {
			WinFormsUtil.CopyToClipboard(text, 10, 10);
		} catch (Exception exc) {
			ExceptionHandlerCallback?.Invoke(exc, Instance, string.Empty);
			MessageBoxHelper.ShowInformationMessageBox(
				string.Format(Localizer.Localize(ES_copyToClipboardError_Format), exc.Message),
				parentWindow);
		}
	}

	public static void Copy(string format, object data, DependencyObject? ownerObject) {
		var parentWindow = ownerObject == null ? null : Window.GetWindow(ownerObject);

		try {
			WinFormsUtil.CopyToClipboard(format, data, 10, 10);
		} catch (Exception exc) {
			ExceptionHandlerCallback?.Invoke(exc, Instance, string.Empty);
			MessageBoxHelper.ShowInformationMessageBox(
				string.Format(Localizer.Localize(ES_copyToClipboardError_Format), exc.Message),
				parentWindow);
		}
	}

	#endregion
}
