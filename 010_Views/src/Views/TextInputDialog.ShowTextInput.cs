/*
 * Accepts or rejects the dialog's entry and provides a static helper that configures, shows and
 * reads back a text input dialog.
 */
using System.Windows;

using Morph.CSContracts.Util;

namespace Views {

/// <summary>
/// A dialog that allows inputting text.
/// </summary>
internal sealed partial class
TextInputDialog: DialogWindow {
bool multiLine = false;

void
Accept() {
// Empty text is rejected only when multiLine is false; with it true an empty entry is accepted.
if (
this.IsMultiLine() == false &&
string.IsNullOrEmpty(
this.GetText())) {
MessageService.ShowError(StringTable.Lookup(1419723319), null);
this.InputBox.Focus();
return;
}

this.DialogResult = true;
}

void
UpdateClearButton() {
if (
this.multiLine)
this.ClearButton.IsEnabled = !(string.IsNullOrEmpty(
this.GetText()));
}

/// <summary>
/// Only when the dialog closes with a true result is result replaced by the trimmed text; otherwise
/// it is left as passed. A maxLength of zero or less keeps the box's existing limit, and an empty
/// title falls back to the product name.
/// </summary>
public static bool
ShowTextInput(ref string result,
  string title,
  int maxLength,
  bool textIsSingleLine,
  bool plusQuotesVisibility,
  string actionButtonCaption,
  Window owner) {

var inputDialog = new
Views.TextInputDialog();

inputDialog.
SetText(result);
inputDialog.Owner = owner;
inputDialog.
ApplySingleLineMode(textIsSingleLine);

if (maxLength > 0)
inputDialog.
SetMaxLength(maxLength);

if (!string.IsNullOrEmpty(title))
inputDialog.Title = title;
else
inputDialog.Title = WpfUtil.GetApplicationProductName();

if (!string.IsNullOrEmpty(actionButtonCaption))
inputDialog.
SetButtonText(actionButtonCaption);

// The multiLine flag, and so the clear button and empty-entry acceptance, follows
// plusQuotesVisibility rather than textIsSingleLine.
inputDialog.
SetMultiLine(plusQuotesVisibility);

bool ok = inputDialog.
ShowDialog().
Value;

if (ok)
result = inputDialog.
GetText();

return ok;
} // ShowTextInput
}}
