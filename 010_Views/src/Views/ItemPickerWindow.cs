/*
 * A modal dialog that awaits a caller-supplied loader for its items, lets the user narrow them
 * with a case-insensitive text search, and confirms one item. ShowPicker configures a new window
 * with the loader, close callback, preselected object, display path, title and loading text, shows
 * it modally, and writes the chosen object back through its ref argument only when the result is
 * true. On load, the window swaps its loading indicator for either the list or an error panel,
 * then filters the items, restores the earlier selection and enables OK only while an item is
 * selected. Activating an item or clicking OK stores the selection and closes the window with
 * DialogResult true.
 */
namespace Views {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using Morph.Wpf.Common.Utils;
    using WpfUtil = Morph.CSContracts.Util.WpfUtil;

    /// <summary>
    /// Dialog that loads items asynchronously and lets the user pick one.
    /// </summary>
    internal sealed partial class ItemPickerWindow : DialogWindowBase {

        /// <summary>
        /// The loader returns the items paired with an exception; a non-null exception means
        /// loading failed, and the items are then ignored.
        /// </summary>
        private Func<Task<Tuple<IEnumerable, Exception>>> _itemsLoader;
        /// <summary>
        /// Invoked as soon as the window starts closing, whatever the dialog result.
        /// </summary>
        private Action _onClose;
        private object _selectedObject;
        /// <summary>
        /// Used to restore the selection only when no selected object is set; the value -1 turns
        /// this fallback off.
        /// </summary>
        private int _selectedIndex;
        private IEnumerable _items;
        /// <summary>
        /// Property path read from each item for both matching and display; when it is empty, items
        /// are matched by ToString.
        /// </summary>
        private string _displayPath = string.Empty;

        public ItemPickerWindow() {
            InitializeComponent();
        }

        public Func<Task<Tuple<IEnumerable, Exception>>> GetItemsLoader() {
            return _itemsLoader;
        }

        private void SetItemsLoader(Func<Task<Tuple<IEnumerable, Exception>>> value) {
            _itemsLoader = value;
        }

        public Action GetOnClose() {
            return _onClose;
        }

        private void SetOnClose(Action value) {
            _onClose = value;
        }

        public object GetSelectedObject() {
            return _selectedObject;
        }

        public void SetSelectedObject(object value) {
            _selectedObject = value;
        }

        public int GetSelectedIndex() {
            return _selectedIndex;
        }

        public void SetSelectedIndex(int value) {
            _selectedIndex = value;
        }

        public string GetDisplayPath() {
            return _displayPath;
        }

        public void SetDisplayPath(string value) {
            _displayPath = value;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Manual sizing together with a resize grip lets the user resize the dialog freely
            // instead of it fitting its content.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e) {
            GetOnClose()?.Invoke();
            base.OnClosing(e);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e) {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // Filtering has to wait for loading, because _items stays null until this await
            // completes; search edits made before then only refresh the OK button.
            _items = await FetchItemsAsync();
            SearchBox.Focus();
            ApplyFilter();
            if (ItemList.SelectedItem != null) {
                // Moves keyboard focus to the restored selection.
                WpfUtil.FocusListBoxItem(ItemList, ItemList.SelectedItem);
            }
        }

        private async Task<IEnumerable> FetchItemsAsync() {
            WpfUtil.SetVisibility(true, new UIElement[] { LoadingIndicator });
            WpfUtil.SetVisibility(false, new UIElement[] { ContentGrid, ErrorPanel });
            // While this await runs, only the loading indicator is visible.
            Tuple<IEnumerable, Exception> result = await GetItemsLoader()?.Invoke();
            WpfUtil.SetVisibility(false, new UIElement[] { LoadingIndicator });
            // Only a null exception counts as success; on failure the error panel shows the
            // exception and null is returned, so the list stays empty.
            if (result.Item2 == null) {
                WpfUtil.SetVisibility(true, new UIElement[] { ContentGrid });
                return result.Item1;
            }
            WpfUtil.SetVisibility(true, new UIElement[] { ErrorPanel });
            ErrorPanel.ShowError(result.Item2, null, string.Empty);
            return null;
        }

