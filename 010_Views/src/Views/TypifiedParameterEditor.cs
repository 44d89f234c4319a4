using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Parameters;
using System.Windows.Media;
namespace Views
{
/// <summary>
/// Editor for a TypifiedText with three editors stacked in one grid cell. Only the one matching the
/// current type is shown. The picker in the second column switches the type.
/// </summary>
internal sealed class
TypifiedParameterEditor
: UserControl
{
private bool
validationSuppressed = false;
private bool
commitOnTextChange = false;
private ComboPicker
typePicker;
private ActionTextBox
textBox; private ParameterComboBox
parameterComboBox; private MissableComboBox
choiceComboBox;
private IEnumerable<string>
choices;
private string
textValue = string.Empty,
choiceValue = string.Empty, parameterValue = string.Empty; private TypifiedText
typifiedText = null;
		private string
literalLabel = "Var"; 	private string
parameterLabel = "Exp"; 	private string
expressionLabel = "Ano";
		/// <summary>
		/// Binds two-way by default. Every new value goes through ApplyTypifiedText, which reloads
		/// the editors.
		/// </summary>
		public readonly static DependencyProperty
TypifiedTextProperty = DependencyProperty.Register("TypifiedText",
typeof(TypifiedText), typeof(
TypifiedParameterEditor),
new FrameworkPropertyMetadata(null,
FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
OnTypifiedTextChanged));
public TypifiedParameterEditor()
{
Grid grid = new Grid();
// Column 0 stretches for the editors. Column 1 is sized to fit the picker.
WpfUtil.AddGridColumns(grid, new GridLength(1.0, GridUnitType.Star),
GridLength.Auto);
// "Type" button.
typePicker = new ComboPicker();
typePicker.Width = 24.0;
typePicker.Height = 24.0;
typePicker.Margin = new Thickness(0.0);
typePicker.ToolTip = "Toggle text+parameter, text, and parameter";
// The initial value joins all three labels separated by spaces.
typePicker.SelectedValue = LiteralLabel
+ " " + ParameterLabel + " " + ExpressionLabel();
typePicker.DropDownClosed +=
OnTypeChanged;
WpfUtil.AddToGrid(typePicker, grid, 1, 0);
// Single line text box for text+param, text.
textBox = new ActionTextBox();
textBox.Height = 24.0;
textBox.TextChanged +=
delegate(object sender, TextChangedEventArgs e)
{
textValue = textBox.Text;
// Keep the parameter box's proposed value in step with the typed text on every keystroke, not only
// on commit.
parameterComboBox.NewParameterValue = textValue;
// With CommitOnTextChange set, each keystroke commits instead of waiting for Return or loss of
// focus.
if (CommitOnTextChange)
CommitIfChanged();
};
textBox.KeyDown += OnTextBoxKeyDown;
textBox.LostFocus += OnTextBoxLostFocus;
textBox.AddCompletedHandler(OnTextTransformed);
WpfUtil.AddToGrid(textBox, grid, 0, 0);
// Parameter combo box.
parameterComboBox = new ParameterComboBox();
parameterComboBox.Height = 24.0;
parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0);
// Non-editable combo box.
choiceComboBox = new MissableComboBox();
choiceComboBox.Height = 24.0;
choiceComboBox.SelectionChanged += OnChoiceSelectionChanged;
WpfUtil.AddToGrid(choiceComboBox, grid, 0, 0);
Content = grid;
}
public bool
IsValidationSuppressed
{
get
{ return validationSuppressed; } set
{ validationSuppressed = value; }
}
public bool
CommitOnTextChange
{
get
{ return commitOnTextChange; } set
{ commitOnTextChange = value; }
}
void OnTypeChanged(object sender, EventArgs e)
/* Invoked when the type picker closes.*/
{
if (typifiedText == null || typePicker == null) return;
if (typePicker.GetSelectedText() == LiteralLabel)
typifiedText.Type = TypifiedTextType.Text;
else if (typePicker.GetSelectedText() == ParameterLabel)
typifiedText.Type = TypifiedTextType.Parameter;
else if (typePicker.GetSelectedText() == ExpressionLabel())
typifiedText.Type = TypifiedTextType.Expression;
// Retrieve the type/value pair.
if (typifiedText.Type == TypifiedTextType.Parameter)
typifiedText.Value = textValue;
else if (typifiedText.Type == TypifiedTextType.Text)
typifiedText.Value = choiceValue;
else if (typifiedText.Type == TypifiedTextType.Expression)
typifiedText.Value = parameterValue;
// Adjust the GUI accordingly.
UpdateEditors();
// Modified is raised only for type changes; value edits raise ValueCommitted instead.
OnModified(EventArgs.Empty);
}
void OnTextBoxKeyDown(object sender, KeyEventArgs e)
/* Invoked when a key is pressed on the text+param/text box.*/
{
if (e.Key == Key.Return)
CommitIfChanged();
}
void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
/* Invoked when the textbox loses focus.*/
{
CommitIfChanged();
}
void OnTextTransformed(object sender, EventArgs e)
/* Invoked when the action of the text box has transformed its text.*/
{
CommitIfChanged();
}
void OnParameterSelectionChanged(object sender, EventArgs e)
/* Invoked when the selection in the parameter combo box changes.*/
{
parameterValue = parameterComboBox.SelectedValue;
SyncValue();
OnValueCommitted(e);
}
void OnChoiceSelectionChanged(object sender, EventArgs e)
/* Invoked when the selection in the non-editable combo box changes.*/
{
choiceValue = choiceComboBox.SelectedValue;
// A picked choice also becomes the proposed value for the parameter box.
parameterComboBox.NewParameterValue = choiceValue;
SyncValue();
OnValueCommitted(e);
}
void CommitIfChanged()
/* Commits the text in the text box if it differs from the current value.*/
{
// Commit only when the text differs from the stored value. Return, losing focus and a transform
// can all fire for one edit, and only the first of them raises ValueCommitted.
if (typifiedText != null && textValue != typifiedText.Value)
{
SyncValue();
OnValueCommitted(EventArgs.Empty);
}
}
void SyncValue()
/* Synchronizes the value of the typified text with the value
* of the editor that matches its type.*/
{
if (typifiedText == null) return;
if (typifiedText.Type == TypifiedTextType.Parameter)
typifiedText.Value = textValue;
else if (typifiedText.Type == TypifiedTextType.Text)
typifiedText.Value = choiceValue;
else typifiedText.Value = parameterValue;
}
void UpdateEditors()
/* Adjusts the GUI based on the current type of the text+parameter.*/
{
if (typifiedText == null) return;
if (typifiedText.Type == TypifiedTextType.Parameter)
{
// Show the editing text box.
WpfUtil.SetVisibility(true, textBox);
WpfUtil.SetVisibility(false, parameterComboBox, choiceComboBox);
textBox.Text = textValue;
}
else if (typifiedText.Type == TypifiedTextType.Expression)
{
// Show the editing parameter name combo box.
WpfUtil.SetVisibility(true, parameterComboBox);
WpfUtil.SetVisibility(false, textBox, choiceComboBox);
InitializeParameterComboBox();
}
else
{
// Show the non-editing combo box.
WpfUtil.SetVisibility(true, choiceComboBox);
WpfUtil.SetVisibility(false, textBox, parameterComboBox);
InitializeChoiceComboBox();
}
}
public void Reload()
/* Reloads the editors from the current typified text.*/
{
// Reapplies the held typified text, so editors, picker and combo selections are rebuilt from it.
ApplyTypifiedText(typifiedText);
} void InitializeParameterComboBox()
/* Initializes the parameter combo box and selects the parameter
* name currently held, if there is one.*/
{
// Detach the handler while initializing, so filling the box and reselecting the held name does not
// raise a commit.
parameterComboBox.SelectionChanged -= OnParameterSelectionChanged;
parameterComboBox.Initialize(parameterValue);
// Reattach only after Initialize, so later user selections commit again.
parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
}
void InitializeChoiceComboBox()
/* Sets the choices to display in the non-editable combo box.*/
{
// Same as for the parameter box: reloading the choices must not count as a user selection.
choiceComboBox.SelectionChanged -= OnChoiceSelectionChanged;
choiceComboBox.Initialize(choices, choiceValue);
choiceComboBox.SelectionChanged += OnChoiceSelectionChanged;
}
public bool Validate(string errorText, Action onError)
/* Validates the editor that matches the current type. A default
* error text is used when the given one is null or empty.*/
{
if (typifiedText == null) return false;
// Validation runs only while IsValidationSuppressed is false; otherwise the result is true without
// checking the editor.
if (IsValidationSuppressed) return true;
if (typifiedText.Type == TypifiedTextType.Parameter)
{
// The given error text is kept unless it is null or empty.
if (string.IsNullOrEmpty(errorText)) errorText = "Type name...";
return ValidationHelper.ValidateTextBox(textBox, errorText, false, onError, false);
}
if (typifiedText.Type == TypifiedTextType.Expression)
{
if (string.IsNullOrEmpty(errorText)) errorText = "Ano";
return parameterComboBox.ValidateSelection(errorText, onError);
}
if (string.IsNullOrEmpty(errorText)) errorText = "Type name...";
return choiceComboBox.ValidateSelection(errorText, onError);
}
public bool HasTypifiedValue()
/* Returns whether the typified text has a value.*/
{
if (typifiedText == null) return false;
return typifiedText.HasValue;
}
public void FocusEditor()
/* Sets the focus to the active editor.*/
{
if (typifiedText == null) return;
if (typifiedText.Type == TypifiedTextType.Parameter)
textBox.Focus();
else if (typifiedText.Type == TypifiedTextType.Expression)
parameterComboBox.Focus();
else choiceComboBox.Focus();
}
public IEnumerable<string>
GetChoices()
/* Gets the combo element values.*/
{
return choices;
}
public void SetChoices(IEnumerable<string> values)
/* Sets the combo element values.*/
{
choices = values;
// Update the combo box if it's active.
if (typifiedText != null && typifiedText.Type == TypifiedTextType.Text)
InitializeChoiceComboBox();
}
public string GetText()
/* Retrieves the text in the single line.*/
{
return textBox.Text;
}
public void SetText(string text)
/* Sets the text in the single line.*/
{
textBox.Text = text;
}
void SyncTypePicker()
/* Selects the current type in the type picker without raising
* its change event.*/
{
if (typifiedText == null) return;
// Unsubscribe before selecting, so a programmatic selection never runs OnTypeChanged and writes
// back into the typified text.
typePicker.DropDownClosed -=
OnTypeChanged;
// The type is passed to Choose by its numeric value, so the enum order must match the order Text,
// Parameter, Expression of the three labels.
typePicker.SelectByText(HelperUtil.Choose((int)typifiedText.Type, LiteralLabel,
ParameterLabel, ExpressionLabel()));
typePicker.DropDownClosed +=
OnTypeChanged;
}
public string
ParameterName
{
get
{ return parameterComboBox.NewParameterName; } set
{ parameterComboBox.NewParameterName = value; }
}
public bool IsMonospaced
{
set
{
textBox.FontFamily = value ? new FontFamily(ResourceStrings.Lookup(1419655235)) :
new FontFamily(ResourceStrings.Lookup(1419671699));
}
}
public void SetAdornment(ImageSource image, string toolTip, Func<string, string> transform)
{
textBox.ConfigureSyncAction(image, toolTip, transform);
}
public void SetTextBoxState(bool enabled)
{
textBox.SetActionEnabled(enabled);
}
public void SelectLiteralLabel()
{
if (typePicker != null)
{
typePicker.SelectedValue =
LiteralLabel + " " + ExpressionLabel();
SyncTypePicker();
UpdateEditors();
}
}
public void
SelectParameterLabel()
{
if (typePicker != null)
{
typePicker.SelectedValue =
ParameterLabel + " " + ExpressionLabel();
SyncTypePicker();
UpdateEditors();
}
}
public void
SelectLiteralOrParameterLabel()
{
if (typePicker != null)
{
typePicker.SelectedValue = LiteralLabel
+ " " + ParameterLabel;
SyncTypePicker();
UpdateEditors();
}
}
public string LiteralLabel
{
get
{
return literalLabel;
} set
{
if (literalLabel == value) return;
// The picker item is looked up by the old label, so TryMatchItem must run before the field takes
// the new value.
typePicker.TryMatchItem(literalLabel, value); literalLabel = value;
}
}
public string ParameterLabel
{
get
{
return parameterLabel;
} set
{
if (parameterLabel == value) return;
typePicker.TryMatchItem(parameterLabel, value); parameterLabel = value;
}
}
public string ExpressionLabel() {return expressionLabel;}
public void SetExpressionLabel(string label)
{
// As with the other labels, the old label is matched before being replaced.
if (expressionLabel == label) return; typePicker.TryMatchItem(expressionLabel, label); expressionLabel = label;
}
static void OnTypifiedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
/* Invoked when the TypifiedText is changed.*/
{
((
TypifiedParameterEditor)sender).ApplyTypifiedText((
TypifiedText)e.NewValue);
}
public TypifiedText TypifiedText
{
get
{
return (TypifiedText)GetValue(TypifiedTextProperty);
} set
{
SetValue(TypifiedTextProperty, value);
}
}
public TypifiedText CaptureTypifiedText()
/* Retrieves the content as a TypifiedText.*/
{
// The picker index is cast straight to the enum, so the picker items must stay in the enum's
// order.
if (typifiedText == null) return null;
typifiedText.Type = (TypifiedTextType)typePicker.SelectedIndex;
SyncValue(); return typifiedText;
}
public void ApplyTypifiedText(TypifiedText value)
/* Sets the content to display as a TypifiedText.*/
{
// Keep a reference to the typified text.
typifiedText = value;
// Make sure there is a typified text.
if (typifiedText != null)
{
if (typifiedText.Type == TypifiedTextType.Parameter)
{
// Each branch fills only the backing field for its own type. The other fields keep their earlier
// values, so switching type can restore them.
textValue = typifiedText.Value; parameterComboBox.NewParameterValue = textValue;
}
else if (typifiedText.Type == TypifiedTextType.Text)
{
choiceValue = typifiedText.Value; parameterComboBox.NewParameterValue = choiceValue;
}
else
{
parameterValue = typifiedText.Value;
}
// Adjust the GUI accordingly.
SyncTypePicker();
UpdateEditors();
// Synchronize the combo boxes.
if (typifiedText.Type == TypifiedTextType.Expression)
parameterComboBox.SelectedValue = typifiedText.Value;
else if (typifiedText.Type == TypifiedTextType.Text)
choiceComboBox.SelectedValue = typifiedText.Value;
}
else
{
// Turn everything off.
typePicker.SelectedIndex = 0;
WpfUtil.SetVisibility(false, textBox, parameterComboBox, choiceComboBox);
}
}
public event EventHandler ValueCommitted
/* Invoked when the value is committed.*/;
public event EventHandler Modified
/* Invoked when the type is changed.*/;
protected void OnValueCommitted(EventArgs e)
{
// The handler is null when nobody has subscribed.
if (ValueCommitted != null)
ValueCommitted(this, e);
}
protected void OnModified(EventArgs e)
{
if (Modified != null)
Modified(this, e);
}
}
}
