namespace Editors
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using MessageBoxUtil = Morph.Wpf.Common.Utils.MessageBoxUtil;

    /// <summary>Editor for a list of key/value pairs.</summary>
    internal sealed partial class KeyValueEditor : UserControl
    {
        private string itemName;

        /// <summary>Initializes a new instance of the <see cref="KeyValueEditor"/> class.</summary>
        public KeyValueEditor()
        {
            this.InitializeComponent();
            // The default labels can be overridden by the host through the setters.
            this.SetTitle("List of Values");
            this.SetHint("Enter a key and a value.");
            this.SetItemName("List of Values");
            this.UpdateAddButtonState();
        }

        /// <summary>Validates the specified invalid entry action.</summary>
        /// <param name="invalidEntryAction">The invalid entry action.</param>
        /// <returns>True or false.</returns>
        public bool ValidateEntries(Action invalidEntryAction)
        {
            // check for empty keys
            foreach (KeyValuePair kvp in this.GetEntries())
            {
                // Keys are checked in list order; the first blank key stops validation, runs the
                // caller's callback and shows an error.
                if (string.IsNullOrWhiteSpace(kvp.Key))
                {
                    if (invalidEntryAction != null)
                    {
                        invalidEntryAction();
                    }

                    ControlHelpers.GetRequiredItem(this.EntriesList, kvp, "TextBox");
                    MessageBoxUtil.ErrorMessageBox(this.GetItemName() + " may not be blank.", null);
                    return false;
                }
            }

            // check for duplicate keys
            if (!ValidationHelper.DoControlsHaveDuplicateValue(this.GetEntries().Keys, this.FindKeyTextBox, this.GetItemName().ToLower() + "s", invalidEntryAction))
            {
                return false;
            }

            return true;
        }

        private void RemoveItemButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = (ImageButton)sender;
            // Each remove button carries its entry in Tag, and that entry is removed from the
            // bound collection.
            this.GetEntries().Remove((KeyValuePair)button.Tag);
        }

        private void AddValueButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The add flow rejects a blank key first, then a duplicate.
            if (!ValidationHelper.ValidateTextBox(this.KeyTextBox, this.GetItemName(), false, null, true))
            {
                return;
            }

            // Duplicates are compared by trimmed key, ignoring case, so "Key" and " key " match.
            if (this.GetEntries().Any(this.DoesKvpHaveMatchingKey))
            {
                this.KeyTextBox.Focus();
                MessageBoxUtil.ErrorMessageBox(string.Format("The list is not allowed to contain any duplicate {0}s.", this.GetItemName().ToLower()), null);
                return;
            }

            // The input boxes are cleared only after a successful add, so a rejected entry stays
            // for correction.
            this.GetEntries().Add(this.GetKeyText(), this.GetValueText());
            this.KeyTextBox.Text = string.Empty;
            this.ValueTextBox.Text = string.Empty;
        }

        private void FindValue_Validate(object sender, TextChangedEventArgs e)
        {
            this.UpdateAddButtonState();
        }

        private void ReplaceValue_Validate(object sender, TextChangedEventArgs e)
        {
            this.UpdateAddButtonState();
        }

        private void UpdateAddButtonState()
        {
            // Both the trimmed key and the trimmed value must be non-empty; whitespace-only input
            // keeps Add disabled.
            this.AddButton.IsEnabled = !string.IsNullOrEmpty(this.GetKeyText()) &&
                                       !string.IsNullOrEmpty(this.GetValueText());
        }

        private Control FindKeyTextBox(string key)
        {
            // Looks up the row's key box by the template name "TextBox" to focus a duplicate key.
            return WpfUtil.FindItemControl<TextBox>(this.EntriesList, key, "TextBox", false);
        }

        private bool DoesKvpHaveMatchingKey(KeyValuePair kvp)
        {
            return StringUtil.AreStringsEqualCaseInsensitive(kvp.Key, this.GetKeyText());
        }

        /// <summary>Gets the entries.</summary>
        /// <returns>The entries.</returns>
        public KeyValuePairCollection GetEntries()
        {
            // The cast requires SetEntries to have been given a KeyValuePairCollection before any
            // entries are read or added.
            return (KeyValuePairCollection)this.EntriesList.ItemsSource;
        }

        /// <summary>Sets the entries.</summary>
        /// <param name="entries">The entries.</param>
        public void SetEntries(KeyValuePairCollection entries)
        {
            this.EntriesList.ItemsSource = entries;
        }

        /// <summary>Gets the title text.</summary>
        /// <returns>The title text.</returns>
        public string GetTitle()
        {
            return this.TitleText.Text;
        }

        /// <summary>Sets the title text.</summary>
        /// <param name="title">The title text.</param>
        public void SetTitle(string title)
        {
            this.TitleText.Text = title;
        }

        /// <summary>Gets the hint text.</summary>
        /// <returns>The hint text.</returns>
        public string GetHint()
        {
            return this.HintText.Text;
        }

        /// <summary>Sets the hint text.</summary>
        /// <param name="hint">The hint text.</param>
        public void SetHint(string hint)
        {
            this.HintText.Text = hint;
        }

        /// <summary>Gets the name of the item.</summary>
        /// <returns>The name of the item.</returns>
        public string GetItemName()
        {
            return this.itemName;
        }

        /// <summary>Sets the name of the item.</summary>
        /// <param name="name">The name of the item.</param>
        public void SetItemName(string name)
        {
            this.itemName = name;
        }

        /// <summary>Gets the key text.</summary>
        /// <returns>The trimmed key text.</returns>
        public string GetKeyText()
        {
            return this.KeyTextBox.Text.Trim();
        }

        /// <summary>Gets the value text.</summary>
        /// <returns>The trimmed value text.</returns>
        public string GetValueText()
        {
            return this.ValueTextBox.Text.Trim();
        }
    }
}
