/*
 * Keeps the text box's Text and the Expression dependency property in step: typing or leaving the
 * box copies Text into Expression, and setting Expression, for example through a two-way binding,
 * writes it back into Text. Enter, F4 or a click on a template border opens the expression dialog,
 * which receives the names, context, caption, type, unit and parameter settings stored through the
 * setters, so those must be set before the user can open it. A non-null dialog result replaces
 * Expression and raises ExpressionSelected. The input-enabled flag controls both the keyboard
 * shortcuts and the visibility of the border.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Expressions;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Views {
/// <summary>
/// A text box holding an expression, with a button that opens the expression dialog.
/// </summary>
internal sealed class ExpressionTextBox : TextBox {
public ExpressionTextBox() {
// SetInputEnabled applies the template here, so the dialog border is found and made visible as
// soon as the control is created.
Style = (Style)FindResource(ResourceStrings.ResolveString(548513675));
SetInputEnabled(true);
}

/// <summary>
/// Value of the control. Set in the property browser
/// </summary>
public static readonly DependencyProperty ExpressionProperty =
DependencyProperty.Register(ResourceStrings.ResolveString(548639924), typeof(string), typeof(ExpressionTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnExpressionPropertyChanged));

private ExportScope context;
/// <summary>
/// Context passed on to the expression dialog.
/// </summary>
public ExportScope Context {
    get => context;
    set => context = value;
}
/// <summary>
/// Stays null until SetColumnNames is called, and is passed on to the dialog as it is.
/// </summary>
private IEnumerable<string> columnNames;
public IEnumerable<string> GetColumnNames() {
return columnNames;
}

public void SetColumnNames(IEnumerable<string> value) {
columnNames = value;
}

private IEnumerable<string> variableNames;
public IEnumerable<string> GetVariableNames() {
return variableNames;
}

public void SetVariableNames(IEnumerable<string> value) {
variableNames = value;
}

private string title = string.Empty;
public string GetCaption() {
return title;
}

public void SetCaption(string value) {
title = value;
}

private string valueTypeName = string.Empty;
public string ValueTypeName {
    get => valueTypeName;
    set => valueTypeName = value;
}

private string displayUnit = string.Empty;
public string GetDisplayUnit() {
return displayUnit;
}

public void SetDisplayUnit(string value) {
displayUnit = value;
}

/// <summary>
/// Passed to the expression dialog as its parameter factory.
/// </summary>
private Func<string, ParameterBase> resolveParameter;
public Func<string, ParameterBase> GetParameterFactory() {
return resolveParameter;
}

public void SetParameterFactory(Func<string, ParameterBase> value) {
resolveParameter = value;
}

private bool allowParameters = true;
public bool AllowParameters {
    get => allowParameters;
    set => allowParameters = value;
}

/// <summary>
/// Starts false, but the constructor switches it on.
/// </summary>
private bool inputEnabled;

/// <summary>
/// Backing delegates for the three events; each is fired only through its Raise method.
/// </summary>
private EventHandler expressionChanged;
private EventHandler dialogOpening;
private EventHandler expressionSelected;

/// <inheritdoc />
public override void OnApplyTemplate() {
// Without the border part in the template no click handler is attached, and only the keyboard can
// open the dialog.
var showPanelBorder = (Border)GetTemplateChild(ResourceStrings.ResolveString(548575308));
if (showPanelBorder != null) {
    showPanelBorder.MouseLeftButtonUp += OnButtonBorderClicked;
}

base.OnApplyTemplate();
}

protected override void OnPreviewKeyDown(KeyEventArgs e) {
// Handled in the preview stage, so the text box itself never receives this Enter.
if (e.Key == Key.Enter && IsInputEnabled()) {
    OpenExpressionDialog();
    e.Handled = true;
}
base.OnPreviewKeyDown(e);
}

protected override void OnKeyDown(KeyEventArgs e) {
if (e.Key == Key.F4 && IsInputEnabled()) {
    OpenExpressionDialog();
    e.Handled = true;
}
base.OnKeyDown(e);
}

protected override void OnTextChanged(TextChangedEventArgs e) {
// Setting Expression calls OnExpressionPropertyChanged, which writes the same text back; WPF skips
// the callback when the value is unchanged, so the round trip stops there.
Expression = GetText();
RaiseExpressionChanged(e);
base.OnTextChanged(e);
}

protected override void OnLostFocus(RoutedEventArgs e) {
// Raises ExpressionChanged on every focus loss, even when the text has not changed.
Expression = GetText();
RaiseExpressionChanged(EventArgs.Empty);
base.OnLostFocus(e);
}

protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
if (IsInputEnabled()) {
    // When ApplyQuote reports the input as handled, the text box no longer inserts the typed
    // characters itself.
    e.Handled = TextEditHelper.ApplyQuote(this, e.Text);
}
base.OnPreviewTextInput(e);
}

private void OpenExpressionDialog() {
// Raised before the dialog is built, so handlers can still change the names or context it
// receives.
RaiseDialogOpening(EventArgs.Empty);
var updated = ExpressionDialog.ShowExpressionDialog(Expression, GetVariableNames(), GetColumnNames(), Context, GetCaption(), ValueTypeName, GetDisplayUnit(), GetParameterFactory(), AllowParameters);
// A null result leaves Expression untouched and raises nothing; otherwise the new text first
// raises ExpressionChanged through OnTextChanged, then ExpressionSelected.
if (updated != null) {
    Expression = updated;
    RaiseExpressionSelected(EventArgs.Empty);
}
}

/// <summary>
/// Validates that the property has any value. Focuses the text box and shows a message if not.
/// Arguments are the descriptive text of the control and whether it names several items.
/// </summary>
public bool ValidateNotEmpty(string name, bool plural) {
// Whitespace-only text counts as empty; the message is built from the given name, a resource text,
// IsAreString for the plural flag and a closing resource text.
if (string.IsNullOrWhiteSpace(Expression)) {
    Focus();
    MessageDialogs.ShowError(name + ResourceStrings.ResolveString(548604189) + ContractsUtil.IsAreString(plural) + ResourceStrings.ResolveString(548513705), this);
    return false;
}
return true;
}

/// <summary>
/// Validates the value of the Expression property, shows a message and returns false if it is invalid.
/// </summary>
public bool ValidateExpression(string name, Project p) {
    bool failed;
    // Only the failure flag is used; the evaluated value is discarded.
    WindowHelper.EvaluateFormula(Expression, p, out failed);
    if (failed) {
        Focus();
        MessageDialogs.ShowError(name + ResourceStrings.ResolveString(548513619), this);
        return false;
    }
    return true;
}

/// <summary>
/// Whether the expression button is shown and the expression dialog can be opened.
/// </summary>
public bool IsInputEnabled() {
return inputEnabled;
}

public void SetInputEnabled(bool value) {
inputEnabled = value;
// Forces the template to be applied so the border lookup works even before the control is first
// laid out.
ApplyTemplate();
var showPanelBorder = (Border)GetTemplateChild(ResourceStrings.ResolveString(548575308));
if (showPanelBorder != null) {
    WpfUtil.SetVisibility(inputEnabled, new UIElement[] { showPanelBorder });
}
}

private static void OnExpressionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
((ExpressionTextBox)sender).SetText((string)e.NewValue);
}

/// <summary>
/// Set/gets the value of the expression
/// </summary>
public string Expression {
get { return (string)GetValue(ExpressionProperty); }
set { SetValue(ExpressionProperty, value); }
}

public string GetText() {
return Text;
}

public void SetText(string value) {
Text = value;
}

/// <summary>
/// Event which fires when the expression of the control changes
/// </summary>
public event EventHandler ExpressionChanged {
add {
// Lock-free add: the combined delegate is stored only if the field still holds the value read, and
// the loop retries when another thread replaced it in between.
var oldEvent = expressionChanged;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Combine(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref expressionChanged, eventHandler, newEvent);
} while (oldEvent != newEvent);
}
remove {
// Same compare-and-retry loop as above, removing the handler instead.
var oldEvent = expressionChanged;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Remove(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref expressionChanged, eventHandler, newEvent);
} while (oldEvent != newEvent);
}
}

/// <summary>
/// Event which fires when the user opens the Expression Dialog (in case anything needs to be validated on open)
/// </summary>
public void AddDialogOpeningHandler(EventHandler value) {
// Same compare-and-retry pattern for the DialogOpening handlers.
var oldEvent = dialogOpening;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Combine(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref dialogOpening, eventHandler, newEvent);
} while (oldEvent != newEvent);
}

public void RemoveDialogOpeningHandler(EventHandler value) {
var oldEvent = dialogOpening;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Remove(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref dialogOpening, eventHandler, newEvent);
} while (oldEvent != newEvent);
}

public event EventHandler ExpressionSelected {
add {
var oldEvent = expressionSelected;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Combine(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref expressionSelected, eventHandler, newEvent);
} while (oldEvent != newEvent);
}
remove {
var oldEvent = expressionSelected;
EventHandler newEvent;
do {
newEvent = oldEvent;
var eventHandler = (EventHandler)System.Delegate.Remove(newEvent, value);
oldEvent = System.Threading.Interlocked.CompareExchange(ref expressionSelected, eventHandler, newEvent);
} while (oldEvent != newEvent);
}
}

protected void RaiseExpressionChanged(EventArgs e) {
// With no subscribers the null-conditional call does nothing.
expressionChanged?.Invoke(this, e);
}

protected void RaiseDialogOpening(EventArgs e) {
dialogOpening?.Invoke(this, e);
}

protected void RaiseExpressionSelected(EventArgs e) {
expressionSelected?.Invoke(this, e);
}

private void OnButtonBorderClicked(object sender, MouseButtonEventArgs e) {
OpenExpressionDialog();
}
}
}
