namespace App.Views
{
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for ItemListDialog.xaml
    /// </summary>
    internal sealed partial class ItemListDialog : DialogWindowBase
    {
        /// <summary>
        /// The initial query.
        /// </summary>
        private String filterText = String.Empty;

        /// <summary>
        /// The all items
        /// </summary>
        private List<ActionItem> allItems;

        /// <summary>
        /// The matched
        /// </summary>
        private ObservableCollection<ActionItem> matchedItems;

        /// <summary>
        /// The callback invoked after an item was deleted.
        /// </summary>
        private Action changedCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemListDialog" /> class.
        /// </summary>
        public ItemListDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the filter text.
        /// </summary>
        /// <returns></returns>
        public String GetFilterText()
        {
            return filterText;
        }

        /// <summary>
        /// Sets the filter text.
        /// </summary>
        /// <param name="e">The filter text.</param>
        private void SetFilterText(String e)
        {
            filterText = e;
        }

        /// <summary>
        /// Gets the changed callback.
        /// </summary>
        /// <returns></returns>
        public Action GetChangedCallback()
        {
            return changedCallback;
        }

        /// <summary>
        /// Sets the changed callback.
        /// </summary>
        /// <param name="e">The callback.</param>
        private void SetChangedCallback(Action e)
        {
            changedCallback = e;
        }

        /// <summary>
        /// Performs custom initialization.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnInitialized(
            EventArgs e)
        {
            base.OnInitialized(e);

            // Applied after base initialization, this makes the window keep its XAML size and stay
            // resizable through the grip.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Handles the Loaded event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Window_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Items load in Loaded rather than in the constructor because Show sets the filter
            // text after construction but before ShowDialog.
            LoadItems();
        }

        /// <summary>
        /// Loads the items and applies the initial filter.
        /// </summary>
        private void LoadItems()
        {
            allItems = AppContext2.buk().ActionCatalog.hdp();

            if (!String.IsNullOrEmpty(GetFilterText()))
            {
                // Setting the text raises TextChanged, which calls ApplyFilter, so this branch
                // needs no explicit filter call.
                searchBox.Text = GetFilterText();
            }
            else
            {
                // An empty filter would not change the empty search box, so no TextChanged fires;
                // the list must be filled here.
                ApplyFilter(String.Empty);
            }
        }

        /// <summary>
        /// Determines whether there are any items.
        /// </summary>
        /// <returns></returns>
        private Boolean HasItems()
        {
            return !CollectionUtil.IsListNullOrEmpty(allItems);
        }

        /// <summary>
        /// Determines whether there are any matched items.
        /// </summary>
        /// <returns></returns>
        private Boolean HasMatches()
        {
            return !CollectionUtil.IsListNullOrEmpty(matchedItems);
        }

        /// <summary>
        /// Determines whether a search text was entered.
        /// </summary>
        /// <returns></returns>
        private Boolean HasFilterText()
        {
            return !String.IsNullOrEmpty(searchBox.Text);
        }

        /// <summary>
        /// Updates the visibility of the controls.
        /// </summary>
        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(HasItems(), itemsList, headerText, searchBox);

            // All three elements in the last grid row overlap. This message only appears when
            // items exist but none pass the filter, which keeps it apart from the no-items text.
            WpfUtil.SetVisibility(HasItems() && !HasMatches(), noMatchText);

            WpfUtil.SetVisibility(!HasItems(), noItemsText);
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the windows control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void Window_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            // Escape clears the search, and the resulting TextChanged shows the full list again.
            if (e.Key == Key.Escape)
            {
                searchBox.Text = String.Empty;
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the textbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TextChangedEventArgs" /> instance containing the event data.</param>
        private void SearchBox_TextChanged(
            object sender,
            TextChangedEventArgs e)
        {
            var graph2 = searchBox.Text;

            ApplyFilter(graph2);
        }

        /// <summary>
        /// Filters the items by the specified text.
        /// </summary>
        /// <param name="e">The search text.</param>
        private void ApplyFilter(String e)
        {
            matchedItems = new ObservableCollection<ActionItem>();

            // This checks the search box, not the parameter. The two are equal when called from
            // TextChanged, and on first load both are empty.
            if (HasFilterText())
            {
                foreach (var settingsSetting in allItems)
                {
                    if (ActionSearchPanel.MatchesSearch(settingsSetting, e))
                    {
                        matchedItems.Add(settingsSetting);
                    }
                }
            }
            else
            {
                // Without search text, every item is shown in a new collection. Deletions
                // therefore have to be applied to this collection and to allItems separately.
                matchedItems = new ObservableCollection<ActionItem>(allItems);
            }

            itemsList.ItemsSource = matchedItems;

            UpdateVisibility();
        }

        /// <summary>
        /// Handles the Click event of the DeleteButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void DeleteButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Each button's Tag is bound to the item of its row, so the cast yields the item to
            // delete.
            var graph2 = (ActionItem) ((Morph.Controls.ImageButton) sender).Tag;

            // The item is removed from both lists because matchedItems is a separate collection.
            // Removing it from the observable one updates the visible list without filtering
            // again.
            allItems.Remove(graph2);
            matchedItems.Remove(graph2);

            // Visibility is updated right away, so deleting the last match shows the no-match
            // message and deleting the last item shows the no-items message.
            UpdateVisibility();

            AppContext2.buk().ActionCatalog.hdm(graph2.chr());

            AppContext2.bvq();

            // The callback is optional and runs after every deletion while the dialog stays open.
            GetChangedCallback()?.Invoke();
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="settings">The initial search text.</param>
        /// <param name="close">The callback invoked after an item was deleted.</param>
        /// <param name="owner">The owner window.</param>
        public static void Show(
            String settings,
            Action close,
            Window owner)
        {
            var settingsWindow = new ItemListDialog();

            settingsWindow .SetFilterText(settings);
            settingsWindow.SetChangedCallback(close);

            settingsWindow.Owner = owner;
            // Blocks until the dialog closes. Deletions have already been saved and reported by
            // then.
            settingsWindow.ShowDialog();
        }
    }
}