        private void ApplyFilter() {
            if (_items != null) {
                // The filter is recomputed from the full loaded set on every search change, so
                // clearing the text brings back all items.
                ItemList.ItemsSource = FilterItems(_items, SearchBox.Text);
                // The stored object takes priority over the stored index, so a previously accepted
                // selection is reapplied after each filter.
                if (GetSelectedObject() != null) {
                    ItemList.SelectedItem = GetSelectedObject();
                } else if (GetSelectedIndex() != -1) {
                    ItemList.SelectedIndex = GetSelectedIndex();
                }
            }
            UpdateOkButton();
        }

        private IEnumerable FilterItems(IEnumerable items, string searchText) {
            if (string.IsNullOrEmpty(SearchBox.Text)) {
                return items;
            }
            ArrayList filtered = new ArrayList();
            // Null items never match. With display path "Name" and search text "ab", an item whose
            // Name is "TAB" is kept, while an item whose Name is null is dropped.
            foreach (object item in items) {
                if (item != null) {
                    if (!string.IsNullOrEmpty(GetDisplayPath())) {
                        object value = ReflectionUtil.GetPropertyValue(item, GetDisplayPath());
                        if (value != null && StringUtil.StringContainsCaseInsensitive(value.ToString(), searchText)) {
                            filtered.Add(item);
                        }
                    } else if (StringUtil.StringContainsCaseInsensitive(item.ToString(), searchText)) {
                        filtered.Add(item);
                    }
                }
            }
            return filtered;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) {
            ApplyFilter();
        }

        private void ItemList_ItemActivated(object sender, ObjectEventArgs e) {
            AcceptSelection();
        }

        private void ItemList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateOkButton();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            AcceptSelection();
        }

        private void UpdateOkButton() {
            WpfUtil.EnableControls(ItemList.SelectedItem != null, new UIElement[] { OkButton });
        }

        private void AcceptSelection() {
            if (ItemList.SelectedItem != null) {
                SetSelectedObject(ItemList.SelectedItem);
                SetSelectedIndex(ItemList.SelectedIndex);
                // Setting DialogResult closes the modal window, which runs OnClosing and therefore
                // the close callback.
                DialogResult = true;
            }
        }

        private void ApplyDisplayPath(string displayPath) {
            SetDisplayPath(displayPath);
            // Also configures the list to display items by the same path that filtering uses.
            ItemList.Configure(false, displayPath, null, null, null, null);
        }

        private void SetLoadingText(string text) {
            LoadingIndicator.Message = text;
        }

        public static bool ShowPicker(Func<Task<Tuple<IEnumerable, Exception>>> itemsLoader, Action onClose, ref object selectedObject, string displayPath, string title, string loadingText, Window owner) {
            ItemPickerWindow window = new ItemPickerWindow();
            window.SetItemsLoader(itemsLoader);
            window.SetOnClose(onClose);
            window.SetSelectedObject(selectedObject);
            // Falls back to the application's product name when no title is given.
            window.Title = !string.IsNullOrEmpty(title) ? title : AppUtil.GetApplicationProductName(null);
            if (owner != null) {
                window.Owner = owner;
            }
            if (!string.IsNullOrEmpty(displayPath)) {
                window.ApplyDisplayPath(displayPath);
            }
            if (!string.IsNullOrEmpty(loadingText)) {
                window.SetLoadingText(loadingText);
            }
            // ShowDialog blocks until the window closes; on cancel, the ref argument is left
            // unchanged.
            bool result = window.ShowDialog().Value;
            if (result) {
                selectedObject = window.GetSelectedObject();
            }
            return result;
        }
    }
}
