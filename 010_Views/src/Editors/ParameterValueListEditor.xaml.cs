/*
 * Edits a bindable list of parameter values, each with an optional label, shown as rows in
 * ItemList that carry either a radio button or a check box for selection. SetItems supplies the
 * list, and every other member reads it back through GetItems. UpdateView then enables or disables
 * the toolbar buttons from the item count, MaxItems and the clipboard. Rows are added, removed,
 * sorted, copied as tab-separated text or pasted from the clipboard on a background task. Validate
 * runs a fixed sequence of checks and stops at the first failure, which it reports with a warning.
 */
namespace Editors
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;
  using System.Windows.Input;
  using Morph.Controls;
  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.CSContracts.Localization;
  using Morph.CSContracts.Parameters;
  using Morph.CSContracts.Util;
  using Morph.DataDrivers.Text;
  using Morph.FSContracts;



  /// <summary>
  /// Editor for a list of parameter values with optional descriptions. 
  /// </summary>
  internal sealed partial class ParameterValueListEditor
  {
    /// <summary>
    /// Whether the items are ticked with check boxes instead of chosen with a single radio button.
    /// </summary>
    public bool IsSingleSelection
    {
      get { return _isSingleSelection; }
      set { _isSingleSelection = value; }
    }


    /// <summary>
    /// The maximum number of items that the collection can hold.
    /// </summary>
    public int MaxItems
    {
      get { return _maxItems; }
      set { _maxItems = value; }
    }




    /// <summary>
    /// Despite its name, a true value shows check boxes and allows several ticked items, while
    /// false shows radio buttons and requires one default item.
    /// </summary>
    private bool _isSingleSelection;
    /// <summary>
    /// Upper bound used by UpdateView to disable AddButton and by the paste code to cap how many
    /// rows are taken.
    /// </summary>
    private int _maxItems = 200;


    /// <summary>
    /// Construct the control. 
    /// </summary>
    public ParameterValueListEditor()
    {
      InitializeComponent();
      // Row controls exist only once containers are generated, so this handler is where radio and
      // check box state is synced to the items.
      ItemList.ItemContainerGenerator.StatusChanged += ItemList_ItemContainerGenerator_StatusChanged;
    }


    private void MainControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Subscribes while loaded so the Paste button follows clipboard changes; Unloaded removes
      // the same handler, so the pair must stay matched.
      AppHost.GetClipboardMonitor().ClipboardChanged += ClipboardUtil_ClipboardChanged;
    }


    private void MainControl_Unloaded(object sender, RoutedEventArgs e)
    {
      AppHost.GetClipboardMonitor().ClipboardChanged -= ClipboardUtil_ClipboardChanged;
    }


    private void ClipboardUtil_ClipboardChanged(object sender, EventArgs e)
    {
      UpdateView();
    }


    /// <summary>
    /// Ensure that all data in the items control collection does not have leading or trailing whitespace.
    /// </summary>
    public void TrimEntries()
    {
      // Only non-empty values and labels are trimmed, so null entries are left untouched.
      foreach (ParameterValueListItem item in GetItems())
      {
        if (!string.IsNullOrEmpty(item.Value))
        {
          item.Value = item.Value.Trim();
        }

        if (!string.IsNullOrEmpty(item.Label))
        {
          item.Label = item.Label.Trim();
        }
      }
    }


    /// <summary>
    /// Validate the items of the control and show a warning for the first problem found.
    /// </summary>
    /// <param name="onFailure">A function to run when the control validation fails. Run before the error message is displayed. </param>
    /// <param name="requireSelection">Whether at least one item must be ticked when check boxes are used.</param>
    /// <param name="separator">A separator to ensure is not inside the elements.</param>
    /// <param name="checkDuplicates">Whether duplicated values are reported.</param>
    /// <returns>True if the control data is valid, false otherwise.</returns>
    public bool Validate(Action onFailure, bool requireSelection, TextSeparator separator, bool checkDuplicates)
    {
      // Checks run in a fixed order and each one returns at its first failure, calling onFailure
      // before the warning so the caller can react first.
      if (CollectionUtil.IsListNullOrEmpty(GetItems()))
      {
        if (onFailure != null)
        {
          onFailure();
        }

        AddButton.Focus();

        MessageDialog.ShowWarning(Loc("There are no values defined for this control."), this);

        return false;
      }


      // In check box mode (true) a selection is needed only if requireSelection is set; in radio
      // mode a default item is always needed.
      if (IsSingleSelection)
      {
        if (requireSelection && CollectionUtil.IsListNullOrEmpty(GetSelectedItems()))
        {
          if (onFailure != null)
          {
            onFailure();
          }

          AddButton.Focus();
          MessageDialog.ShowWarning(Loc("A blank option must be selected. "), this);

          return false;
        }
      }
      else
      {
        if (GetSelectedItem() == null)
        {
          if (onFailure != null)
          {
            onFailure();
          }

          AddButton.Focus();
          MessageDialog.ShowWarning(Loc("A default value must be selected."), this);

          return false;
        }

      }


      // Every later check can rely on each Value being non-empty once this loop passes.
      foreach (ParameterValueListItem item in GetItems())
      {
        if (string.IsNullOrEmpty(item.Value))
        {
          if (onFailure != null)
          {
            onFailure();
          }

          ItemsControlHelper.SnapToItem(ItemList, item, Loc("tbxValue"));

          MessageDialog.ShowWarning(Loc("There must be no unspecified values."), this);

          return false;
        }
      }


      // The lambda gives the validator a way to map a value string back to its value text box.
      if (!SeparatorValidator.ValidateControlValues(GetItems().Values, c => FindValueControl(c), Loc("Editing item with unspecified value."), "value", onFailure))
      {
        return false;
      }


      // Same check for labels, using only the non-empty ones and mapping each back to its label
      // text box.
      if (!SeparatorValidator.ValidateControlValues(GetItems().NonEmptyLabels, c => FindLabelControl(c), Loc("Editing item with unspecified error message."), "Label", onFailure))
      {
        return false;
      }


      // A string used both as a value and as a label is rejected; for example, values {a, b} and
      // labels {b} give {b}, and the first label text box holding "b" gets focus.
      IEnumerable<string> inValueAndLabel = GetItems().Values.Intersect(GetItems().NonEmptyLabels);

      if (!CollectionUtil.IsEnumerableNullOrEmpty(inValueAndLabel))
      {
        if (onFailure != null)
        {
          onFailure();
        }

        FindLabelControl(inValueAndLabel.First())?.Focus();

        // The inner Format turns the escaped "{{{0}}}" and "{{{1}}}" into "{0}" and "{1}", so the
        // localized text becomes an ordinary template that the outer Format fills.
        MessageDialog.ShowWarning(string.Format(string.Format(Loc("{{{0}}} both valid and erroneous: {{{1}}}."), 0, 1), inValueAndLabel.Count() == 1 ? Loc("This error message value is defined as") : Loc("Error message values are defined as"), StringUtil.FormatStrings(inValueAndLabel, ", ")), this);

        return false;
      }


      if (separator != null)
      {
        // The separator's text form is what is searched for in each value and label.
        string s = separator.ToString();

        foreach (ParameterValueListItem item in GetItems())
        {
          // A value match is reported before the label of the same item is checked, and focus
          // moves to the text box that holds it.
          if (item.Value.Contains(s))
          {
            if (onFailure != null)
            {
              onFailure();
            }

            ItemsControlHelper.SnapToItem(ItemList, item, Loc("tbxValue"));

            MessageDialog.ShowWarning(string.Format(Loc("One of the values contains a {0} separator symbol."), EnumUtil.GetEnumDescription(separator.SeparatorType).ToLower()), this);

            return false;
          }

          else if (item.Label.Contains(s))
          {
            if (onFailure != null)
            {
              onFailure();
            }

            ItemsControlHelper.SnapToItem(ItemList, item, Loc("tbxLabel"));

            MessageDialog.ShowWarning(string.Format(Loc("One of the descriptions contains a {0} separator symbol."), EnumUtil.GetEnumDescription(separator.SeparatorType).ToLower()), this);

            return false;
          }
        }
      }


      if (checkDuplicates)
      {
        // Cells are grouped by their own equality; for cells [A, B, A] the group A has two
        // members, so dupes is [A]. The query is lazy and runs again on each Any, First and Count.
        IEnumerable<Cell> dupes = 
          GetItems()
          .GetCells()
          .GroupBy(c => c)
          .Where(g => g.Count() > 1)
          .Select(g => g.First());


        if (dupes.Any())
        {
          if (onFailure != null)
          {
            onFailure();
          }

          // Focuses the first item whose cell equals the first duplicate, when such an item is
          // found.
          ParameterValueListItem item = GetItems().GetFirstItemByCellValue(dupes.First());

          if (item != null)
          {
            ItemsControlHelper.SnapToItem(ItemList, item, Loc("tbxValue"));
          }

          MessageDialog.ShowWarning(string.Format(string.Format(Loc("There {{{0}}}: {{{1}}}."), 0, 1), dupes.Count() == 1 ? Loc("is a duplicated value") : Loc("are duplicated values"), StringUtil.FormatStrings(dupes.Select(x => x.ToString()), ", ")), this);

          return false;
        }
      }

      return true;
    }


    /// <summary>
    /// The collection of values being edited.
    /// </summary>
    public ParameterValueList GetItems()
    {
      // Casts the ItemsSource that SetItems assigned; the list itself is what gets edited, not a
      // copy.
      return (ParameterValueList)ItemList.ItemsSource;
    }


    /// <summary>
    /// Set the collection of values being edited.
    /// </summary>
    /// <param name="l">The list of values.</param>
    public void SetItems(ParameterValueList l)
    {
      ItemList.ItemsSource = l;
      // Refreshes button and empty-message state for the new list.
      UpdateView();
    }


    /// <summary>
    /// Get the first selected item.
    /// </summary>
    /// <returns>The item selected or null.</returns>
    public ParameterValueListItem GetSelectedItem()
    {
      // In check box mode several items may be selected; this returns only the first.
      return GetItems().FirstOrDefault(x => x.IsSelected);
    }


    /// <summary>
    /// Select a single item and deselect all others.
    /// </summary>
    public void SelectItem(ParameterValueListItem sel)
    {
      // Clearing every item first leaves at most one item selected; passing null deselects all.
      foreach (ParameterValueListItem mod in GetItems())
      {
        mod.IsSelected = false;
      }


      if (sel != null)
      {
        sel.IsSelected = true;
      }
    }

    /// <summary>
    /// Get selected values for a multiple select items control.
    /// </summary>
    public List<ParameterValueListItem> GetSelectedItems()
    {
      return (from item in GetItems() where item.IsSelected select item).ToList();
    }


    /// <summary>
    /// Set values for a multiple select items control.
    /// </summary>
    public void SetSelectedItems(List<ParameterValueListItem> sel)
    {
      // Membership is tested with the comparer rather than by reference, so equal items from
      // another list still match.
      ParameterValueListItemComparer comp = new ParameterValueListItemComparer();

      foreach (ParameterValueListItem item in GetItems())
      {
        item.IsSelected = sel.Contains(item, comp);
      }
    }


    private void UpdateView()
    {
      // For example, with MaxItems 200 and 200 items, Add is disabled, while Copy, Export and Sort
      // stay enabled.
      WpfUtil.SetVisibility(GetItems().Count == 0, EmptyMessage);
      WpfUtil.SetVisibility(GetItems().Count > 0, ItemList);
      WpfUtil.EnableControls(GetItems().Count < MaxItems, AddButton);
      WpfUtil.EnableControls(GetItems().Count > 0, CopyButton, ExportButton);
      // Paste depends on the clipboard rather than the list, which is why clipboard change events
      // also call this method.
      WpfUtil.EnableControls(WpfUtil.ClipboardContainsText(), PasteButton);
      WpfUtil.EnableControls(GetItems().Count > 1, SortButton);
    }


    private TextBoxEx FindValueControl(string searchValue)
    {
      // Finds the first item with this value and then its text box; returns null if no item
      // matches or no container exists.
      ParameterValueListItem item = GetItems().FirstOrDefault(f => f.Value == searchValue);

      if (item != null)
      {
        return WpfUtil.FindItemControl<TextBoxEx>(ItemList, item, "tbxValue", false);
      }

      return null;
    }


    private TextBoxEx FindLabelControl(string searchLabel)
    {
      // Same lookup as FindValueControl, matching on Label and returning the row's label text box.
      ParameterValueListItem item = GetItems().FirstOrDefault(f => f.Label == searchLabel);

      if (item != null)
      {
        return WpfUtil.FindItemControl<TextBoxEx>(ItemList, item, "tbxLabel", false);
      }

      return null;
    }


    private void ItemList_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      if (ItemList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
      {
        // Each row shows only the control for the current mode, and that control is set from the
        // item's IsSelected.
        foreach (ParameterValueListItem item in ItemList.Items)
        {
          RadioButton rvValue = WpfUtil.FindItemControl<RadioButton>(ItemList, item, "rvValue", true);

          if (rvValue != null)
          {
            WpfUtil.SetVisibility(!IsSingleSelection, rvValue);
            rvValue.IsChecked = item.IsSelected;
          }

          AsyncRunCheckBox chkValue = WpfUtil.FindItemControl<AsyncRunCheckBox>(ItemList, item, "chkValue", false);

          if (chkValue != null)
          {
            WpfUtil.SetVisibility(IsSingleSelection, chkValue);
            chkValue.IsChecked = item.IsSelected;
          }
        }
      }
    }


    private void ItemList_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (!CollectionUtil.IsListNullOrEmpty(GetItems()))
      {
        // Copies the width of column 1 of the first row's grid to LabelColumn, so the label header
        // lines up with the rows.
        Grid grdItem = WpfUtil.FindItemControl<Grid>(ItemList, 0, "grdItem", true);

        if (grdItem != null)
        {
          LabelColumn.Width = new GridLength(grdItem.ColumnDefinitions[1].ActualWidth);
        }
      }
    }


    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
      if (GetSelectedItem() != null)
      {
        // Scrolls to the first selected item only; nothing happens when no item is selected.
        WpfUtil.ScrollToItem(ItemList, GetSelectedItem());
      }
    }


    private void btnSort_Click(object sender, RoutedEventArgs e)
    {
      // Sorts the bound list in place through the shared sorter, owned by this control's window.
      ListSorter<ParameterValueListItem>.Sort(GetItems(), "Default Values", null, Loc("Default Values Sort Operation"), null, null, Window.GetWindow(this));
    }


    private void rvValue_Click(object sender, RoutedEventArgs e)
    {
      // Each row button's Tag holds its item; SelectItem clears the other items, giving radio
      // behaviour across rows.
      ParameterValueListItem item = (ParameterValueListItem)((RadioButton)sender).Tag;
      SelectItem(item);
    }


    private void chkValue_Click(object sender, RoutedEventArgs e)
    {
      // A check box changes only its own item, so several items can stay selected.
      AsyncRunCheckBox rv = (AsyncRunCheckBox)sender;
      ((ParameterValueListItem)rv.Tag).IsSelected = rv.IsChecked.Value;
    }


    private void tbxValueOrDescription_LostFocus(object sender, RoutedEventArgs e)
    {
      TextBoxEx tb = (TextBoxEx)sender;
      // Trims as focus leaves, so values and labels normally reach Validate without surrounding
      // spaces.
      tb.Text = tb.Text.Trim();
    }


    private void btnItemRemove_Click(object sender, RoutedEventArgs e)
    {
      // The Tag holds the row's item, which is removed from the bound list before UpdateView
      // refreshes button state.
      ParameterValueListItem item = (ParameterValueListItem)((ImageButton)sender).Tag;
      GetItems().Remove(item);
      UpdateView();
    }


    private void btnAddItem_Click(object sender, RoutedEventArgs e)
    {
      // The flag is true only in radio mode when the list is empty, i.e. for the first item added
      // there.
      ParameterValueListItem valueItem = new ParameterValueListItem(!IsSingleSelection ? GetItems().Count == 0 : false);
      GetItems().Add(valueItem);

      WpfUtil.ScrollToItem(ItemList, valueItem);
      // Scrolls first so the row's container exists before focus moves to its value text box.
      ItemsControlHelper.SnapToItem(ItemList, valueItem, "tbxValue");

      UpdateView();
    }


    private void btnPaste_Click(object sender, RoutedEventArgs e)
    {
      DoPasteAsync();
    }


    private void btnClear_Click(object sender, RoutedEventArgs e)
    {
      DoClearClick();
    }


    private void DoClearClick()
    {
      if (MessageDialog.ShowWarningQuery(Loc("Clear all collection items?"), this))
      {
        GetItems().Clear();
        UpdateView();
      }
    }


    private void btnCopy_Click(object sender, RoutedEventArgs e)
    {
      ParameterValueList values = GetItems();


      if (!CollectionUtil.IsListNullOrEmpty(values))
      {
        StringBuilder sb = new StringBuilder();

        // Writes one line per item as value, then a tab and the label if it is not blank, with no
        // newline after the last line; items (a, "x") and (b, "") give "a\tx", a newline, then
        // "b".
        for (int i = 0; i <= values.Count - 1; i++)
        {
          sb.Append(values[i].Value);

          if (!string.IsNullOrWhiteSpace(values[i].Label))
          {
            sb.Append('\t');
            sb.Append(values[i].Label);
          }

          if (i < values.Count - 1)
          {
            sb.AppendLine();
          }
        }

        ClipboardHelper.SetText(sb.ToString());
      }
    }


    private async void DoPasteAsync()
    {
      try
      {
        // Passed by ref, so the dialog can change it; when it ends up false the first row is
        // skipped below.
        bool containsHeader = true;

        DecimalSeparator decimalSeparator = AppHost.GetSettings().Preferences.GetDecimalSeparator();


        // Nothing happens unless the dialog returns true; it also supplies the separators and the
        // replace-or-append choice.
        if (NumberFormatHelpers.ShowNumberFormatDialog(ref decimalSeparator, out ThousandSeparator thousandSeparator, ref containsHeader, out bool replaceIfExists, AppHost.GetClipboardMonitor(), Window.GetWindow(this)))
        {
          string clipboard = Clipboard.GetText();

          if (!string.IsNullOrEmpty(clipboard))
          {
            Mouse.OverrideCursor = Cursors.Wait;
            BusyIndicator.IncrementBusyCount(Loc("Pasting your clipboard items.            "), null, null, 500);

            // Parsing runs on a worker thread; ConfigureAwait(true) resumes on the UI thread,
            // which the code after it needs to touch controls and the list.
            Dataset dataset = await Task.Run(() => ClipboardTextImportDriver.ParseDataset(clipboard, true, new TextSeparator(TextSeparatorType.TabDelimited), decimalSeparator, thousandSeparator)).ConfigureAwait(true);

            BusyIndicator.ClearBusyCount();

            // A single row counts as empty when it would be skipped as the first row.
            if ((dataset.IsEmpty || ((dataset.Length == 1) && !containsHeader)))
            {
              Mouse.OverrideCursor = null;
              MessageDialog.ShowInformation(Loc("Your clipboard is empty."), this);
            }
            else
            {
              List<ParameterValueListItem> values = new List<ParameterValueListItem>();

              // At most MaxItems rows are read; the dataset's first cell index gives the value,
              // and the second, when the dataset is wider than one, gives the description.
              for (int i = containsHeader ? 0 : 1; i <= Math.Min(dataset.Length, MaxItems) - 1; i++)
              {
                string value = string.Empty;
                Cell cellvalue = dataset.RefCell(0, i);

                if (!cellvalue.IsEmpty)
                {
                  value = cellvalue.ToString();
                }

                string description = string.Empty;

                if (dataset.Width > 1)
                {
                  Cell celldescription = dataset.RefCell(1, i);

                  if (!celldescription.IsEmpty)
                  {
                    description = celldescription.ToString();
                  }
                }

                values.Add(new ParameterValueListItem(value, description, false));
              }

              Mouse.OverrideCursor = null;

              // Replace clears the list first; the trim message appears when the dataset had more
              // rows than MaxItems.
              if (replaceIfExists)
              {
                GetItems().Clear();
                GetItems().AddRange(values.Take(MaxItems));
                UpdateView();

                if (dataset.Length > MaxItems)
                {
                  MessageDialog.ShowInformation(string.Format(Loc("Your collection was trimmed to {0} items."), MaxItems), this);
                }
              }

              else
              {
                // Append fills only the room left; for example, with 195 items, 10 new values and
                // MaxItems 200, insertItems is 5.
                int insertItems = values.Count;

                if (GetItems().Count + values.Count > MaxItems)
                {
                  insertItems = MaxItems - GetItems().Count;
                }

                if (insertItems <= 0)
                {
                  MessageDialog.ShowWarning(string.Format(Loc("Your collection is full and contains {0} values."), MaxItems), this);
                }

                else
                {
                  for (int i = 0; i <= insertItems - 1; i++)
                  {
                    GetItems().Add(values[i]);
                  }

                  UpdateView();

                  // some items could not be inserted, as the collection could not hold them all.
                  if (insertItems != dataset.Length - (containsHeader ? 0 : 1))
                  {
                    string maxMsg = insertItems == 1 ? Loc("value") : "values";
                    MessageDialog.ShowInformation(string.Format("{0} {1} inserted since the collection is limited to {2} values.", ContractsUtil.QuantityString(insertItems, "value"), maxMsg, MaxItems), this);
                  }
                }
              }


              // In radio mode the first item becomes the default when none is selected, which
              // Validate requires.
              if (!IsSingleSelection && GetSelectedItem() == null && GetItems().Count > 0)
              {
                SelectItem(GetItems()[0]);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Resets the busy indicator and cursor that may still be set when the exception was
        // thrown, then logs and reports it.
        BusyIndicator.ClearBusyCount();
        Mouse.OverrideCursor = null;
        ErrorLogger.LogError(ex, Loc("Paste clipboard values"));
        MessageDialog.ShowWarning(string.Format(Loc("Unable to paste from the clipboard. {0}"), ex.Message), this);
      }
    }


    private string Loc(string text)
    {
      // Localizes the text with this control as the context.
      return Localizer.Localize(this, text);
    }



  }
}
