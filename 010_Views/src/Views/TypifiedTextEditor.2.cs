/*
 * Edits a TypifiedText object in place through one of three editors chosen by its Type: a text box
 * for ParameterName, a MissableComboBox of caller-supplied choices for Literal, and a ListSelector
 * filled from Parameters.Names for HeaderName. The TypifiedText dependency property, or a direct
 * ApplyTypifiedText call, loads the object, caches its value in the field for its type, selects
 * the matching option in the small type selector and shows the matching editor. User edits update
 * the cached field, then UpdateValue writes that field back into the same object and
 * ValueCommitted is raised. Picking an option in the type selector changes Type, restores the
 * value last held for that type and raises TypeChanged. The three labels are also the selector's
 * option strings, so a selected option is mapped back to a type by string comparison.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class TypifiedTextEditor : UserControl
    {
        /// <summary>
        /// When false, IsInputValid reports any applied text as valid without checking the editors.
        /// </summary>
        private bool validationEnabled;
        /// <summary>
        /// When true, each keystroke in the text box is written into the edited object and commits;
        /// when false, the text box commits only on Return or on losing focus.
        /// </summary>
        private bool notifyChanges;
        private readonly dje_qREQT87EHAAR3V7GTLNSY434WUMU9D85EJLQ3VATHXPQK73WTSPCSP53HV5JW3EF2USMZ3GDJ5K4HX_ejd typeSelector;
        private readonly TextBox textBox;
        private readonly ListSelector parameterSelector;
        private readonly MissableComboBox choiceComboBox;
        /// <summary>
        /// Options for the Literal editor; null until SetChoices is called, and handed to the combo
        /// box unchanged on each LoadChoices.
        /// </summary>
        private IEnumerable<string> choices;
        /// <summary>
        /// Binds two-way by default, and every new value goes to ApplyTypifiedText through
        /// OnTypifiedTextChanged.
        /// </summary>
        public static readonly DependencyProperty TypifiedTextProperty = DependencyProperty.Register(StringTable.fsk(-891056049), typeof(TypifiedText), typeof(TypifiedTextEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedTextChanged));
        /// <summary>
        /// Each type keeps its last value in its own field, so switching type in the selector and
        /// then back restores what was entered before.
        /// </summary>
        private string textValue = string.Empty;
        private string choiceValue = string.Empty;
        private string parameterValue = string.Empty;
        private string choiceLabel = StringTable.fsk(-891085821);
        private string textLabel = StringTable.fsk(-891079140);
        private string parameterLabel = StringTable.fsk(-891080796);
        /// <summary>
        /// The editors write into this object directly, so the caller's instance changes; null
        /// means no editor is shown.
        /// </summary>
        private TypifiedText editedText;

        public TypifiedTextEditor()
        {
            var grid = new Grid();
            // Column 0 stretches for the editor, and column 1 sizes to the 24-pixel type selector.
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            typeSelector = new dje_qREQT87EHAAR3V7GTLNSY434WUMU9D85EJLQ3VATHXPQK73WTSPCSP53HV5JW3EF2USMZ3GDJ5K4HX_ejd
            {
                Width = 24,
                Height = 24,
                Margin = new Thickness(0),
                ToolTip = StringTable.fsk(-891085739),
                dje_q7S3T6NLS22YCVLGQRVMR4PWBT3_ejd = ChoiceLabel + StringTable.fsk(-891082652) + TextLabel + StringTable.fsk(-891082652) + GetParameterLabel()
            };
            typeSelector.dje_qPPLCE582ZMCHM6XAX2VGUFT6VC5Y5RNWSFAK2UY64CU5NMGDH7HQ_ejd += OnTypeSelected;
            WpfUtil.AddToGrid(typeSelector, grid, 1, 0, 1, 1);
            textBox = new TextBox{Style = (Style) FindResource(StringTable.fsk(-891080726)), Height = 24};
            // The lambda uses parameterSelector, which is assigned further down; it only runs on
            // later text changes, after construction has finished.
            textBox.TextChanged += (sender, args) =>
            {
                // textValue follows every keystroke even when nothing is committed, so switching
                // type away and back keeps the typed text.
                textValue = textBox.Text;
                parameterSelector.jjp(textValue);
                if (NotifyChanges)
                {
                    UpdateValue();
                    RaiseValueCommitted(args);
                }
            };
            textBox.KeyDown += OnTextBoxKeyDown;
            // Losing focus commits whatever the NotifyChanges setting is.
            textBox.LostFocus += (sender, args) =>
            {
                UpdateValue();
                RaiseValueCommitted(args);
            };
            // The text box, parameter selector and combo box are added with the same cell
            // arguments, so they overlap and UpdateEditorVisibility keeps only one visible.
            WpfUtil.AddToGrid(textBox, grid, 0, 0, 1, 1);
            parameterSelector = new ListSelector
            {
                Height = 24,
                Margin = new Thickness(0)
            };
            parameterSelector.SelectionChanged += OnParameterSelectionChanged;
            WpfUtil.AddToGrid(parameterSelector, grid, 0, 0, 1, 1);
            choiceComboBox = new MissableComboBox {Height = 24, Margin = new Thickness(0)};
            choiceComboBox.SelectionChanged += OnChoiceSelectionChanged;
            WpfUtil.AddToGrid(choiceComboBox, grid, 0, 0, 1, 1);
            Content = grid;
        }

        public bool ValidationEnabled
        {
            get { return validationEnabled; }
            set { validationEnabled = value; }
        }

        public bool NotifyChanges
        {
            get { return notifyChanges; }
            set { notifyChanges = value; }
        }

        private void OnTypeSelected(object sender, EventArgs args)
        {
            // A type picked while no text is applied is ignored.
            if (editedText != null && typeSelector != null)
            {
                // Type changes first, then Value is replaced by the cached value for the new type;
                // for example, typing abc, switching to the choice option sets Value to
                // choiceValue, and switching back sets it to abc again.
                ApplySelectedType();
                if (editedText.Type == TypifiedTextType.ParameterName)
                    editedText.Value = textValue;
                else if (editedText.Type == TypifiedTextType.Literal)
                    editedText.Value = choiceValue;
                else if (editedText.Type == TypifiedTextType.HeaderName)
                    editedText.Value = parameterValue;
                UpdateEditorVisibility();
                RaiseTypeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Return commits the current text without waiting for focus loss; other keys only update
        /// textValue through TextChanged.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.Return)
            {
                UpdateValue();
                RaiseValueCommitted(args);
            }
        }

        private void OnParameterSelectionChanged(object sender, EventArgs args)
        {
            parameterValue = parameterSelector.SelectedValue;
            UpdateValue();
            RaiseValueCommitted(args);
        }

        private void OnChoiceSelectionChanged(object sender, EventArgs args)
        {
            choiceValue = choiceComboBox.SelectedValue;
            parameterSelector.jjp(choiceValue);
            UpdateValue();
            RaiseValueCommitted(args);
        }

        /// <summary>
        /// Writes the cached field that matches the current Type into the edited object; any type
        /// that is neither ParameterName nor Literal takes parameterValue.
        /// </summary>
        private void UpdateValue()
        {
            if (editedText != null)
            {
                if (editedText.Type == TypifiedTextType.ParameterName)
                    editedText.Value = textValue;
                else if (editedText.Type == TypifiedTextType.Literal)
                    editedText.Value = choiceValue;
                else
                    editedText.Value = parameterValue;
            }
        }

        /// <summary>
        /// Shows one editor for the current Type and refills it from the cache; a Type other than
        /// ParameterName or HeaderName gets the combo box.
        /// </summary>
        private void UpdateEditorVisibility()
        {
            if (editedText == null)
                return;
            if (editedText.Type == TypifiedTextType.ParameterName)
            {
                WpfUtil.SetVisibility(true, textBox);
                WpfUtil.SetVisibility(false, parameterSelector, choiceComboBox);
                textBox.Text = textValue;
            }
            else if (editedText.Type == TypifiedTextType.HeaderName)
            {
                WpfUtil.SetVisibility(true, parameterSelector);
                WpfUtil.SetVisibility(false, textBox, choiceComboBox);
                LoadParameters();
            }
            else
            {
                WpfUtil.SetVisibility(true, choiceComboBox);
                WpfUtil.SetVisibility(false, textBox, parameterSelector);
                LoadChoices();
            }
        }

        /// <summary>
        /// Reapplies the current object, reading its Type and Value into the cache again and
        /// redrawing the selector and editors, for example after they were changed elsewhere.
        /// </summary>
        public void Refresh()
        {
            ApplyTypifiedText(editedText);
        }

        private void LoadParameters()
        {
            // The handler is detached while the list is refilled, so a SelectionChanged raised by
            // the reload cannot overwrite parameterValue or raise ValueCommitted.
            parameterSelector.SelectionChanged -= OnParameterSelectionChanged;
            parameterSelector.jjq(AppContext.alz().Parameters.Names, parameterValue);
            parameterSelector.SelectionChanged += OnParameterSelectionChanged;
        }

        private void LoadChoices()
        {
            // Uses the same detach-and-reattach as LoadParameters, protecting choiceValue during
            // the reload.
            choiceComboBox.SelectionChanged -= OnChoiceSelectionChanged;
            choiceComboBox.Initialize(choices, choiceValue);
            choiceComboBox.SelectionChanged += OnChoiceSelectionChanged;
        }

        /// <summary>
        /// Returns false whenever no text is applied, even with validation off; otherwise it checks
        /// only the editor for the current type, and a null or empty message is replaced by a
        /// default for that type.
        /// </summary>
        public bool IsInputValid(string message)
        {
            if (editedText == null)
                return false;
            if (!ValidationEnabled)
                return true;
            if (editedText.Type == TypifiedTextType.ParameterName)
            {
                if (string.IsNullOrEmpty(message))
                    message = StringTable.fsk(-891084155);
                return InputValidator.ail(textBox, message, false, null);
            }
            if (editedText.Type == TypifiedTextType.HeaderName)
            {
                if (string.IsNullOrEmpty(message))
                    message = StringTable.fsk(-891080796);
                return parameterSelector.peh(message, null);
            }
            if (string.IsNullOrEmpty(message))
                message = StringTable.fsk(-891084155);
            return choiceComboBox.peh(message, null);
        }

        /// <summary>
        /// Uses the same type-to-editor mapping as UpdateEditorVisibility, so focus lands on the
        /// visible editor.
        /// </summary>
        public void FocusEditor()
        {
            if (editedText == null)
                return;
            if (editedText.Type == TypifiedTextType.ParameterName)
                textBox.Focus();
            else if (editedText.Type == TypifiedTextType.HeaderName)
                parameterSelector.Focus();
            else
                choiceComboBox.Focus();
        }

        public IEnumerable<string> GetChoices()
        {
            return choices;
        }

        /// <summary>
        /// New choices reach the combo box at once only while the type is Literal; otherwise they
        /// wait for the next LoadChoices.
        /// </summary>
        public void SetChoices(IEnumerable<string> values)
        {
            choices = values;
            if (editedText != null && editedText.Type == TypifiedTextType.Literal)
                LoadChoices();
        }

        /// <summary>
        /// Selects the option for the current Type with OnTypeSelected detached, since that handler
        /// would write Type and Value back and raise TypeChanged.
        /// </summary>
        private void SelectTypeOption()
        {
            if (editedText == null)
                return;
            typeSelector.dje_qPPLCE582ZMCHM6XAX2VGUFT6VC5Y5RNWSFAK2UY64CU5NMGDH7HQ_ejd -= OnTypeSelected;
            // Choose receives the type's integer value and the labels in choice, text, parameter
            // order.
            typeSelector.mzu(HelperUtil.Choose((int)editedText.Type, ChoiceLabel, TextLabel, GetParameterLabel()));
            typeSelector.dje_qPPLCE582ZMCHM6XAX2VGUFT6VC5Y5RNWSFAK2UY64CU5NMGDH7HQ_ejd += OnTypeSelected;
        }

        public string ParameterName
        {
            get { return parameterSelector.dje_qW2N7LW4BLSTG25YTXXCWSZ3DRVEKB944MLPD9T3A9JLWABKRHKHA_ejd; }
            set { parameterSelector.dje_qW2N7LW4BLSTG25YTXXCWSZ3DRVEKB944MLPD9T3A9JLWABKRHKHA_ejd = value; }
        }

        public bool UseCodeFont
        {
            set
            {
                textBox.FontFamily = value
                    ? new System.Windows.Media.FontFamily(StringTable.fsk(-891091261))
                    : new System.Windows.Media.FontFamily(StringTable.fsk(-891078663));
            }
        }

        /// <summary>
        /// Each Show method replaces the option list with two of the labels, then reselects the
        /// current type and redraws the editors.
        /// </summary>
        public void ShowChoiceAndParameter()
        {
            if (typeSelector != null)
            {
                typeSelector.dje_q7S3T6NLS22YCVLGQRVMR4PWBT3_ejd = ChoiceLabel + StringTable.fsk(-891082652) + GetParameterLabel();
                SelectTypeOption();
                UpdateEditorVisibility();
            }
        }

        public void ShowTextAndParameter()
        {
            if (typeSelector != null)
            {
                typeSelector.dje_q7S3T6NLS22YCVLGQRVMR4PWBT3_ejd = TextLabel + StringTable.fsk(-891082652) + GetParameterLabel();
                SelectTypeOption();
                UpdateEditorVisibility();
            }
        }

        public void ShowChoiceAndText()
        {
            if (typeSelector != null)
            {
                typeSelector.dje_q7S3T6NLS22YCVLGQRVMR4PWBT3_ejd = ChoiceLabel + StringTable.fsk(-891082652) + TextLabel;
                SelectTypeOption();
                UpdateEditorVisibility();
            }
        }

        public string ChoiceLabel
        {
            get { return choiceLabel; }
            set
            {
                if (choiceLabel == value)
                    return;
                // The selector receives both the old and the new text before the field changes, so
                // the old label is still available to find the option; an unchanged value skips
                // the call.
                typeSelector.mzs(choiceLabel, value);
                choiceLabel = value;
            }
        }

        public string TextLabel
        {
            get { return textLabel; }
            set
            {
                if (textLabel == value)
                    return;
                typeSelector.mzs(textLabel, value);
                textLabel = value;
            }
        }

        public string GetParameterLabel()
        {
            return parameterLabel;
        }

        public void SetParameterLabel(string label)
        {
            if (parameterLabel == label)
                return;
            typeSelector.mzs(parameterLabel, label);
            parameterLabel = label;
        }

        private static void OnTypifiedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((TypifiedTextEditor) sender).ApplyTypifiedText(
                (TypifiedText) args.NewValue);
        }

        public TypifiedText TypifiedText
        {
            get { return (TypifiedText) GetValue(TypifiedTextProperty); }
            set { SetValue(TypifiedTextProperty, value); }
        }

        public TypifiedText BuildTypifiedText()
        {
            // This maps the selector's chosen label back to a type, so it works whichever options
            // are shown. With no text applied it returns null.
            if (editedText == null)
                return null;
            // The type has to be set before UpdateValue, which picks the cached field by Type.
            ApplySelectedType();
            UpdateValue();
            return editedText;
        }

        private void ApplySelectedType()
        {
            // Labels are compared in choice, text, parameter order, so if two labels are equal the
            // first wins; a selection that matches none leaves Type unchanged.
            if (typeSelector.mzt() == ChoiceLabel)
                editedText.Type = TypifiedTextType.Literal;
            else if (typeSelector.mzt() == TextLabel)
                editedText.Type = TypifiedTextType.ParameterName;
            else if (typeSelector.mzt() == GetParameterLabel())
                editedText.Type = TypifiedTextType.HeaderName;
        }

        /// <summary>
        /// The value is cached in its type's field before SelectTypeOption and
        /// UpdateEditorVisibility run, because the latter reads those caches to fill the editors.
        /// </summary>
        public void ApplyTypifiedText(TypifiedText text)
        {
            editedText = text;
            if (editedText != null)
            {
                if (editedText.Type == TypifiedTextType.ParameterName)
                {
                    textValue = editedText.Value;
                    parameterSelector.jjp(textValue);
                }
                else if (editedText.Type == TypifiedTextType.Literal)
                {
                    choiceValue = editedText.Value;
                    parameterSelector.jjp(choiceValue);
                }
                else
                    parameterValue = editedText.Value;
                SelectTypeOption();
                UpdateEditorVisibility();
                // The selection is set after UpdateEditorVisibility has reloaded the list or combo
                // box, so it applies to the new items.
                if (editedText.Type == TypifiedTextType.HeaderName)
                    parameterSelector.SelectedValue = editedText.Value;
                else if (editedText.Type == TypifiedTextType.Literal)
                    choiceComboBox.SelectedValue = editedText.Value;
            }
            else
            {
                // With no text, the selector's property is set to zero and all three editors are
                // hidden, leaving only the selector visible.
                typeSelector.dje_qFJ7GCTLVNGM6AVM6TVSLTWR8U3_ejd = 0;
                WpfUtil.SetVisibility(false, textBox, parameterSelector, choiceComboBox);
            }
        }

        /// <summary>
        /// Raised after a value is written back: on Return, on focus loss, on a list or combo
        /// selection, or on every keystroke when NotifyChanges is on.
        /// </summary>
        public event EventHandler ValueCommitted;

        /// <summary>
        /// Raised only when the user picks a type while text is applied; SelectTypeOption detaches
        /// the handler, so ApplyTypifiedText and the Show methods do not raise it.
        /// </summary>
        public event EventHandler TypeChanged;

        private void RaiseValueCommitted(EventArgs args)
        {
            ValueCommitted?.Invoke(this, args);
        }

        private void RaiseTypeChanged(EventArgs args)
        {
            TypeChanged?.Invoke(this, args);
        }
    }
}
