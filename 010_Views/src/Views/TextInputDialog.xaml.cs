/*
 * Code-behind for the text input dialog: it switches the input box between single-line and
 * multi-line layouts, exposes text, length and caption accessors, and routes OK and Clear to
 * Accept. GetText trims, so leading and trailing whitespace never reaches callers.
 */
using System;
using System.Windows;

using System.Windows.Controls;

using Morph.CSContracts.Util;

namespace Views {

/// <summary>
/// Interaction logic for TextInputDialog.xaml
/// </summary>
internal sealed partial class
TextInputDialog: DialogWindow {
public TextInputDialog() {
this.InitializeComponent();

// Runs once the window has loaded, after the caller has set the text and mode, so the clear button
// state matches them.
this.Loaded += (e, v) => {
WpfUtil.RemoveWindowMaximizeButton(this);
WpfUtil.RemoveWindowMinimizeButton(this);
this.UpdateClearButton();
};
}

protected override void
OnInitialized(EventArgs e) {
base.OnInitialized(e);

this.ResizeMode = ResizeMode.CanResizeWithGrip;
this.SizeToContent = SizeToContent.Manual;
} // OnInitialized

protected override void
OnActivated(System.EventArgs e) {
// Focus goes to the input box each time the window activates.
this.InputBox.Focus();
base.OnActivated(e);
}

public string
GetText() {
return this.InputBox.Text.Trim();
}

public void
SetText(string value) {
this.InputBox.Text = value;
}

public int
GetMaxLength() {
return this.InputBox.MaxLength;
}

public void
SetMaxLength(int value) {
this.InputBox.MaxLength = value;
}

public bool
IsMultiLine() {
return this.multiLine;
}

public void
SetMultiLine(bool value) {
this.multiLine = value;

WpfUtil.
SetVisibility(this.multiLine,
this.ClearButton);
}

public bool
GetAcceptsReturn() {
return this.InputBox.AcceptsReturn;
}

/// <summary>
/// Single-line mode fixes the box at 24 and the window at 120 with that as its maximum; multi-line
/// lets the box size itself (NaN height), starts the window at 300 and removes the maximum.
/// </summary>
public void
ApplySingleLineMode(bool value) {
if (value) {
this.InputBox.
AcceptsReturn = false;

this.InputBox.
AcceptsTab = false;

this.InputBox.
Style =
(Style) this.FindResource(StringTable.Lookup(1419666081));

this.InputBox.
VerticalScrollBarVisibility =
ScrollBarVisibility.Hidden;

this.InputBox.
TextWrapping = TextWrapping.NoWrap;

this.InputBox.Height = 24.0;

this.Height = 120.0;
this.MaxHeight = 120.0;
}
else {
this.InputBox.
AcceptsReturn = true;

this.InputBox.
AcceptsTab = true;

this.InputBox.
Template =
(ControlTemplate) this.FindResource(StringTable.Lookup(1419675886));

this.InputBox.
VerticalScrollBarVisibility =
ScrollBarVisibility.Auto;

this.InputBox.
TextWrapping = TextWrapping.Wrap;

this.InputBox.Height = Double.NaN;

this.MaxHeight = Double.PositiveInfinity;
this.Height = 300.0;
}

// Either way the current height becomes the minimum, so the window cannot shrink below its
// starting size.
this.MinHeight =
this.Height;
}

public string
GetButtonText() {
return this.OkButton.Content.ToString();
}

public void
SetButtonText(string value) {
this.OkButton.Content = value;
}

/// <summary>
/// Clearing submits at once; Accept lets the empty text through because this button is visible only
/// when multiLine is set.
/// </summary>
private void OnClearClick(object e, RoutedEventArgs v) {
this.InputBox.Text = string.Empty;
this.Accept();
}

private void OnOkClick(object e, RoutedEventArgs v) {
this.Accept();
}

private void OnInputTextChanged(object e, TextChangedEventArgs v) {
this.UpdateClearButton();
}
}}
