/*
 * A user control that edits a bound collection of key/value entries, with two text boxes for a new
 * pair, an add button and a remove button per row. SetEntries binds the collection to EntryList,
 * and every other member reads it back through GetEntries, so SetEntries has to run before entries
 * are added, removed or validated. Typing refreshes the add button, TryAddEntry checks and appends
 * the pair, and ValidateEntries is the check a host runs before accepting the whole list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for KeyValueEditor.xaml
    /// </summary>
    internal sealed partial class KeyValueEditor : UserControl
    {
        #region Member Variables

        private string keyLabel;
        private string valueLabel;
        #endregion

        #region Constructor

        public KeyValueEditor()
        {
            InitializeComponent();

            // The title and the key label are set from the same resource id, so both start with
            // the same text.
            SetTitle(ResourceStrings.Lookup(1419653206));
            SetSubtitle(ResourceStrings.Lookup(1419665414));
            SetKeyLabel(ResourceStrings.Lookup(1419653206));
            SetValueLabel(ResourceStrings.Lookup(1419662428));

            // Sets the add button's starting state from the current box contents, since no text
            // change has happened yet to trigger UpdateAddButton.
            UpdateAddButton();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Runs three checks in order and stops at the first failure: every key is non-blank, keys
        /// are unique, and no pair is left typed but not added. The optional onError callback runs
        /// before any control is highlighted or focused and before the error is shown.
        /// </summary>
        public bool ValidateEntries(Action onError)
        {
            // ensure all the item have a non-empty key
            foreach (Morph.CSContracts.KeyValuePair entry in GetEntries())
            {
                // Uses IsNullOrWhiteSpace, so a key of only spaces counts as missing.
                if (string.IsNullOrWhiteSpace(entry.Key))
                {
                    if (onError != null)
                    {
                        onError();
                    }

                    ItemHighlighter.Highlight(EntryList, entry, ResourceStrings.Lookup(1419653212));
                    MessageService.ShowError(GetKeyLabel() + ResourceStrings.Lookup(1419666300));
                    return false;
                }
            }

            // ensure the keys are unique
            if (!ValidationHelper.ValidateAll(GetEntries().Keys, (key) => EntryList.FindItemControl<TextBox>(key, ResourceStrings.Lookup(1419653212), false), GetKeyLabel().ToLower() + ResourceStrings.Lookup(1419653231), onError))
            {
                return false;
            }

            // Both boxes still holding trimmed text means the user typed a pair but never added
            // it, so validation fails rather than dropping that input.
            if (CanAdd())
            {
                if (onError != null)
                {
                    onError();
                }

                KeyBox.Focus();
                MessageService.ShowError(ResourceStrings.Lookup(1419653239) + GetValueLabel().ToLower() + ResourceStrings.Lookup(1419653168));
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handlers

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // remove the item
            Morph.Controls.ImageButton button = (Morph.Controls.ImageButton)sender;
            // Relies on the clicked button's Tag holding its row's entry; any other Tag value
            // makes the cast throw.
            GetEntries().Remove((Morph.CSContracts.KeyValuePair)button.Tag);
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            TryAddEntry();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateAddButton();
        }

        #endregion

        #region Private Methods

        private void UpdateAddButton()
        {
            AddButton.IsEnabled = CanAdd();
        }

        public Morph.CSContracts.KeyValuePairCollection GetEntries()
        {
            // A direct cast, so this is null until SetEntries runs and throws if ItemsSource is
            // some other collection type.
            return (Morph.CSContracts.KeyValuePairCollection)EntryList.ItemsSource;
        }

        public void SetEntries(Morph.CSContracts.KeyValuePairCollection entries)
        {
            EntryList.ItemsSource = entries;
        }

        public string GetTitle()
        {
            return TitleBlock.Text;
        }

        public void SetTitle(string title)
        {
            TitleBlock.Text = title;
        }

        public string GetSubtitle()
        {
            return SubtitleBlock.Text;
        }

        public void SetSubtitle(string subtitle)
        {
            SubtitleBlock.Text = subtitle;
        }

        public string GetKeyLabel()
        {
            return keyLabel;
        }

        public void SetKeyLabel(string label)
        {
            keyLabel = label;
        }

        public string GetValueLabel()
        {
            return valueLabel;
        }

        public void SetValueLabel(string label)
        {
            valueLabel = label;
        }

        public string GetKeyText()
        {
            return KeyBox.Text.Trim();
        }

        public string GetValueText()
        {
            return ValueBox.Text.Trim();
        }

        public bool CanAdd()
        {
            // Text is trimmed first, so "  " in either box keeps adding disabled.
            return !string.IsNullOrEmpty(GetKeyText()) && !string.IsNullOrEmpty(GetValueText());
        }

        private bool TryAddEntry()
        {
            if (!CanAdd())
            {
                return false;
            }

            // verify the key is valid
            if (!ValidationHelper.Validate(KeyBox, GetKeyLabel(), false, null))
            {
                return false;
            }

            // verify the item does not exist already
            if (GetEntries().Any(MatchesKey))
            {
                KeyBox.Focus();
                MessageService.ShowError(ResourceStrings.Lookup(1419653336) + GetKeyLabel().ToLower() + ResourceStrings.Lookup(1419653363));
                return false;
            }

            // add the item then clear the controls
            GetEntries().Add(GetKeyText(), GetValueText());

            // Clearing both boxes leaves CanAdd false, so the next pair starts from empty input.
            KeyBox.Text = string.Empty;
            ValueBox.Text = string.Empty;
            return true;
        }

        private bool MatchesKey(Morph.CSContracts.KeyValuePair entry)
        {
            return StringUtil.AreStringsEqualCaseInsensitive(entry.Key, GetKeyText());
        }
        #endregion //Private Methods
    }
}
