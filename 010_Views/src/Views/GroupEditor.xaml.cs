/*
 * Dialog where the user picks one condition column and chooses a target: a new And group, a new Or
 * group, or an existing group of the condition tree. ShowEditor sets the columns, tree and current
 * group, then shows the dialog modally. On OK it copies the chosen column, group and group type
 * back through its out and ref parameters. On load the column list is filled, and the group area
 * is shown or hidden depending on whether the tree has groups. SetEnabledStates keeps OK disabled
 * while existing-group mode has no group chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Conditions;

namespace Views
{
  /// <summary>
  /// Interaction logic for GroupEditor.xaml
  /// </summary>
  internal sealed partial class ConditionEditorDialog : DialogWindowBase
  {
    private ConditionTree _conditionTree; // Contains all current ConditionGroup's.
    private ConditionGroup _conditionGroup;  // Has the initial ConditionGroup selected now (if any).
    private ConditionColumn _selectedColumn; // An output value.
    private List<ConditionColumn> _conditionColumnsAll; // Contains all ConditionColumns; never changes.
    /// <summary>
    /// Set on OK only when a new group is chosen: mode index 0 gives And, any other non-existing
    /// mode gives Or.
    /// </summary>
    private ConditionGroupType _selectedGroupType;
    private List<ConditionColumn> _conditionColumnsFiltered; // Dynamically changes based on the user's search.
    private List<ConditionGroup> _allExistingGroups; // A copy of the contents of _conditionTree, for our efficiency.

    public ConditionEditorDialog()
    {
      InitializeComponent();
      this.Loaded += Window_Loaded;
    }

    public ConditionTree GetConditionTree()
    {
      return _conditionTree;
    }

    public void SetConditionTree(ConditionTree value)
    {
      _conditionTree = value;
    }

    public ConditionGroup GetConditionGroup()
    {
      return _conditionGroup;
    }

    public void SetConditionGroup(ConditionGroup value)
    {
      _conditionGroup = value;
    }

    public ConditionColumn GetConditionColumn()
    {
      return _selectedColumn;
    }

    public void SetConditionColumn(ConditionColumn value)
    {
      _selectedColumn = value;
    }

    public List<ConditionColumn> GetAllColumns()
    {
      return _conditionColumnsAll;
    }

    public void SetAllColumns(List<ConditionColumn> value)
    {
      _conditionColumnsAll = value;
    }

    public ConditionGroupType GetGroupType()
    {
      return _selectedGroupType;
    }

    public void SetGroupType(ConditionGroupType value)
    {
      _selectedGroupType = value;
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      // Manual sizing is switched on so the resize grip can change the window size.
      SizeToContent = System.Windows.SizeToContent.Manual;
      ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Errors during load are reported instead of thrown, so a failure leaves the dialog open.
        WpfUtil.RemoveWindowMinimizeButton(this);
        WpfUtil.RemoveWindowMaximizeButton(this);

        PopulateControls();
        SetEnabledStates();

        SearchBox.Focus();
      }
      catch (Exception exception)
      {
        ReportError(exception, null);
      }
    }

    private void PopulateControls()
    {
      // A null or empty column list leaves the list unfilled, so _conditionColumnsFiltered stays
      // empty and OK shows the select-a-column message.
      _conditionColumnsFiltered = new List<ConditionColumn>();
      if (!CollectionUtil.IsListNullOrEmpty(GetAllColumns()))
      {
        // An empty search lets every column through the filter, so the list starts with all
        // columns.
        FilterColumns(string.Empty);
      }
      _allExistingGroups = GetConditionTree().GetAllGroups();
      WpfUtil.SetVisibility(!CollectionUtil.IsListNullOrEmpty(_allExistingGroups), GroupPanel);

      if (!CollectionUtil.IsListNullOrEmpty(_allExistingGroups))
      {
        GroupModeSelector.ItemsText = StringTable.Lookup(1419668595);
        GroupSelector.SetItems(_allExistingGroups.Select(g => g.DisplayName).ToArray());

        if (GetConditionGroup() != null)
        {
          // Index 2 is the existing-group mode. The selector's items were built from
          // _allExistingGroups in the same order, so IndexOf gives the matching item. A group
          // missing from the list yields -1, which leaves nothing selected and OK disabled.
          GroupModeSelector.SelectedIndex = 2;
          GroupSelector.SelectedIndex = _allExistingGroups.IndexOf(GetConditionGroup());
        }
        else
        {
          GroupSelector.SelectedIndex = -1;
        }
      }
      else
      {
        // With no groups the group row collapses to zero height. The mode selector shows a
        // different item set, and only when the tree has a root.
        GroupRow.Height = new GridLength(0);
        WpfUtil.SetVisibility(GetConditionTree().Root != null, GroupModeSelector, GroupPanel);
        if (GetConditionTree().Root != null)
        {
          GroupModeSelector.ItemsText = StringTable.Lookup(1419668688);
        }
      }
    }

    public void FilterColumns(string searchExpression)
    {
      _conditionColumnsFiltered = new List<ConditionColumn>();
      foreach (ConditionColumn conditionColumn in GetAllColumns())
      {
        // The match is a case-insensitive substring test on Name; for example, a search of "dat"
        // keeps a column named "UpdatedAt".
        if (string.IsNullOrEmpty(searchExpression) || StringUtil.StringContainsCaseInsensitive(conditionColumn.Name, searchExpression))
        {
          _conditionColumnsFiltered.Add(conditionColumn);
        }
      }
      // A new list replaces ItemsSource on each search, so selection is kept on each column's
      // IsSelected rather than on the list.
      ColumnList.ItemsSource = _conditionColumnsFiltered;
    }

    private void GroupModeSelector_SelectedIndexChanged(object sender, ValueChangedEventArgs e)
    {
      SetEnabledStates();
    }

    private void GroupSelector_SelectedIndexChanged(object sender, ValueChangedEventArgs e)
    {
      SetEnabledStates();
    }

    private void SetEnabledStates()
    {
      GroupSelector.IsEnabled = (GroupModeSelector.SelectedIndex == 2);
      // Example: mode 2 with group index -1 disables OK; mode 0 or 1 enables it whatever the group
      // selector shows.
      OkButton.IsEnabled = (GroupModeSelector.SelectedIndex != 2 || GroupSelector.SelectedIndex > -1);
    }

    private void RadioListSelected(object sender, RoutedEventArgs e)
    {
      try
      {
        // Only the filtered columns are searched, so a selected column hidden by the current
        // search counts as no selection and the error is shown.
        SetConditionColumn(_conditionColumnsFiltered.FirstOrDefault(c => c.IsSelected));
        if (GetConditionColumn() == null)
        {
          ColumnList.Focus();
          MessageService.ShowError(StringTable.Lookup(1419668663), this);
          return;
        }
        if (GroupModeSelector.SelectedIndex == 2 && GroupSelector.SelectedIndex > -1)
        {
          // We are adding to the condition already selected.
          SetConditionGroup(_allExistingGroups[GroupSelector.SelectedIndex]);
        }
        else
        {
          // We are creating a new unsaved group 
          SetConditionGroup(null);
          SetGroupType(GroupModeSelector.SelectedIndex == 0 ? ConditionGroupType.And : ConditionGroupType.Or);
        }
        // Setting DialogResult to true closes the modal dialog and makes ShowDialog return true.
        DialogResult = true;
      }
      catch (Exception exception)
      {
        ReportError(exception, null);
      }
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        FilterColumns(SearchBox.Text);
      }
      catch (Exception exception)
      {
        ReportError(exception, null);
      }
    }

    private void ColumnRadio_Checked(object sender, RoutedEventArgs e)
    {
      try
      {
        ConditionColumn column = (ConditionColumn)((RadioButton)sender).Tag;
        // IsSelected is cleared on every other column in the full list, not just the filtered one,
        // so at most one column stays selected across searches.
        GetAllColumns().Except(new ConditionColumn[] { column }).ToList().ForEach(c => c.IsSelected = false);
      }
      catch (Exception exception)
      {
        ReportError(exception, null);
      }
    }

    public static bool ShowEditor( List<ConditionColumn> conditionColumns, out ConditionColumn column, ConditionTree conditionTree, 
      ref ConditionGroup group, out ConditionGroupType groupType, Window ownerForm)
    {
      ConditionEditorDialog ge = new ConditionEditorDialog();
      ge.SetAllColumns( conditionColumns);
      ge.SetConditionTree( conditionTree);
      ge.SetConditionGroup( group);
      ge.Owner = ownerForm;

      // Defaults are assigned so the out parameters are set even on cancel; the ref group keeps
      // the caller's value unless OK is chosen.
      groupType = ConditionGroupType.And;
      column = null;
      // ShowDialog blocks until the window closes; closing without OK gives false, and the
      // defaults set above are returned.
      bool ret = ge.ShowDialog().Value;
      if (ret)
      {
        column = ge.GetConditionColumn();
        group = ge.GetConditionGroup();
        groupType = ge.GetGroupType();
      }
      return ret;
    }
  }
}
