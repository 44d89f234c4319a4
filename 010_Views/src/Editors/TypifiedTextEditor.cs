/*
 * Edits a TypifiedText, a value paired with one of three types: Literal, typed into a text box;
 * List, picked from the column path names given to SetChoices; and FilesystemIntegration, picked
 * from the current AppContext's parameter names. All three editors share one grid cell and only
 * the one for the current type is visible, while a drop-down button beside them switches the type.
 * Each type keeps its own cached string, so switching back and forth restores what was last
 * entered for that type, and setTheString copies the cache for the current type into the model.
 * The model's Type and Value are changed in place, and ValueChanged and TypeChanged tell owners
 * when that happens.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class TypifiedTextEditor : UserControl
    {
        public TypifiedTextEditor()
        {
            Grid grid = new Grid();
            // Column 0 stretches for the active editor; column 1 sizes to the 24-pixel type
            // button.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            this.typeButton = new DropDownSelector()
            {
                Width = 24,
                Height = 24,
                Margin = new System.Windows.Thickness(0.0),
                ToolTip = "Text Type",
                SelectedText = GuiConstants.SequentialRows,
            };

            this.typeButton.DropDownClosed += this.TypeButtonClick;
            WpfUtil.AddToGrid(this.typeButton, grid, col: 1);

            this.literalTextBox = new TextBox()
            {
                Style = (Style)this.FindResource("NoWatermarkTextBoxStyle"),
                Height = 24, // Must set this otherwise it'll be default
            };

            // Three commit paths: every keystroke when LiveUpdate is on, otherwise Return or
            // losing focus.
            this.literalTextBox.TextChanged += this.TextBoxTextChanged;
            this.literalTextBox.KeyDown += this.TextBoxKeyDown;
            this.literalTextBox.LostFocus += this.TextBoxLostFocus;
            WpfUtil.AddToGrid(this.literalTextBox, grid, row: 0, col: 0);

            this.computedPathSelectorComboBox = new ParameterNameComboBox()
            {
                Height = 24, // Must set this otherwise it'll be default
                Margin = new System.Windows.Thickness(0.0),
            };

            this.computedPathSelectorComboBox.SelectionChanged += this.ParameterSelectionChanged;
            // Same cell as the text box; updateAsAppropriateGuiElements hides all but one of the
            // three editors.
            WpfUtil.AddToGrid(this.computedPathSelectorComboBox, grid, row: 0, col: 0);

            this.missableComboBox = new Morph.Controls.MissableComboBox()
            {
                Height = 24, // Must set this otherwise it'll be default
                Margin = new System.Windows.Thickness(0.0),
            };

            this.missableComboBox.SelectionChanged += this.ComboBoxListSelectionChanged;
            WpfUtil.AddToGrid(this.missableComboBox, grid, row: 0, col: 0);

            this.Content = grid;
        }

        /// <summary>
        /// Null by default and two-way by default. Assigning it calls SetTypifiedText through the
        /// change callback; later edits set that same object's Type and Value rather than assigning
        /// a new property value.
        /// </summary>
        public static readonly DependencyProperty TypifiedTextProperty = DependencyProperty.Register(
            "TypifiedText",
            typeof(TypifiedText),
            typeof(TypifiedTextEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, TypifiedText_PropertyChanged));

        /// <summary>
        /// Per-type caches: the text box value for Literal, the list selection for List, and the
        /// parameter selection for FilesystemIntegration; all start empty.
        /// </summary>
        private string literalModeTextBoxString = string.Empty;
        private string computedTextBoxString = string.Empty;
        private string filesystemIntegrationTextBoxString = string.Empty;

        /// <summary>
        /// Within this class it is read only by ValidateInput, which accepts any input when it is
        /// false.
        /// </summary>
        private bool isEditable;
        /// <summary>
        /// When true, every text change is written to the model and raises ValueChanged; when
        /// false, only Return or losing focus does that.
        /// </summary>
        private bool liveUpdate;
        private DropDownSelector typeButton;
        private TextBox literalTextBox;
        private ParameterNameComboBox computedPathSelectorComboBox;
        private Morph.Controls.MissableComboBox missableComboBox;
        private IEnumerable<string> columnPathNames;
        private TypifiedText theTypifiedText;

        public event EventHandler ValueChanged;

        public event EventHandler TypeChanged;

        public bool IsEditable
        {
            get
            {
                return this.isEditable;
            }

            set
            {
                this.isEditable = value;
            }
        }

        public bool LiveUpdate
        {
            get
            {
                return this.liveUpdate;
            }

            set
            {
                this.liveUpdate = value;
            }
        }

        public string SelectedListValue
        {
            get
            {
                // Reads and writes the parameter name of the FilesystemIntegration combo box, not
                // the List combo box.
                return this.computedPathSelectorComboBox.ParameterName;
            }

            set
            {
                this.computedPathSelectorComboBox.ParameterName = value;
            }
        }

        /// <summary>
        /// WPF calls this when the property's value changes, and it forwards the new object,
        /// possibly null, to SetTypifiedText.
        /// </summary>
        private static void TypifiedText_PropertyChanged(
            DependencyObject component,
            DependencyPropertyChangedEventArgs ea)
        {
            ((TypifiedTextEditor)component).SetTypifiedText((TypifiedText)ea.NewValue);
        }

        public TypifiedText TypifiedText
        {
            get
            {
                return (TypifiedText)this.GetValue(TypifiedTextProperty);
            }

            set
            {
                this.SetValue(TypifiedTextProperty, value);
            }
        }

        /// <summary>
        /// Reads the type from the drop-down's position and the value from that type's cache,
        /// writes both into the model and returns the same instance; with no model it returns null.
        /// The cast relies on the drop-down order matching the enum's numeric values, the same
        /// order syncTypeButton uses.
        /// </summary>
        public TypifiedText CommitTypifiedText()
        {
            if (this.theTypifiedText == null)
            {
                return null;
            }

            this.theTypifiedText.Type = (TypifiedTextType)this.typeButton.SelectedIndex;
            this.setTheString();

            return this.theTypifiedText;
        }

        public void SetTypifiedText(TypifiedText newTypifiedText)
        {
            this.theTypifiedText = newTypifiedText;

            if (this.theTypifiedText != null)
            {
                // Only the cache for the incoming type is overwritten; the other caches keep what
                // they held, so a later type switch can restore them.
                if (this.theTypifiedText.Type == TypifiedTextType.Literal)
                {
                    this.literalModeTextBoxString = this.theTypifiedText.Value;
                    this.computedPathSelectorComboBox.SetCurrentValue(this.literalModeTextBoxString);
                }
                else if (this.theTypifiedText.Type == TypifiedTextType.List)
                {
                    this.computedTextBoxString = this.theTypifiedText.Value;
                    this.computedPathSelectorComboBox.SetCurrentValue(this.computedTextBoxString);
                }
                else
                {
                    this.filesystemIntegrationTextBoxString = this.theTypifiedText.Value;
                }

                // The button is synced and the visible editor refreshed before the selection below
                // is applied, because the refresh reloads the combo boxes' items from the caches.
                this.syncTypeButton();
                this.updateAsAppropriateGuiElements();

                if (this.theTypifiedText.Type == TypifiedTextType.FilesystemIntegration)
                {
                    // Applied after populateComboBox or setSelectedContext has loaded the items,
                    // so the selection refers to loaded entries.
                    this.computedPathSelectorComboBox.SelectedValue = this.theTypifiedText.Value;
                }
                else if (this.theTypifiedText.Type == TypifiedTextType.List)
                {
                    this.missableComboBox.SelectedValue = theTypifiedText.Value;
                }
            }
            else
            {
                // With no model, the button resets to its first entry and all three editors are
                // hidden; the methods that touch the model then return early or return false.
                this.typeButton.SelectedIndex = 0;
                WpfUtil.SetVisibility(
                    false,
                    this.literalTextBox,
                    this.computedPathSelectorComboBox,
                    this.missableComboBox);
            }
        }

        public void ReloadFromTypedText()
        {
            // Re-runs SetTypifiedText on the current model, so changes made to it elsewhere are
            // shown and that type's cache is refilled from its Value.
            this.SetTypifiedText(this.theTypifiedText);
        }

        private void TypeButtonClick(object sender, EventArgs e)
        {
            if (this.theTypifiedText == null || this.typeButton == null)
            {
                return;
            }

            // The chosen label is matched against the same three keys syncTypeButton uses; any
            // other label leaves Type as it was.
            string selectedType = this.typeButton.GetSelectedItem();
            if (selectedType == ResourceKeys.TypifiedTextTypeList)
            {
                this.theTypifiedText.Type = TypifiedTextType.List;
            }
            else if (selectedType == ResourceKeys.TypifiedTextTypeLiteral)
            {
                this.theTypifiedText.Type = TypifiedTextType.Literal;
            }
            else if (selectedType == ResourceKeys.ErrorPanelFilesystemIntegrationSelectionCannotBeEmpty)
            {
                this.theTypifiedText.Type = TypifiedTextType.FilesystemIntegration;
            }

            // Switching type writes that type's cached string into Value; for example, after
            // typing abc in Literal and switching to List, Value becomes the List cache, which
            // stays empty unless a list value was loaded or chosen.
            this.setTheString();

            this.updateAsAppropriateGuiElements();
            // Only TypeChanged is raised here, even though Value may have changed as well.
            this.RaiseTypeChanged(EventArgs.Empty);
        }

        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Can also run when updateAsAppropriateGuiElements assigns Text from the cache, which
            // writes the same string back.
            this.literalModeTextBoxString = this.literalTextBox.Text;

            this.computedPathSelectorComboBox.SetCurrentValue(this.literalModeTextBoxString);

            if (this.LiveUpdate)
            {
                this.setTheString();
                this.RaiseValueChanged(e);
            }
        }

        private void TextBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return commits the typed text when LiveUpdate is off.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.setTheString();
                this.RaiseValueChanged(e);
            }
        }

        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.setTheString();
            this.RaiseValueChanged(e);
        }

        private void ParameterSelectionChanged(object sender, EventArgs e)
        {
            // The selection is always cached, but setTheString writes it to Value only when the
            // current type is FilesystemIntegration; ValueChanged is raised either way.
            this.filesystemIntegrationTextBoxString = this.computedPathSelectorComboBox.SelectedValue;
            this.setTheString();
            this.RaiseValueChanged(e);
        }

        private void ComboBoxListSelectionChanged(object sender, EventArgs e)
        {
            // As above for List: the value is always cached, but written to Value only in List
            // mode.
            this.computedTextBoxString = this.missableComboBox.SelectedValue;
            this.computedPathSelectorComboBox.SetCurrentValue(this.computedTextBoxString);

            this.setTheString();
            this.RaiseValueChanged(e);
        }

        private void syncTypeButton()
        {
            if (this.theTypifiedText == null)
            {
                return;
            }

            // Detached while the selection is set from code, so that change cannot run
            // TypeButtonClick and rewrite the model.
            this.typeButton.DropDownClosed -= this.TypeButtonClick;
            // Indexes by the enum's numeric value, so the entry order here must match
            // TypifiedTextType and the drop-down order that CommitTypifiedText casts back from.
            this.typeButton.SetSelectedItem(HelperUtil.Choose<string>(
                (int)this.theTypifiedText.Type,
                new string[]
                {
                    ResourceKeys.TypifiedTextTypeList,
                    ResourceKeys.TypifiedTextTypeLiteral,
                    ResourceKeys.ErrorPanelFilesystemIntegrationSelectionCannotBeEmpty,
                }));
            this.typeButton.DropDownClosed += this.TypeButtonClick;
        }

        private void setTheString()
        {
            if (this.theTypifiedText == null)
            {
                return;
            }

            // Any type other than Literal and List falls through to the FilesystemIntegration
            // cache.
            if (this.theTypifiedText.Type == TypifiedTextType.Literal)
            {
                this.theTypifiedText.Value = this.literalModeTextBoxString;
            }
            else if (this.theTypifiedText.Type == TypifiedTextType.List)
            {
                this.theTypifiedText.Value = this.computedTextBoxString;
            }
            else
            {
                this.theTypifiedText.Value = this.filesystemIntegrationTextBoxString;
            }
        }

        private void updateAsAppropriateGuiElements()
        {
            if (this.theTypifiedText == null)
            {
                return;
            }

            // Exactly one editor is made visible: Literal refills the text box from its cache,
            // FilesystemIntegration reloads the parameter names, and every other type shows the
            // List combo box.
            if (this.theTypifiedText.Type == TypifiedTextType.Literal)
            {
                WpfUtil.SetVisibility(
                    true,
                    this.literalTextBox);

                WpfUtil.SetVisibility(
                    false,
                    this.computedPathSelectorComboBox,
                    this.missableComboBox);

                this.literalTextBox.Text = this.literalModeTextBoxString;
            }
            else if (this.theTypifiedText.Type == TypifiedTextType.FilesystemIntegration)
            {
                WpfUtil.SetVisibility(
                    true,
                    this.computedPathSelectorComboBox);

                WpfUtil.SetVisibility(
                    false,
                    this.literalTextBox,
                    this.missableComboBox);

                this.populateComboBox();
            }
            else
            {
                WpfUtil.SetVisibility(
                    true,
                    this.missableComboBox);

                WpfUtil.SetVisibility(
                    false,
                    this.literalTextBox,
                    this.computedPathSelectorComboBox);

                this.setSelectedContext();
            }
        }

        private void populateComboBox()
        {
            // Handler detached so that loading items cannot run ParameterSelectionChanged,
            // overwrite the cache or raise ValueChanged.
            this.computedPathSelectorComboBox.SelectionChanged -= this.ParameterSelectionChanged;
            // Parameter names are read from the current AppContext each time this mode is shown,
            // with the cached string as the current selection.
            this.computedPathSelectorComboBox.LoadItems(AppContext.GetCurrentContext().Parameters.Names, this.filesystemIntegrationTextBoxString);
            this.computedPathSelectorComboBox.SelectionChanged += this.ParameterSelectionChanged;
        }

        private void setSelectedContext()
        {
            // Same guard for the List combo box while it is filled from columnPathNames.
            this.missableComboBox.SelectionChanged -= this.ComboBoxListSelectionChanged;
            this.missableComboBox.Initialize(this.columnPathNames, computedTextBoxString);
            this.missableComboBox.SelectionChanged += this.ComboBoxListSelectionChanged;
        }

        public IEnumerable<string> GetChoices()
        {
            return this.columnPathNames;
        }

        public void SetChoices(IEnumerable<string> value)
        {
            // Stored for later; the List combo box is refilled at once only when the model is
            // currently in List mode.
            this.columnPathNames = value;
            if (this.theTypifiedText != null)
            {
                if (this.theTypifiedText.Type == TypifiedTextType.List)
                {
                    this.setSelectedContext();
                }
            }
        }

        public bool ValidateInput(string errorMessage)
        {
            // No model fails validation and a read-only editor always passes; otherwise only the
            // editor for the current type is checked.
            if (this.theTypifiedText == null)
            {
                return false;
            }

            if (!this.IsEditable)
            {
                return true;
            }

            if (this.theTypifiedText.Type == TypifiedTextType.Literal)
            {
                // errorMessage is a value parameter, so the default chosen here does not reach the
                // caller.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ResourceKeys.ErrorPanelLiteralStringCannotBeEmpty;
                }

                return ValidationHelper.TryValidate(this.literalTextBox, errorMessage, false, null);
            }
            else if (this.theTypifiedText.Type == TypifiedTextType.FilesystemIntegration)
            {
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ResourceKeys.ErrorPanelFilesystemIntegrationSelectionCannotBeEmpty;
                }

                return this.computedPathSelectorComboBox.TryValidate(errorMessage, null);
            }
            else
            {
                // List mode uses the same default message as Literal.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ResourceKeys.ErrorPanelLiteralStringCannotBeEmpty;
                }

                return this.missableComboBox.TryValidate(errorMessage, null);
            }
        }

        public void FocusInput()
        {
            if (this.theTypifiedText == null)
            {
                return;
            }

            // Focuses whichever editor the current type shows; with no model nothing is focused.
            if (this.theTypifiedText.Type == TypifiedTextType.Literal)
            {
                this.literalTextBox.Focus();
            }
            else if (this.theTypifiedText.Type == TypifiedTextType.FilesystemIntegration)
            {
                this.computedPathSelectorComboBox.Focus();
            }
            else
            {
                this.missableComboBox.Focus();
            }
        }

        /// <summary>
        /// Sets a label on the button, then runs syncTypeButton and updateAsAppropriateGuiElements,
        /// which both return early when no model is set.
        /// </summary>
        public void SelectTextMode()
        {
            if (this.typeButton != null)
            {
                this.typeButton.SelectedText = ResourceKeys.TypifiedTextTextMode;
                this.syncTypeButton();
                this.updateAsAppropriateGuiElements();
            }
        }

        /// <summary>
        /// Same steps as SelectTextMode, with the list-mode label.
        /// </summary>
        public void SelectListMode()
        {
            if (this.typeButton != null)
            {
                this.typeButton.SelectedText = ResourceKeys.TypifiedTextListMode;
                this.syncTypeButton();
                this.updateAsAppropriateGuiElements();
            }
        }

        /// <summary>
        /// Same steps as SelectTextMode, with the combo-mode label.
        /// </summary>
        public void SelectComboMode()
        {
            if (this.typeButton != null)
            {
                this.typeButton.SelectedText = ResourceKeys.TypifiedTextComboMode;
                this.syncTypeButton();
                this.updateAsAppropriateGuiElements();
            }
        }

        protected void RaiseValueChanged(EventArgs e)
        {
            // The original event arguments, such as KeyEventArgs or TextChangedEventArgs, are
            // passed through to subscribers.
            this.ValueChanged?.Invoke(this, e);
        }

        protected void RaiseTypeChanged(EventArgs e)
        {
            this.TypeChanged?.Invoke(this, e);
        }
    }
}
