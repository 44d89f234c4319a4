using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Catalog.FieldControls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views {
  /// <summary>Interaction logic for FieldSearchControl.xaml</summary>
  internal sealed partial class FieldSearchControl : UserControl
  {
    private GridHost _catalogDataInfoItem;
    /// <summary>
    /// Searching is allowed by default. If the delegate is set to null, searching is turned off
    /// entirely.
    /// </summary>
    private Func<bool> _restoreFindBar = () => true;

    public FieldSearchControl()
    {
      this.InitializeComponent();
    }

    /// <summary>Gets the grid holding the fields.</summary>
    public GridHost GetItemList() => this._catalogDataInfoItem;

    /// <summary>Sets the grid holding the fields.</summary>
    public void SetItemList(GridHost info)
    {
      this._catalogDataInfoItem = info;
    }

    /// <summary>Gets the delegate telling whether or not searching is allowed.</summary>
    public Func<bool> GetCanSearch() => this._restoreFindBar;

    /// <summary>Sets the delegate telling whether or not searching is allowed.</summary>
    public void SetCanSearch(Func<bool> func) => this._restoreFindBar = func;

    /// <summary>Enables the search button when there is text to search for.</summary>
    public void UpdateSearchButton()
    {
      WpfUtil.EnableControls(!string.IsNullOrEmpty(this.GetSearchText()), this.searchButton);
    }

    #region Event handlers

    private void tbFind_TextChanged(object sender, TextChangedEventArgs e)
    {
      this.UpdateSearchButton();
    }

    private void tbFind_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Only Return starts a search. Return is marked handled even when searching is not allowed,
      // so it never reaches the text box or the window.
      if (e.Key != Key.Return)
        return;
      // A null delegate counts as "not allowed". Otherwise the delegate is asked on every attempt.
      if ((this.GetCanSearch() == null ? 0 : (this.GetCanSearch()() ? 1 : 0)) != 0)
        this.DoFind(this.GetSearchText(), this.IsIncludingDescription(), false);
      e.Handled = true;
    }

    private void btnFind_Click(object sender, RoutedEventArgs e)
    {
      if ((this.GetCanSearch() == null ? 0 : (this.GetCanSearch()() ? 1 : 0)) != 0)
        this.DoFind(this.GetSearchText(), this.IsIncludingDescription(), false);
    }

    #endregion

    #region Private methods

    private bool FieldNameContainsText(string text, bool checkDescription)
    {
      // Returns false when there is no list, the list is empty, or the text is empty. A match is
      // always case-insensitive.
      if (CollectionUtil.IsListNullOrEmpty((IList) this.GetItems()) || string.IsNullOrEmpty(text))
        return false;
      return this.GetItems().Any<FieldListItem>(fd => Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(fd.FieldName, text) || checkDescription && Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(fd.Field.Description, text));
    }

    /// <summary>
    /// Finds the next field after the current selection whose name, or also its description when
    /// checkDescription is set, contains the text. It wraps around to the start once.
    /// </summary>
    private void DoFind(string text, bool checkDescription, bool startFromBeginning)
    {
      // Checking the whole list first guarantees a match somewhere. That is what keeps the
      // wrap-around call below from recursing without end.
      if (!this.FieldNameContainsText(text, checkDescription))
      {
        MessageDialogs.ShowInformation("The string to find was not found at all.", this);
      }
      else
      {
        bool flag = false;
        // Starts one past the selected row, or at 0 when nothing is selected. For example, with
        // row 3 selected the scan starts at row 4.
        int num = startFromBeginning ? 0 : (this.GetItemList().GetSelectedIndex() == -1 ? 0 : this.GetItemList().GetSelectedIndex() + 1);
        // When the selection is the last row, the start index is past the end, so the scan is
        // skipped and the search wraps around.
        if (num <= this.GetItems().Count - 1)
        {
          for (int index = num; index <= this.GetItems().Count - 1; ++index)
          {
            if (Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(this.GetItems()[index].FieldName, text))
            {
              this.GetItemList().SelectItem(this.GetItems()[index]);
              flag = true;
              break;
            }
            // The name is tested before the description, so a row matching either one stops the
            // scan at the first such row.
            if (checkDescription && Morph.CSContracts.Util.StringUtil.StringContainsCaseInsensitive(this.GetItems()[index].Field.Description, text))
            {
              this.GetItemList().SelectItem(this.GetItems()[index]);
              flag = true;
              break;
            }
          }
        }
        if (flag)
          return;
        // The second pass starts at row 0. Because a match is known to exist, that pass always
        // selects a row, possibly the one that was already selected.
        MessageDialogs.ShowInformation("You reached the end of the list. Continuing at the beginning of the list.", this);
        this.DoFind(text, checkDescription, true);
      }
    }

    private FieldListCollection GetItems()
    {
      // Returns null when no grid is set or its source is not a FieldListCollection.
      return this.GetItemList()?.GetItemsSource() as FieldListCollection;
    }

    private string GetSearchText() => this.searchBox.Text;

    private bool IsIncludingDescription()
    {
      return this.includeDescriptionToggle.IsChecked.Value;
    }

    #endregion
  }
}
