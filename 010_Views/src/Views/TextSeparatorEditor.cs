/*
 * Edits a TextSeparator held by reference. The type combo and the custom-separator prompt write
 * straight into that object and then notify listeners added with AddChangedListener. SetSeparator
 * must be called before the user interacts, because the handlers read textSeparator without a null
 * check. SetSeparator also refills the combo from the current type and GetSeparatorTypes().
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed partial class TextSeparatorEditor : UserControl
    {
        private TextSeparator textSeparator;
        private TextSeparatorType[] hideSeparatorTypes;
        private EventHandler valueChanged;

        public TextSeparatorEditor() { InitializeComponent(); SetSeparatorTypes(new TextSeparatorType[] { }); }

        public TextSeparatorType[] GetSeparatorTypes() { return hideSeparatorTypes; }
        /// <summary>
        /// Takes effect at the next SetSeparator, since only UpdateControl passes this array to the
        /// combo.
        /// </summary>
        public void SetSeparatorTypes(TextSeparatorType[] value) { hideSeparatorTypes = value; }

        private void UpdateControl()
        {
            if (textSeparator == null) return;
            // The handler is detached while the combo is refilled, so the refill neither writes
            // back into textSeparator nor raises a value change.
            TypeCombo.SelectionChanged -= this.SeparatorCombo_SelectionChanged;
            TypeCombo.Initialize(textSeparator.SeparatorType, GetSeparatorTypes());
            // A separator entry is inserted at the position of the Custom item, or of the Regex
            // item when Custom is missing; if neither is found, none is inserted.
            int index = TypeCombo.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.Custom));if (index == -1)index = TypeCombo.Items.IndexOf(EnumUtil.GetEnumDescription(TextSeparatorType.Regex));if (index != -1) TypeCombo.InsertSeparator(index);
            TypeCombo.SelectionChanged += this.SeparatorCombo_SelectionChanged;
            WpfUtil.SetVisibility(textSeparator.SeparatorType == TextSeparatorType.Custom, CustomButton);
        }

        /// <summary>
        /// Applies the same rule as EnsureValid: Custom needs a non-empty custom separator. On
        /// failure this one focuses the custom button, shows an error and returns false instead of
        /// throwing.
        /// </summary>
        public bool Validate()
        {
            if (GetEnumValue() == TextSeparatorType.Custom && string.IsNullOrEmpty(textSeparator.CustomSeparator)) { CustomButton.Focus();  MessageService.ShowError(Morph.CSContracts.I18N.T(U._42), null); return false; }
            return true;
        }

        public void EnsureValid()
        {
            if (GetEnumValue() == TextSeparatorType.Custom && string.IsNullOrEmpty(textSeparator.CustomSeparator)) { throw new Exception(Morph.CSContracts.I18N.T(U._42)); }
        }
        public void FocusEditor()
        {
            TypeCombo.Focus();
        }
        private void SeparatorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            textSeparator.SeparatorType = GetEnumValue();
            WpfUtil.SetVisibility(textSeparator.SeparatorType == TextSeparatorType.Custom, CustomButton);
            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The prompt works on a local copy; only a confirmed prompt writes the value back and
        /// raises a change.
        /// </summary>
        private void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            string customSeparator = textSeparator.CustomSeparator;
            if (CustomSeparatorPrompt.Prompt(ref customSeparator))
            {
                textSeparator.CustomSeparator = customSeparator;
                OnValueChanged(EventArgs.Empty);
            }
        }

        private TextSeparatorType GetEnumValue() { return TypeCombo.SelectedEnumValue<TextSeparatorType>(); }

        public TextSeparator GetSeparator()
        {
            return textSeparator;
        }
        public void SetSeparator(TextSeparator value)
        {
            textSeparator = value;
            UpdateControl();
        }
        public double EditorWidth { get { return TypeCombo.Width; } set { TypeCombo.Width = value; } }
        public void AddChangedListener(EventHandler handler) { valueChanged += handler; }
        public void RemoveChangedListener(EventHandler handler) { valueChanged -= handler; }
        protected void OnValueChanged(EventArgs e) { if (valueChanged != null) valueChanged(this, e); }
    }
}
