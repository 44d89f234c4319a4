/*
 * Lets the user build a list of key/value entries held in a KeyValuePairCollection that serves as
 * the ItemsSource of EntryList. A key box and a value box stage a new entry, and the Add button
 * commits it to the collection. Each row has its own key and value text boxes plus edit and delete
 * buttons whose Tag is that row's entry. Any edit raises the changed event, while adds and deletes
 * also raise entriesChanged. The host calls ValidateEntries before accepting the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using KeyValuePair = Morph.CSContracts.KeyValuePair;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
    internal sealed partial class KeyValueListEditor
    {
        /// <summary>
        /// Label for a single entry in error messages, lowercased when it falls mid-sentence.
        /// </summary>
        private string itemName;
        private string listName;
        /// <summary>
        /// When false, both TryAddEntry and ValidateEntries reject entries whose keys collide.
        /// </summary>
        private bool allowDuplicateKeys;
        private bool isModified;
        /// <summary>
        /// Applied to the staging controls at once by SetReadOnly, and to row controls only when
        /// row containers are generated.
        /// </summary>
        private bool isReadOnly;

        /// <summary>
        /// Default title, description, item name and list name come from StringTable, and callers
        /// may override them afterwards. UpdateAddButton runs once so the Add button's state
        /// matches the key box from the start.
        /// </summary>
        public KeyValueListEditor()
        {
            InitializeComponent();

            Title = StringTable.bgw(1647234462);
            SetDescription(StringTable.bgw(1647301676));
            ItemName = StringTable.bgw(1647234462);
            ListName = StringTable.bgw(1647299783);
            UpdateAddButton();

            // Row controls exist only after the generator has produced containers, so read-only
            // state for rows is applied from this callback rather than here.
            EntryList.ItemContainerGenerator.StatusChanged += OnItemContainerStatusChanged;
        }

        /// <summary>
        /// Fires on every generator status change, but only the ContainersGenerated state has row
        /// controls to search.
        /// </summary>
        private void OnItemContainerStatusChanged(object sender, EventArgs e)
        {
            if (EntryList.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;

            // GetEntries is null until SetEntries has been called, and an empty list has nothing
            // to update.
            if (CollectionUtil.IsListNullOrEmpty(GetEntries()))
                return;

            foreach (KeyValuePair entry in GetEntries())
            {
                // Each row's controls are looked up by name inside the container for that entry,
                // and a lookup can come back null, hence the checks.
                TextBox keyText = WpfUtil.FindItemControl<TextBox>(EntryList, entry, StringTable.bgw(1647216873), true);
                if (keyText != null)
                    keyText.IsReadOnly = IsReadOnly();
                TextBox valueText = WpfUtil.FindItemControl<TextBox>(EntryList, entry, StringTable.bgw(1647216868), false);
                if (valueText != null)
                    valueText.IsReadOnly = IsReadOnly();

                ImageButton editButton = WpfUtil.FindItemControl<ImageButton>(EntryList, entry, StringTable.bgw(1647216885), false);
                ImageButton deleteButton = WpfUtil.FindItemControl<ImageButton>(EntryList, entry, StringTable.bgw(1647216903), false);
                // Edit and delete buttons are disabled while the editor is read-only.
                WpfUtil.EnableControls(!IsReadOnly(), new UIElement[] { editButton, deleteButton });
            }
        }

        /// <summary>
        /// Runs three checks in order and stops at the first failure: a blank key, duplicate keys
        /// (only when duplicates are disallowed), then text left in the staging key box. On each
        /// failure, onInvalid runs first if given, then focus moves to the offending control and an
        /// error is shown.
        /// </summary>
        public bool ValidateEntries(Action onInvalid)
        {
            foreach (KeyValuePair entry in GetEntries())
            {
                // Keys made only of whitespace count as blank.
                if (string.IsNullOrWhiteSpace(entry.Key))
                {
                    if (onInvalid != null)
                        onInvalid();
                    Morph.Util.ControlsUtil.FocusItemControl(EntryList, entry, StringTable.bgw(1647216873));
                    MessageDialogs.ShowError(ItemName + StringTable.bgw(1647238876), this);
                    return false;
                }
            }

            // FindKeyControl is passed in so the helper can reach the row text box of an offending
            // key.
            if (!AllowDuplicateKeys && !ValidationHelper.ValidateUnique(GetEntries().Keys, FindKeyControl, ItemName.ToLower() + StringTable.bgw(1647216919), ItemName.ToLower(), onInvalid))
                return false;

            // A key typed into the staging box but never added is not part of the entries, so
            // validation fails until it is added or cleared.
            if (IsKeyProvided())
            {
                if (onInvalid != null)
                    onInvalid();
                KeyBox.Focus();
                MessageDialogs.ShowError(StringTable.bgw(1647216943) + ListName.ToLower() + StringTable.bgw(1647217000), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The row button's Tag holds its entry, which is offered to EntryValidating subscribers.
        /// Unless one of them cancels, the row's text boxes are reloaded from the entry's Key and
        /// Value. The changed event is raised whether or not the edit was cancelled.
        /// </summary>
        private void OnEditEntryClick(object sender, RoutedEventArgs e)
        {
            KeyValuePair entry = (KeyValuePair)((ImageButton)sender).Tag;
            CancelObjectEventArgs args = new CancelObjectEventArgs(entry);
            OnEntryValidating(args);

            if (!args.Cancel)
            {
                TextBox keyText = WpfUtil.FindItemControl<TextBox>(EntryList, entry, StringTable.bgw(1647216873), true);
                keyText.Text = entry.Key;
                TextBox valueText = WpfUtil.FindItemControl<TextBox>(EntryList, entry, StringTable.bgw(1647216868), true);
                valueText.Text = entry.Value;
            }

            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Same flow as the row edit, applied to the staged input. The pair is built from trimmed
        /// text, so a write-back also leaves the boxes trimmed; for example, " a " becomes "a".
        /// </summary>
        private void OnEditInputClick(object sender, RoutedEventArgs e)
        {
            KeyValuePair entry = new KeyValuePair(GetKeyText(), GetValueText());
            CancelObjectEventArgs args = new CancelObjectEventArgs(entry);
            OnEntryValidating(args);

            if (!args.Cancel)
            {
                SetKeyText(entry.Key);
                SetValueText(entry.Value);
            }
        }

        /// <summary>
        /// Removes the entry stored in the clicked button's Tag, then raises both events because
        /// the set of entries changed.
        /// </summary>
        private void OnDeleteEntryClick(object sender, RoutedEventArgs e)
        {
            ImageButton button = (ImageButton)sender;
            GetEntries().Remove((KeyValuePair)button.Tag);
            OnChanged(EventArgs.Empty);
            OnEntriesChanged(EventArgs.Empty);
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            TryAddEntry();
        }

        private void OnEntryKeyTextChanged(object sender, TextChangedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void OnEntryValueTextChanged(object sender, TextChangedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The Add button's availability follows the key box as it is typed into.
        /// </summary>
        private void OnKeyBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateAddButton();
        }

        private void OnValueBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateAddButton();
        }

        /// <summary>
        /// Enabled only when the key box has non-whitespace text, while the value may be empty.
        /// </summary>
        private void UpdateAddButton()
        {
            AddButton.IsEnabled = IsKeyProvided();
        }

        /// <summary>
        /// Maps a key back to its row's key text box for ValidateUnique. The match uses exact,
        /// case-sensitive equality.
        /// </summary>
        private Control FindKeyControl(string key)
        {
            KeyValuePair entry = GetEntries().FirstOrDefault(r => r.Key == key);
            return WpfUtil.FindItemControl<TextBox>(EntryList, entry, StringTable.bgw(1647216873), false);
        }

        #region Mapped Functions

        public KeyValuePairCollection GetEntries()
        {
            return (KeyValuePairCollection)EntryList.ItemsSource;
        }

        public void SetEntries(KeyValuePairCollection entries)
        {
            EntryList.ItemsSource = entries;
        }

        public string Title
        {
            get { return TitleBlock.Text; }
            set { TitleBlock.Text = value; }
        }

        public  string GetDescription()
        {
            return DescriptionBlock.Text;
        }

        public  void SetDescription(string description)
        {
            DescriptionBlock.Text = description;
        }

        #endregion

        public string ItemName
        {
            get
            { return itemName; }
            set
            { itemName = value; }
        }

        public string ListName
        {
            get
            { return listName; }
            set
            { listName = value; }
        }

        public bool AllowDuplicateKeys
        {
            get { return allowDuplicateKeys; }
            set { allowDuplicateKeys = value; }
        }

        /// <summary>
        /// Trimmed, so surrounding spaces never reach a stored key.
        /// </summary>
        public string GetKeyText()
        {
            return KeyBox.Text.Trim();
        }

        public void SetKeyText(string text)
        {
            KeyBox.Text = text;
        }

        public string GetValueText()
        {
            return ValueBox.Text.Trim();
        }

        public void SetValueText(string text)
        {
            ValueBox.Text = text;
        }

        public bool IsKeyProvided()
        {
            return !string.IsNullOrWhiteSpace(GetKeyText());
        }
        public bool IsModified
        {
            get { return isModified; }
            set { isModified = value; }
        }

        public bool  HasEntryKey(string key, bool ignoreCase)
        {
            return GetEntries().ContainsKey(key, ignoreCase);
        }

        public bool IsReadOnly()
        {
            return isReadOnly;
        }

        /// <summary>
        /// Only the staging controls change here. Rows pick up the flag the next time their
        /// containers are generated.
        /// </summary>
        public void SetReadOnly(bool readOnly)
        {
            isReadOnly = readOnly;

            WpfUtil.EnableControls(!isReadOnly, new UIElement[] { KeyBox, ValueBox, AddButton });
        }

        /// <summary>
        /// Checks run in this order: a non-blank key, then KeyBox.ValidateRequired, then
        /// duplicates. The duplicate test ignores case, so with "Host" already listed, typing
        /// "host" shows an error and keeps the text. On success, the trimmed pair is added, both
        /// boxes are cleared, the key box is refocused for the next entry, and both events fire.
        /// </summary>
        private bool TryAddEntry()
        {
            if (!IsKeyProvided())
            {
                return false;
            }

            if (!KeyBox.ValidateRequired(ItemName, false, null))
            {
                return false;
            }

            if (!AllowDuplicateKeys && GetEntries().Any(r => StringUtil.AreStringsEqualCaseInsensitive(r.Key, GetKeyText())))
            {
                KeyBox.Focus();
                MessageDialogs.ShowError(StringTable.bgw(1647217024) + ItemName.ToLower() + StringTable.bgw(1647217067), this);
                return false;
            }

            GetEntries().Add(GetKeyText(), GetValueText());
            KeyBox.Text = string.Empty;
            ValueBox.Text = string.Empty;
            KeyBox.Focus();

            OnChanged(EventArgs.Empty);
            OnEntriesChanged(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// The changed event covers any edit, while entriesChanged covers only adds and removals.
        /// </summary>
        private event EventHandler changed;
        private event EventHandler entriesChanged;
        private event CancelObjectEventHandler entryValidating;

        public event CancelObjectEventHandler EntryValidating
        {
            add { entryValidating += value; }
            remove{ entryValidating -= value; }
        }

        public void AddChanged(EventHandler handler)
        {
            changed += handler;
        }

        public void RemoveChanged(EventHandler handler)
        {
            changed -= handler;
        }

        public void AddEntriesChanged(EventHandler handler)
        {
            entriesChanged += handler;
        }

        public void RemoveEntriesChanged(EventHandler handler)
        {
            entriesChanged -= handler;
        }

        /// <summary>
        /// The null check skips raising the event when nothing is subscribed.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (null != changed)
                changed(this, e);
        }

        protected void OnEntriesChanged(EventArgs e)
        {
            if (null != entriesChanged)
                entriesChanged(this, e);
        }

        protected void OnEntryValidating(CancelObjectEventArgs e)
        {
            entryValidating?.Invoke(this, e);
        }
    }
}
