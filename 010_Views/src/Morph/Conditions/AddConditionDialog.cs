/*
 * A WPF dialog that lets the user pick a condition column, when columns are supplied, and choose
 * where the new condition goes: into an existing group of the condition tree, or as a top-level
 * condition under a new AND or OR group. The static ShowAddConditionDialog overloads build the
 * dialog, show it modally and copy the choices back to the caller only when it is accepted. On
 * load, ShowData fills the column list and group options. SetAvailabilityOfControls then enables
 * the group list and OK button, and it runs again on every selection change. Accept checks the
 * input and sets DialogResult to close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Conditions;
using Views;

namespace Morph.Conditions
  {
    /// <summary>
    /// Interaction logic for AddConditionDialog.xaml
    /// </summary>
    internal partial class AddConditionDialog : DialogWindowBase
      {
        /// <summary>
        /// Columns currently shown after filtering. Accept looks for the selected column only here,
        /// so a selected column hidden by the filter counts as no selection.
        /// </summary>
        private List<ConditionColumn> _filteredColumns;

        /// <summary>
        /// Groups in the order GetAllGroups returns them. An index in rsGroups points to the same
        /// group here, which Accept relies on.
        /// </summary>
        private List<ConditionGroup> _groups;

        /// <summary>
        /// The order of these options in rsGroupType fixes the indices the code tests: 0 means a
        /// new AND group, 1 a new OR group, and 2 an existing group.
        /// </summary>
        private const string OptionTopLevelAnd = "Add as a top-level condition to new AND group";
        private const string OptionTopLevelOr = "Add as a top-level condition to new OR group";
        private const string OptionExistingGroup = "Add to exisiting group";

        public AddConditionDialog()
          {
            InitializeComponent();
          }

        public ConditionTree ConditionTree { get; set; }

        public ConditionGroup SelectedGroup { get; set; }
        public ConditionColumn SelectedColumn { get; set; }
        public List<ConditionColumn> Columns { get; set; }
        public ConditionGroupType RootGroupType { get; set; }

        protected override void OnInitialized(EventArgs e)
          {
            base.OnInitialized(e);
            // Manual sizing plus a resize grip let the user resize the dialog. The second
            // ShowAddConditionDialog overload relies on this when it sets Height itself.
            SizeToContent = SizeToContent.Manual;
            ResizeMode = ResizeMode.CanResizeWithGrip;
          }

        private void window_Loaded(object sender, RoutedEventArgs e)
          {
            try
              {
                ShowData();
                SetAvailabilityOfControls();

                // Focus goes to the filter box when columns are shown, otherwise to the group-type
                // selector.
                if (gridColumns.Visibility == Visibility.Visible)
                  ctlFilter.Focus();
                else
                  rsGroupType.FocusSelected();
              }
            catch (Exception ex)
              {
                DialogWindowBase.ReportError(ex, null);
              }

          }

        private void ShowData()
          {
            if (Columns != null && !Columns.IsListNullOrEmpty())
              {
                Filter(string.Empty);
              }
            else
              {
                // With no columns, the column grid is hidden and its row collapsed to zero height.
                // The group-type selector gets a top margin so it does not touch the window edge.
                WpfUtil.SetVisibility(false, gridColumns);

                this.rowColumns.Height = new GridLength(0);
                this.rsGroupType.Margin = new Thickness(10, 10, 10, 0);
              }

            _groups = ConditionTree.GetAllGroups();
            WpfUtil.SetVisibility(!_groups.IsListNullOrEmpty(), bdrGroups);

            if (!_groups.IsListNullOrEmpty())
              {
                rsGroupType.SetOptions(new[] { OptionTopLevelAnd, OptionTopLevelOr, OptionExistingGroup });
                rsGroups.SetOptions(_groups.Select(g => g.DisplayName).ToArray());

                // A group passed in by the caller preselects the existing-group option. If that
                // group is not in _groups, IndexOf gives -1, so no group is chosen and OK stays
                // disabled.
                if (SelectedGroup != null)
                  {
                    rsGroupType.SelectedIndex = 2;
                    rsGroups.SelectedIndex = _groups.IndexOf(SelectedGroup);
                  }
                else
                  rsGroups.SelectedIndex = -1;
              }
            else
              {
                // Without groups, the group row is collapsed. The group-type selector appears only
                // when the tree has a root, and it offers only the AND and OR choices.
                this.rowGroups.Height = new GridLength(0);
                WpfUtil.SetVisibility(ConditionTree.Root != null,
                                                 rsGroupType,
                                                 bdrGroups);

                if (ConditionTree.Root != null)
                  rsGroupType.SetOptions(new[] { OptionTopLevelAnd, OptionTopLevelOr });
              }
          }

        /// <summary>
        /// An empty value keeps every column. Otherwise a column is kept when its Name contains the
        /// value in any case: for example, "id" keeps "CustomerId". Each call builds a new list and
        /// rebinds the control.
        /// </summary>
        public void Filter(string value)
          {
            _filteredColumns = new List<ConditionColumn>();

            foreach (var column in Columns)
              {
                if (string.IsNullOrEmpty(value) ||
                    column.Name.StringContainsCaseInsensitive(value))
                    _filteredColumns.Add(column);
              }

            ctlColumns.ItemsSource = _filteredColumns;
          }

        private void SetAvailabilityOfControls()
          {
            rsGroups.IsEnabled = (rsGroupType.SelectedIndex == 2);
            // OK is disabled while the existing-group option is chosen but no group is picked.
            // That keeps Accept from using a missing group index.
            btnOK.IsEnabled = (rsGroupType.SelectedIndex != 2 ||
                               rsGroups.SelectedIndex > -1);
          }

        private void Accept()
          {
            if (Columns != null && !Columns.IsListNullOrEmpty())
              {
                // A column is required only when the dialog was given columns. Without one, it
                // shows an error, focuses the list and stays open.
                SelectedColumn = _filteredColumns.FirstOrDefault(c => c.IsSelected);

                if (SelectedColumn == null)
                  {
                    ctlColumns.Focus();
                    MessageDialogs.ShowError("Please select a column.", this);
                    return;
                  }
              }

            if (rsGroupType.SelectedIndex == 2 && rsGroups.SelectedIndex > -1)
              SelectedGroup = _groups[rsGroups.SelectedIndex];
            else
              {
                // When no existing group is used, the caller's group is cleared. RootGroupType
                // becomes And for index 0 and Or for any other index.
                SelectedGroup = null;
                RootGroupType = (rsGroupType.SelectedIndex == 0 ?
                               ConditionGroupType.And :
                               ConditionGroupType.Or);
              }

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
          }

        private void ctlFilter_TextChanged(object sender, TextChangedEventArgs e)
          {
            try
              {
                Filter(ctlFilter.Text);
              }
            catch (Exception ex)
              {
                DialogWindowBase.ReportError(ex, null);
              }
          }

        private void rbColumn_Checked(object sender, RoutedEventArgs e)
          {
            try
              {
                var column = (ConditionColumn)((RadioButton)sender).Tag;

                // The Tag carries the column. Checking it clears IsSelected on every other column
                // in Columns, including columns hidden by the filter.
                Columns.Except(new[] { column }).ToList().ForEach(c => c.IsSelected = false);
              }
            catch (Exception ex)
              {
                DialogWindowBase.ReportError(ex, null);
              }
          }

        private void rsGroupType_SelectionChanged(object sender, StringEventArgs e)
          {
            SetAvailabilityOfControls();
          }

        private void rsGroups_SelectionChanged(object sender, StringEventArgs e)
          {
            SetAvailabilityOfControls();
          }

        private void btnOK_Click(object sender, RoutedEventArgs e)
          {
            try
              {
                Accept();
              }
            catch (Exception ex)
              {
                DialogWindowBase.ReportError(ex, null);
              }
          }

        public static bool ShowAddConditionDialog(List<ConditionColumn> columns,
                                                  out ConditionColumn selectedColumn,
                                                  ConditionTree conditionTree,
                                                  ref ConditionGroup selectedGroup,
                                                  out ConditionGroupType rootGroupType,
                                                  Window owner)
          {
            var dlg = new AddConditionDialog() { Columns = columns,
                                                 ConditionTree = conditionTree,
                                                 SelectedGroup = selectedGroup,
                                                 Owner = owner };

            // The out values are set before showing the dialog, so on cancel the caller gets And
            // and a null column, and selectedGroup keeps its passed-in value.
            rootGroupType = ConditionGroupType.And;
            selectedColumn = null;
            bool result = dlg.ShowDialog().Value;

            if (result)
              {
                selectedColumn = dlg.SelectedColumn;
                selectedGroup = dlg.SelectedGroup;
                rootGroupType = dlg.RootGroupType;
              }

            return result;
          }
        /// <summary>
        /// This overload supplies no columns, so the dialog hides the column list and only asks
        /// where the condition goes. The height is 400 when the tree has groups and 150 otherwise.
        /// </summary>
        public static bool ShowAddConditionDialog(ConditionTree conditionTree,
                                                  ref ConditionGroup selectedGroup,
                                                  out ConditionGroupType rootGroupType,
                                                  Window owner)
          {
            var dlg = new AddConditionDialog()
                          {
                            ConditionTree = conditionTree,
                            SelectedGroup = selectedGroup,
                            Height = conditionTree.HasGroups ? 400 : 150,
                            Owner = owner
                          };
            // MinHeight is set to the starting height, so the user can make the dialog larger but
            // never smaller.
            dlg.MinHeight = dlg.Height;
            rootGroupType = ConditionGroupType.And;
            
            bool result = dlg.ShowDialog().Value;

            if (result)
              {
                selectedGroup = dlg.SelectedGroup;
                rootGroupType = dlg.RootGroupType;
              }

            return result;
          }
        }
  }
