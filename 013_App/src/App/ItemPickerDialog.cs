/*
 * Shows a modal list from which the user picks one item, with a search box that narrows the list
 * as the user types. The static PickItem method creates the dialog and passes in the items, the
 * current selection and an optional display property. It returns the chosen item through its ref
 * argument only when the dialog closes with OK. On load and on each search change, RefreshItems
 * rebuilds the list through FilterItems and restores a selection. Accepting with OK or a
 * double-click stores the list's item and index and closes the dialog with a true result.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App;

internal sealed partial class ItemPickerDialog : DialogWindow {
  private IEnumerable items = null;
  private object selectedItem = null;
  /// <summary>
  /// Starts at 0, so with no selected item RefreshItems selects the first row, because only -1
  /// leaves the list unselected.
  /// </summary>
  private int selectedIndex;
  private string displayMemberPath = string.Empty;

  public ItemPickerDialog() => this.InitializeComponent();

  public IEnumerable GetItems() => this.items;

  public void SetItems(IEnumerable value) => this.items = value;

  public object GetSelectedItem() => this.selectedItem;

  public void SetSelectedItem(object value) => this.selectedItem = value;

  public int GetSelectedIndex() => this.selectedIndex;

  public void SetSelectedIndex(int value) => this.selectedIndex = value;

  public string GetDisplayMemberPath() => this.displayMemberPath;

  public void SetDisplayMemberPath(string value) => this.displayMemberPath = value;

  protected override void OnInitialized(EventArgs e) {
    base.OnInitialized(e);
    this.SizeToContent = SizeToContent.Manual;
    this.ResizeMode = ResizeMode.CanResizeWithGrip;
  }

  protected override void OnActivated(EventArgs e) {
    base.OnActivated(e);
    // Puts keyboard focus on the selected row each time the window is activated, so arrow keys
    // start from the current pick.
    WpfUtil.FocusListBoxItem(this.itemList, this.itemList.SelectedItem);
  }

  private void ItemPickerDialog_Loaded(object sender, RoutedEventArgs e) {
    WpfUtil.RemoveWindowMinimizeButton(this);
    WpfUtil.RemoveWindowMaximizeButton(this);
    this.RefreshItems();
  }

  private void RefreshItems() {
    // On a refilter the list's own selection is kept, and on first load, while the list is still
    // empty, the item passed in by the caller is used instead.
    object selected = this.itemList.SelectedItem ?? this.GetSelectedItem();
    this.itemList.ItemsSource = this.FilterItems(this.GetItems(), this.searchBox.Text);
    // The user's pick, else the given item, takes priority over the index. The index is used only
    // when no item is set, and -1 means leave the list unselected.
    if (selected != null)
      this.itemList.SelectedItem = selected;
    else if (this.GetSelectedIndex() != -1)
      this.itemList.SelectedIndex = this.GetSelectedIndex();
    this.UpdateOkButton();
  }

  private IEnumerable FilterItems(IEnumerable items, string filter) {
    // An empty filter returns the source collection itself, not a copy.
    if (string.IsNullOrEmpty(filter))
      return items;
    ArrayList arrayList = new ArrayList();
    // Keeps non-null items whose display property (or ToString when no path is set) contains the
    // filter, ignoring case; e.g. "ab" matches "Table". Items whose display property is null are
    // dropped.
    foreach (object obj1 in items) {
      if (obj1 != null) {
        if (!string.IsNullOrEmpty(this.GetDisplayMemberPath())) {
          object obj2 = ReflectionUtil.GetPropertyValue(obj1, this.GetDisplayMemberPath());
          if (obj2 != null && StringUtil.StringContainsCaseInsensitive(obj2.ToString(), filter))
            arrayList.Add(obj1);
        }
        else if (StringUtil.StringContainsCaseInsensitive(obj1.ToString(), filter))
          arrayList.Add(obj1);
      }
    }
    return arrayList;
  }

  private void SearchBox_TextChanged(
    object sender,
    TextChangedEventArgs e) {
    this.RefreshItems();
  }

  private void ItemList_ItemDoubleClicked(
    object sender,
    ObjectEventArgs e) {
    this.AcceptSelection();
  }

  private void ItemList_SelectionChanged(
    object sender,
    SelectionChangedEventArgs e) {
    this.UpdateOkButton();
  }

  private void OkButton_Click(object sender, RoutedEventArgs e) => this.AcceptSelection();

  /// <summary>
  /// OK is enabled only while a row is selected, and this is rechecked after every refill and
  /// selection change.
  /// </summary>
  private void UpdateOkButton() => WpfUtil.EnableControls(this.itemList.SelectedItem != null, this.okButton);

  private void AcceptSelection() {
    // Double-clicking or pressing OK with nothing selected leaves the dialog open.
    if (this.itemList.SelectedItem == null)
      return;
    this.SetSelectedItem(this.itemList.SelectedItem);
    this.SetSelectedIndex(this.itemList.SelectedIndex);
    this.DialogResult = new bool?(true);
  }

  /// <summary>
  /// Sets the property that both filtering and the list's display use.
  /// </summary>
  public void ApplySearchText(string displayMemberPath) {
    this.SetDisplayMemberPath(displayMemberPath);
    this.itemList.Configure(false, displayMemberPath, null, null, null, null);
  }

  public static bool PickItem(
    IEnumerable items,
    ref object selectedItem,
    string displayMemberPath,
    string title,
    Window owner)
  {
    ItemPickerDialog dialog = new ItemPickerDialog();
    dialog.SetItems(items);
    dialog.SetSelectedItem(selectedItem);
    // Falls back to the application's product name when no title is given.
    dialog.Title = !string.IsNullOrEmpty(title) ? title : AppUtil.GetApplicationProductName(null);
    if (owner != null)
      dialog.Owner = owner;
    if (!string.IsNullOrEmpty(displayMemberPath))
      dialog.ApplySearchText(displayMemberPath);
    bool result = dialog.ShowDialog().Value;
    // On cancel the caller's selectedItem is left unchanged.
    if (result)
      selectedItem = dialog.GetSelectedItem();
    return result;
  }
}
