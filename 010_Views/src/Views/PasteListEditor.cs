/*
 * A WPF control for editing a list of strings. The `items` collection is the model, and each entry
 * is shown as one row in `itemsPanel`: a docked panel holding an editable text box and a remove
 * button. Rows and entries are matched by position. Edits made in the control write back into
 * `items` with the collection's change handler detached. Changes made to `items` from outside
 * (once `SetItems` has attached the handler) make the control throw away and rebuild every row. A
 * paste path runs a choice dialog, parses the clipboard on a background task, takes the first
 * column, and then replaces or extends the list up to `maxItems`. Notifications go out through
 * delegate fields whose add and remove use a compare-and-swap loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.Wpf.Common.Services;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class
        PasteListEditor : UserControl
    {
        /// <summary>
        /// Root grid with three auto-height rows; the items panel and the add button are placed
        /// into it by the constructor.
        /// </summary>
        private readonly Grid layoutGrid = new();

        /// <summary>
        /// Model of the list. Its index i must match row i of `itemsPanel`, because the remove and
        /// text-change handlers find a row's entry by the row's position in the panel.
        /// </summary>
        private StringCollection items = new();
        private readonly StackPanel itemsPanel = new();
        private readonly IconLabel addButton;

        /// <summary>
        /// These three flags drive `Validate`: the non-empty check, the per-item uniqueness check
        /// (skipped by default) and the blank-item check.
        /// </summary>
        private bool isRequired = true;
        private bool skipItemValidation = true;
        private bool allowEmptyItems = true;

        // Private members
        private Func<Task<string>> itemLoader;

        /// <summary>
        /// Null means no limit. `UpdateAddButtonState` leaves the add button alone when this is
        /// null, and the paste path uses `int.MaxValue` instead.
        /// </summary>
        private int? maxItems;

        // Setting to hide the buttons
        private bool readOnlyApplied = false;
        private bool hideButtons = false;
        /// <summary>
        /// Lookup settings are kept so that `AddRow` can give the same action to rows built after
        /// `SetLookup` was called.
        /// </summary>
        private ImageSource lookupImage = null;
        private string lookupToolTip = string.Empty;
        private Func<string, string> lookupFunc = null;
        private bool lookupEnabled = true;

        /// <summary>
        /// Static, so the parser choice is shared by every instance of the control.
        /// </summary>
        private static bool useLegacyClipboardParser;

        public PasteListEditor()
            : base()
        {
            // The clipboard subscription follows the Loaded/Unloaded lifetime, so the shared
            // monitor holds this control's handler only while the control is loaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            WpfUtil.AddGridRows(layoutGrid, GridLength.Auto, GridLength.Auto,
                GridLength.Auto);
            Content = layoutGrid;
            WpfUtil.AddToGrid(itemsPanel, layoutGrid, 0, 1, 1, 1);

            // The add button runs `OnAddButtonClick`; its label is also exposed as `InputText`.
            addButton =
                ControlFactory.CreateImageTextButton(ResourceStrings.ResolveString(548597534),
                    ResourceLoader.GetImage(ResourceStrings.ResolveString(548665971)),
                    null, 25, 16, 16,
                    new Thickness(0, 3, 0, 3), null,
                    HorizontalAlignment.Center, VerticalAlignment.Center,
                    null, Orientation.Horizontal, null,
                    OnAddButtonClick);
            WpfUtil.AddToGrid(addButton, layoutGrid, 0, 2, 1, 1);

            // The collection is still empty at this point, so this clears the panel and sets the
            // add button state.
            RebuildRows(); // Build the rows of the current items
        }

        // Public members
        public string InputText
        {
            // Reads and writes the add button's label, not any item text.
            get => addButton.Text;
            set => addButton.Text = value;
        }

        /// <summary>
        /// Optional async source for new item text. When set, the add button awaits it, and a null
        /// or empty result cancels the add.
        /// </summary>
        public Func<Task<string>> GetItemLoader()
        {
            return itemLoader;
        }

        public void SetItemLoader(Func<Task<string>> loader)
        {
            itemLoader = loader;
        }

        // Events
        // Loaded
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Monitor notifications are passed on to subscribers as `ClipboardUpdated`.
            ClipboardMonitor.Instance.ClipboardChanged +=
                OnClipboardChanged;
        }

        // Unloaded
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ClipboardMonitor.Instance.ClipboardChanged -=
                OnClipboardChanged;
        }

        // Clipboard change
        private void OnClipboardChanged(object sender, EventArgs e)
        {
            // Forwards the monitor's event args unchanged.
            OnClipboardUpdated(e);
        }

        // Build items
        public void RebuildRows()
        {
            // Every row is thrown away and created again from `items`, so per-row state such as
            // read-only or focus is lost. `AddRow` focuses each new box in turn, which leaves the
            // last row focused.
            itemsPanel.Children.Clear();

            foreach (var item in items)
            {
                AddRow(item);
            }

            // Runs after the rows exist, so the add button reflects the final count.
            UpdateAddButtonState();
        }

        // Build one item
        private void AddRow(string text)
        {
            // DockPanel
            var row = ControlFactory.CreateDockPanel(true, null, null);

            // TextBox
            var textBox = ControlFactory.CreateActionTextBox(text, null, 24,
                new Thickness(0, 3, 0, 3), HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                OnItemTextChanged, false);

            // Focus loss in any row is raised to subscribers as `ItemFocusLost`.
            textBox.LostFocus += OnItemLostFocus;
            // The lookup action is set up only when `SetLookup` has stored a function; its enabled
            // state comes from the last `SetLookupEnabled` call.
            if (lookupFunc != null)
            {
                textBox.ConfigureSyncAction(lookupImage,
                    lookupToolTip,
                    lookupFunc);
                textBox.SetActionEnabled(lookupEnabled);
            }

            // Remove ImageButton
            var removeButton = ControlFactory.CreateImageButton(
                ResourceLoader.GetImage(ResourceStrings.ResolveString(548612714)),
                ResourceStrings.ResolveString(548612714), 24, 24,
                16, 16, null, null, null,
                true, HorizontalAlignment.Left,
                VerticalAlignment.Center, null, null,
                OnRemoveButtonClick);
            // The image margin is set after creation because the factory call takes no argument
            // for it.
            removeButton.ImageMargin = 2;

            // The remove button is added first and the text box last. A WPF DockPanel by default
            // lets its last child fill the remaining width, so the text box gets whatever space
            // the button leaves.
            DockPanel.SetDock(textBox, Dock.Left);
            DockPanel.SetDock(removeButton, Dock.Right);
            row.Children.Add(removeButton);
            row.Children.Add(textBox);
            itemsPanel.Children.Add(row);

            // Called for every row, including each one built during a rebuild.
            textBox.Focus(); // Focus on new item
        }

        // Validate whole list
        public bool Validate(string itemName, string listName, Action onInvalid)
        {
            // The checks run in order and stop at the first failure. On failure the method calls
            // `onInvalid` (when given), moves focus to the control at fault, shows an error and
            // returns false.
            if (IsRequired &&
                CollectionUtil.IsListNullOrEmpty(items))
            {
                if (onInvalid != null)
                {
                    onInvalid();
                }

                addButton.Focus();
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548570284) + listName +
                                         ResourceStrings.ResolveString(548617795),
                    this);
                return false;
            }

            // Check empty and whitespace items
            if (!AllowEmptyItems)
            {
                // Panel children that are not DockPanels, and rows without an ActionTextBox, are
                // skipped.
                foreach (var row in itemsPanel.Children.OfType<DockPanel>())
                {
                    var textBox =
                        row.Children.OfType<ActionTextBox>()
                            .FirstOrDefault();
                    if (textBox != null)
                    {
                        if (string.IsNullOrWhiteSpace(textBox.Text))
                        {
                            if (onInvalid != null)
                            {
                                onInvalid();
                            }

                            textBox.Focus();
                            MessageDialogs.ShowError(StringUtil.UppercaseFirst(listName) +
                                                     ResourceStrings.ResolveString(548578393), this);
                            return false;
                        }
                    }
                }
            }

            // Uniqueness is checked only after `SkipItemValidation` is set to false. `FindTextBox`
            // lets the helper focus the box that holds a flagged value.
            if (!SkipItemValidation)
            {
                if (!ValidationHelper.ValidateUnique(items, FindTextBox, itemName, listName, onInvalid))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first row's text box whose text equals the value using C# string equality
        /// (exact and case-sensitive), or null when no row matches.
        /// </summary>
        private TextBox FindTextBox(string text)
        {
            foreach (var row in itemsPanel.Children.OfType<DockPanel>())
            {
                var textBox =
                    row.Children.OfType<ActionTextBox>()
                        .FirstOrDefault();
                if (textBox != null)
                {
                    if (textBox.Text == text)
                    {
                        return textBox;
                    }
                }
            }

            return null;
        }

        // Remove ImageButton Click
        private void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // Detached so that removing the entry does not trigger `RebuildRows`. Only this one
            // row is taken out of the panel instead of recreating all of them.
            items.CollectionChanged -=
                OnItemsCollectionChanged;
            // Relies on the button's parent being its row panel, as `AddRow` builds it.
            var row =
                (DockPanel)((Morph.Controls.ImageButton)sender)
                .Parent;
            // Get item list
            var rows =
                itemsPanel.Children.OfType<DockPanel>()
                .ToList();
            // Find the index of the current item
            var index = rows.IndexOf(row);
            // Remove the current item
            GetItems().RemoveAt(index);
            itemsPanel.Children.Remove(row);
            items.CollectionChanged +=
                OnItemsCollectionChanged;

            UpdateAddButtonState();
            // Subscribers are told about the removal only after both the model and the panel have
            // been updated.
            OnItemRemoved(EventArgs.Empty);
        }

        // Add new item
        private async void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            items.CollectionChanged -=
                OnItemsCollectionChanged;
            var newItem = string.Empty;
            if (GetItemLoader() != null)
            {
                newItem = await GetItemLoader()();
                // A null or empty loader result means nothing is added. Without a loader, the new
                // item starts as an empty string.
                if (string.IsNullOrEmpty(newItem))
                {
                    items.CollectionChanged +=
                        OnItemsCollectionChanged;
                    return;
                }
            }

            items.Add(newItem);
            // The entry is added to the model before its row, which keeps the index matching; with
            // the handler detached, only this one row is built.
            AddRow(newItem);

            items.CollectionChanged +=
                OnItemsCollectionChanged;

            UpdateAddButtonState();
            // `ItemRemoved` is raised here as well, so subscribers hear about additions through it
            // too.
            OnItemRemoved(EventArgs.Empty);
        }

        // Textbox change
        private void OnItemTextChanged(object sender, TextChangedEventArgs e)
        {
            // Detached so that writing the text back does not rebuild the rows, which would
            // replace the text box being typed in.
            items.CollectionChanged -=
                OnItemsCollectionChanged;

            var textBox =
                (ActionTextBox)sender;
            var row =
                (DockPanel)textBox
                .Parent;
            var rows =
                itemsPanel.Children.OfType<DockPanel>()
                .ToList();
            // Same position matching as removal: the index of this row in the panel is the index
            // in `items` that gets the new text.
            var index = rows.IndexOf(row);
            items[index] = textBox.Text;

            items.CollectionChanged +=
                OnItemsCollectionChanged;

            // `ItemsChanged` is raised on every keystroke, after the model has been updated.
            OnItemsChanged(EventArgs.Empty);
        }

        // Textbox lost focus
        private void OnItemLostFocus(object sender, RoutedEventArgs e)
        {
            OnItemFocusLost(EventArgs.Empty);
        }

        /// <summary>
        /// Returns the live collection. Once `SetItems` has attached the handler, any change a
        /// caller makes to it rebuilds the rows.
        /// </summary>
        public StringCollection GetItems()
        {
            return items;
        }

        /// <summary>
        /// Order matters: the old collection is detached, the rows are rebuilt from the new one,
        /// and only then is the handler attached, so the rebuild itself does not trigger another
        /// rebuild.
        /// </summary>
        public void SetItems(StringCollection newItems)
        {
            if (items != null)
            {
                items.CollectionChanged -=
                    OnItemsCollectionChanged;
            }

            items = newItems;
            RebuildRows();

            if (items != null)
            {
                items.CollectionChanged +=
                    OnItemsCollectionChanged;
            }

            // The read-only state is applied again only when `SetReadOnly` was called before,
            // using the same hide-or-disable choice.
            if (readOnlyApplied)
            {
                SetReadOnly(hideButtons);
            }

            OnItemsChanged(EventArgs.Empty);
        }

        public bool IsRequired
        {
            get => isRequired;
            set => isRequired = value;
        }

        public bool SkipItemValidation
        {
            get => skipItemValidation;
            set => skipItemValidation = value;
        }

        public bool AllowEmptyItems
        {
            get => allowEmptyItems;
            set => allowEmptyItems = value;
        }

        // Limits how many items can be added
        public int? GetMaxItems()
        {
            return maxItems;
        }

        /// <summary>
        /// Stores the limit only; the add button is updated on the next rebuild, add, remove or
        /// paste.
        /// </summary>
        public void SetMaxItems(int? value)
        {
            maxItems = value;
        }

        // Event that gets called when the items in the list change
        private void OnItemsCollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change notified by the collection rebuilds every row.
            RebuildRows();
        }

        // Set enabled state of items
        private void UpdateAddButtonState()
        {
            // Example: with a limit of 3, a count of 2 enables the button and a count of 3
            // disables it. With no limit the button is left as it is, so `SetInputEnabled` and
            // `SetReadOnly` choices stay in place.
            if (GetMaxItems().HasValue)
            {
                addButton.IsEnabled = items.Count <
                                      GetMaxItems().Value;
            }
        }

        // Reset the items
        public void ClearItems()
        {
            // Clearing goes through the collection, so the rows are rebuilt only if the handler is
            // attached.
            GetItems().Clear();
            OnItemRemoved(EventArgs.Empty);
        }

        // Returns true if there is at least one item
        public bool HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(items);
        }

        public bool GetInputEnabled()
        {
            return addButton.IsEnabled;
        }

        public void SetInputEnabled(bool enabled)
        {
            addButton.IsEnabled = enabled;
        }

        public bool HasMultipleItems()
        {
            return items != null && items.Count > 1;
        }

        public bool EditItemsInDialog()
        {
            // Passes the live collection to the reorder dialog and returns the dialog's result.
            return ListReorderDialog<string>.Show(GetItems(), string.Empty,
                ResourceStrings.ResolveString(548604040),
                ResourceStrings.ResolveString(548604086),
                null, null, Window.GetWindow(this));
        }

        // Call this method to disable or hide the add and remove buttons
        public void SetReadOnly(bool hide)
        {
            // Recorded so that `SetItems` can apply the same state to rows it builds later.
            readOnlyApplied = true;
            hideButtons = hide;

            if (hideButtons)
            {
                WpfUtil.SetVisibility(false, addButton);
            }
            else
            {
                WpfUtil.EnableControls(false,
                    addButton);
            }

            foreach (var row in itemsPanel.Children.OfType<DockPanel>())
            {
                var textBox =
                    row.Children.OfType<ActionTextBox>()
                        .FirstOrDefault();
                if (textBox != null)
                {
                    textBox
                        .IsReadOnly = true; // Prevent editing the items within the list
                }

                var removeButton =
                    row.Children.OfType<Button>()
                    .FirstOrDefault();
                if (removeButton != null)
                {
                    if (hide)
                    {
                        WpfUtil.SetVisibility(false, removeButton);
                    }
                    else
                    {
                        WpfUtil.EnableControls(false,
                            removeButton);
                    }
                }
            }
        }

        // Call this method to enable the lookup action of the items
        public void SetLookup(ImageSource image, string toolTip,
            Func<string, string> lookup)
        {
            lookupImage = image;
            lookupToolTip = toolTip;
            lookupFunc = lookup;

            // Stored values are always updated. Existing rows are configured only when a function
            // was given, while new rows pick up the stored settings in `AddRow`.
            if (lookupFunc != null)
            {
                foreach (var row in itemsPanel.Children.OfType<DockPanel>())
                {
                    var textBox =
                        row.Children.OfType<ActionTextBox>()
                            .FirstOrDefault();
                    textBox?.ConfigureSyncAction(lookupImage,
                        lookupToolTip, lookup);
                }
            }
        }

        public void SetLookupEnabled(bool enabled)
        {
            // Stored for rows built later, and applied to every existing row's text box as well.
            lookupEnabled = enabled;
            foreach (var row in itemsPanel.Children.OfType<DockPanel>())
            {
                var textBox =
                    row.Children.OfType<ActionTextBox>()
                        .FirstOrDefault();
                textBox?.SetActionEnabled(enabled);
            }
        }

        public void CopyItems(string separator)
        {
            // Nothing is copied when the list is empty. For example, items "a" and "b" with
            // separator ", " put "a, b" on the clipboard.
            if (HasItemsToCopy())
            {
                Morph.Util.ClipboardHelper.Copy(
                    string.Join(separator, items), this);
            }
        }

        /// <summary>
        /// Returns the header text when the list is replaced using a header row, and an empty
        /// string otherwise. The user chooses decimal and thousands separators, whether the first
        /// row is data, and whether to replace or extend the list. Only the first column of the
        /// parsed data is used.
        /// </summary>
        public async Task<string> PasteFromClipboardAsync(
            DecimalSeparator decimalSeparator)
        {
            if (!ClipboardHasText())
            {
                return string.Empty;
            }

            // Tracks whether the blocking dialog is open, so that the catch block can close it if
            // parsing throws.
            var blockingDialogOpen = false;
            try
            {
                var header = string.Empty;
                var overwriteList = false;
                var separator = decimalSeparator;
                var firstRowIsData = false;

                // Cancelling the dialog ends the paste without changing anything.
                if (!Morph.PasteListDialog
                    .ShowPasteListDialog(ref separator,
                        out var thousandSeparator, ref firstRowIsData,
                        out overwriteList, true, Window.GetWindow(this)))
                {
                    return string.Empty;
                }

                // With no maximum set, `int.MaxValue` stands for no limit.
                var limit = GetMaxItems() ?? int.MaxValue;

                var text = Clipboard.GetText();
                if (string.IsNullOrEmpty(text))
                {
                    return header;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                DialogLauncher.ShowBlockingDialog(ResourceStrings.ResolveString(548604510), null,
                    Window.GetWindow(this), 200);
                blockingDialogOpen = true;
                // Parsing runs on a background task so the UI thread stays free while the blocking
                // dialog is shown. Fields are split on commas, and the static flag chooses which
                // parser is used.
                var dataset = await Task.Run(() => GetUseLegacyClipboardParser()
                    ? ClipboardTextImportDriver.ParseDataset(text, true,
                        new TextSeparator(
                            TextSeparatorType.Comma), separator, thousandSeparator)
                    : NewClipboardTextImportDriver.ParseDataset(text, true,
                        new TextSeparator(
                            TextSeparatorType.Comma), separator, thousandSeparator));
                DialogLauncher.OnDialogClosed();
                blockingDialogOpen = false;

                // An empty result, or a single row that is only a header, pastes nothing and shows
                // an information message.
                if (dataset.IsEmpty ||
                    dataset.Length == 1 && !firstRowIsData)
                {
                    Mouse.OverrideCursor = null;
                    MessageDialogs.ShowInformation(ResourceStrings.ResolveString(548604491),
                        this);
                }
                else
                {
                    var pastedItems = new List<string>();
                    // The first row is skipped when it is a header; it does not count against the
                    // limit. Example: 5 rows, limit 3, header row: indexes 1 to 3 are read, giving
                    // 3 items.
                    for (var rowIndex = !firstRowIsData ? 1 : 0;
                           rowIndex <= Math.Min(dataset.Length - 1, limit - (firstRowIsData ? 1 : 0));
                           rowIndex++)
                    {
                        // Only column 0 of each row is read; empty cells become empty strings, so
                        // a row keeps its place in the list.
                        var cell = dataset.RefCell(0, rowIndex);
                        if (!cell.IsEmpty)
                        {
                            pastedItems.Add(cell.ToString());
                        }
                        else
                        {
                            pastedItems.Add(string.Empty);
                        }
                    }

                    Mouse.OverrideCursor = null;

                    if (overwriteList)
                    {
                        if (!firstRowIsData)
                        {
                            // In replace mode, the header row's first cell becomes the method's
                            // return value.
                            var headerCell =
                                dataset.RefCell(0, 0);
                            var headerText = !headerCell.IsEmpty
                                ? headerCell.ToString()
                                : string.Empty;
                            header = headerText;
                        }

                        // A new collection is built instead of clearing the old one, so `SetItems`
                        // moves the change handler across to it.
                        var newItems = new StringCollection();
                        newItems.AddRange(pastedItems.Take(limit));
                        SetItems(newItems);
                        UpdateAddButtonState();
                        OnItemRemoved(EventArgs.Empty);

                        // This compares the total row count, which includes any header row,
                        // against the limit.
                        if (dataset.Length > limit)
                        {
                            MessageDialogs.ShowInformation(ResourceStrings.ResolveString(548604519) + limit +
                                                           ResourceStrings.ResolveString(548604470), this);
                        }
                    }
                    else
                    {
                        // A copy of the current list is extended and then installed through
                        // `SetItems`. Callers still holding the earlier collection from `GetItems`
                        // will not see the merged items.
                        var mergedItems = GetItems().Clone();

                        // Example: 8 existing items, a limit of 10 and 5 pasted values give an
                        // `addCount` of 10 - 8 = 2.
                        var addCount = pastedItems.Count;
                        if (mergedItems.Count + pastedItems.Count > limit)
                        {
                            addCount = limit - mergedItems.Count;
                        }

                        // Zero or less means the list is already at or over the limit, so nothing
                        // is added.
                        if (addCount <= 0)
                        {
                            MessageDialogs.ShowError(ResourceStrings.ResolveString(548604385) + limit +
                                                     ResourceStrings.ResolveString(548617795),
                                this);
                        }
                        else
                        {
                            for (var itemIndex = 0; itemIndex <= addCount - 1; itemIndex++)
                            {
                                mergedItems.Add(pastedItems[itemIndex]);
                            }

                            SetItems(mergedItems);
                            UpdateAddButtonState();
                            OnItemRemoved(EventArgs.Empty);

                            // A message is shown when fewer values were added than there were data
                            // rows, for example 2 added out of 5.
                            if (addCount != dataset.Length - (!firstRowIsData ? 1 : 0))
                            {
                                var verb =
                                    addCount == 1
                                        ? ResourceStrings.ResolveString(548604275)
                                        : ResourceStrings.ResolveString(548604286);
                                MessageDialogs.ShowInformation(ResourceStrings.ResolveString(548604519) +
                                                               ContractsUtil.QuantityString(addCount,
                                                                   ResourceStrings.ResolveString(548604265)) +
                                                               ResourceStrings.ResolveString(548604189) + verb +
                                                               ResourceStrings.ResolveString(548604181) + limit +
                                                               ResourceStrings.ResolveString(548604159), this);
                            }
                        }
                    }
                }
                return header;
            }
            catch (Exception e)
            {
                // Restores the cursor and closes the blocking dialog if it is still open, then
                // reports the exception message.
                Mouse.OverrideCursor = null;
                if (blockingDialogOpen)
                {
                    DialogLauncher.OnDialogClosed();
                }
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548604150) + e.Message,
                    this);
                return string.Empty;
            }
        }

        public bool HasItemsToCopy()
        {
            return !CollectionUtil.IsListNullOrEmpty(items);
        }

        public bool ClipboardHasText()
        {
            return WpfUtil.ClipboardContainsText();
        }

        /// <summary>
        /// The static parser flag is read on the worker thread inside the background parsing task.
        /// </summary>
        public static bool GetUseLegacyClipboardParser()
        {
            return useLegacyClipboardParser;
        }

        public static void SetUseLegacyClipboardParser(bool value)
        {
            useLegacyClipboardParser = value;
        }

        // Handlers for the items changed notification
        private EventHandler itemsChanged;

        private EventHandler itemFocusLost;

        private EventHandler itemRemoved;

        private EventHandler clipboardUpdated;

        /// <summary>
        /// Each add and remove reads the current delegate, builds the combined one, and swaps it in
        /// only if the field has not changed in the meantime. If another thread changed it first,
        /// the loop retries with the newly observed value, so no handler change is lost.
        /// </summary>
        public event EventHandler ItemFocusLost
        {
            add
            {
                EventHandler expected,
                    observed = itemFocusLost;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Combine(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref itemFocusLost, combined, expected);
                } while (observed != expected);
            }
            remove
            {
                EventHandler expected,
                    observed = itemFocusLost;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Remove(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref itemFocusLost, combined, expected);
                } while (observed != expected);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap loop as the event accessors, exposed as methods rather
        /// than as an event.
        /// </summary>
        public void AddItemsChangedHandler(EventHandler handler)
        {
            var observed = itemsChanged;
            EventHandler expected;
            do
            {
                expected = observed;
                var combined = (EventHandler)Delegate.Combine(expected, handler);
                observed = Interlocked
                    .CompareExchange(ref itemsChanged, combined, expected);
            } while (observed != expected);
        }

        /// <summary>
        /// Removes the handler with the same retry loop. Removing a handler that was never added
        /// leaves the field unchanged.
        /// </summary>
        public void RemoveItemsChangedHandler(EventHandler handler)
        {
            var observed = itemsChanged;
            EventHandler expected;
            do
            {
                expected = observed;
                var combined = (EventHandler)Delegate.Remove(expected, handler);
                observed = Interlocked
                    .CompareExchange(ref itemsChanged, combined, expected);
            } while (observed != expected);
        }

        /// <summary>
        /// Raised after removals, and also after adds, pastes and clears.
        /// </summary>
        public event EventHandler ItemRemoved
        {
            add
            {
                EventHandler expected,
                    observed = itemRemoved;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Combine(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref itemRemoved, combined, expected);
                } while (observed != expected);
            }
            remove
            {
                EventHandler expected,
                    observed = itemRemoved;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Remove(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref itemRemoved, combined, expected);
                } while (observed != expected);
            }
        }

        /// <summary>
        /// Raised whenever the shared clipboard monitor reports a change while this control is
        /// loaded.
        /// </summary>
        public event EventHandler ClipboardUpdated
        {
            add
            {
                EventHandler expected,
                    observed = clipboardUpdated;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Combine(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref clipboardUpdated, combined, expected);
                } while (observed != expected);
            }
            remove
            {
                EventHandler expected,
                    observed = clipboardUpdated;
                do
                {
                    expected = observed;
                    var combined =
                        (EventHandler)Delegate.Remove(expected, value);
                    observed =
                        Interlocked
                            .CompareExchange(ref clipboardUpdated, combined, expected);
                } while (observed != expected);
            }
        }

        /// <summary>
        /// Each raiser reads its delegate field once through the null-conditional call, so a
        /// handler removed at the same moment cannot cause a call on null.
        /// </summary>
        protected void OnItemsChanged(EventArgs e)
        {
            itemsChanged?.Invoke(this, e);
        }

        protected void OnItemFocusLost(EventArgs e)
        {
            itemFocusLost?.Invoke(this, e);
        }

        protected void OnItemRemoved(EventArgs e)
        {
            itemRemoved?.Invoke(this, e);
        }

        protected void OnClipboardUpdated(EventArgs e)
        {
            clipboardUpdated?.Invoke(this, e);
        }
    }
}
