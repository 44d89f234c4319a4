/*
 * Lets the user build a collection of key/value pairs. Two text boxes hold the pending pair, Save
 * adds it after a name check and a case-insensitive duplicate check, and each listed pair's delete
 * button removes it. The collection comes in through SetPairs and is read back from the Pairs
 * list's ItemsSource, so SetPairs must be called before anything that uses GetPairs. Validate
 * checks the whole state: it rejects blank keys, duplicate keys, and a pair still typed in the
 * boxes but not yet added.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using KeyValuePair = Morph.CSContracts.KeyValuePair;
using Morph.CSContracts.Util;

namespace Views {
    
    internal sealed partial class KeyValueEditor : UserControl {

        private string _keyCaption;
        private string _valueCaption;

        public KeyValueEditor() {

            InitializeComponent();
            // The key label and key caption share one resource, while the value label and value
            // caption use different ones.
            SetKeyLabelText(ResourceStrings.Get(-891089304));
            SetValueLabelText(ResourceStrings.Get(-891084155));
            SetKeyCaption(ResourceStrings.Get(-891089304));
            SetValueCaption(ResourceStrings.Get(-891088051));

            // Disables Save from the start, since both boxes are still empty.
            UpdateUi();
        
        }

        public bool Validate(Action callerFocusAction) {

            foreach (KeyValuePair pair in GetPairs()) {

                if (string.IsNullOrWhiteSpace(pair.Key)) {
                    // callerFocusAction is optional and runs before the blank key's item control
                    // is focused and the error is shown. The loop stops at the first blank key.
                    callerFocusAction?.Invoke();
                    DragHelper.FocusItemControl(Pairs, pair, ResourceStrings.Get(-891089310));
                    MessageService.ShowError(string.Format(ResourceStrings.Get(-891080817), GetKeyCaption()), null);
                    return false;
                }

            }

            // Duplicates are checked only after every key is known to be non-blank. The lambda
            // finds the TextBox of an offending key so InputValidator can use it.
            bool areUniqueKeys = InputValidator.AreUnique(GetPairs().Keys, key => WpfUtil.FindItemControl<TextBox>(Pairs, key, ResourceStrings.Get(-891089310), false), GetKeyCaption().ToLower() + ResourceStrings.Get(-891089289), callerFocusAction);
            if (!areUniqueKeys) {
                return false;
            }
        
            // Text left in both input boxes counts as an unsaved pair and fails validation, with
            // focus sent to the key box.
            if (HasInput()) {
                callerFocusAction?.Invoke();
                KeyBox.Focus();
                MessageService.ShowError(string.Format(ResourceStrings.Get(-891089329), GetValueCaption().ToLower()), null);
                return false;
            }

            return true;

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e) {

            ImageButton imageButton = (ImageButton)sender;
            // The sender's Tag is cast to the pair to remove, so each delete button must carry its
            // own pair in Tag.
            GetPairs().Remove((KeyValuePair)imageButton.Tag);

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            AddCurrentPair();
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateUi();
        }

        private void UpdateUi() {
            SaveButton.IsEnabled = HasInput();
        }

        public KeyValuePairCollection GetPairs() {
            // Returns null if SetPairs has not been called. The cast throws if ItemsSource holds
            // some other collection type.
            return (KeyValuePairCollection)Pairs.ItemsSource;
        }

        public void SetPairs(KeyValuePairCollection pairs) {
            Pairs.ItemsSource = pairs;
        }

        public string GetKeyLabelText() {
            return KeyLabelBlock.Text;
        }

        public void SetKeyLabelText(string text) {
            KeyLabelBlock.Text = text;
        }

        public string GetValueLabelText() {
            return ValueLabelBlock.Text;
        }

        public void SetValueLabelText(string text) {
            ValueLabelBlock.Text = text;
        }

        public string GetKeyCaption() {
            return _keyCaption;
        }

        public void SetKeyCaption(string caption) {
            _keyCaption = caption;
        }

        public string GetValueCaption() {
            return _valueCaption;
        }

        public void SetValueCaption(string caption) {
            _valueCaption = caption;
        }

        public string GetKeyInput() {
            // Trimmed, so whitespace-only input counts as empty in HasInput and Validate.
            return KeyBox.Text.Trim();
        }

        public string GetValueInput() {
            return ValueBox.Text.Trim();
        }

        public bool HasInput() {
            return !string.IsNullOrEmpty(GetKeyInput()) && !string.IsNullOrEmpty(GetValueInput());
        }

        private bool AddCurrentPair() {

            if (!HasInput()) {
                return false;
            }

            if (!InputValidator.IsValidName(KeyBox, GetKeyCaption(), false, null)) {
                return false;
            }

            // The comparison ignores case, so if the key Host exists, typing host is rejected as a
            // duplicate.
            if (GetPairs().Any(e => StringUtil.AreStringsEqualCaseInsensitive(e.Key, GetKeyInput()))) {
                KeyBox.Focus();
                MessageService.ShowError(string.Format(ResourceStrings.Get(-891089174), GetKeyCaption().ToLower()), null);
                return false;
            } 

            // Both inputs are stored trimmed. Clearing the boxes afterwards fires TextChanged,
            // which disables Save again.
            GetPairs().Add(GetKeyInput(), GetValueInput());

            KeyBox.Text = string.Empty;
            ValueBox.Text = string.Empty;
            return true;

        }

    }
}
