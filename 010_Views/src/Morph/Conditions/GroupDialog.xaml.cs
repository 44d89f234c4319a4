/*
 * Lets the user pick at least two, but not all, of a condition group's items and combine them with
 * AND or OR. ShowGroupDialog sets Group and any preselected items, shows the window modally, and
 * returns the chosen items and group type through its ref and out parameters only when the user
 * confirms. On load, the checklist is filled with item display names, and preselected items are
 * converted to their positions in Group.Items. Accept checks the checked positions and maps them
 * back to items before closing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Views;

namespace Morph.Conditions
{
    /// <summary>
    ///     Dialog for grouping condition tree items together using either AND or OR.
    /// </summary>
    internal partial class GroupDialog
        {
            public GroupDialog()
                {
                InitializeComponent();
                }

            public ConditionGroup Group { get; set; }

            public List<ConditionTreeItem> SelectedItems { get; set; }

            public ConditionGroupType GroupType { get; set; }

            #region dialog handling

            protected override void OnInitialized(System.EventArgs e)
                {
                base.OnInitialized(e);

                // Turns off automatic sizing so the user can resize the window with the grip.
                SizeToContent = SizeToContent.Manual;
                ResizeMode = ResizeMode.CanResizeWithGrip;
                }

            private void window_Loaded(object sender, RoutedEventArgs e)
                {
                try
                    {
                    if (Group != null)
                        {
                        ctlItems.AddItems(Group.Items.Select(b => b.DisplayName));
                        }

                    if (SelectedItems != null)
                        {
                        // Each preselected item becomes its index in Group.Items. This reads
                        // Group, so a non-null SelectedItems also needs Group to be set.
                        ctlItems.SetCheckedIndices(SelectedItems.Select(obj => Group.Items.IndexOf(obj))
                                                                .ToList());
                        }
                    }
                catch (System.Exception ex)
                    {
                    DialogWindowBase.ReportError(ex, null);
                    }
                }

            private void btnAnd_Click(object sender, RoutedEventArgs e)
                {
                try
                    {
                    Accept(ConditionGroupType.And);
                    }
                catch (System.Exception ex)
                    {
                    DialogWindowBase.ReportError(ex, null);
                    }
                }

            private void btnOr_Click(object sender, RoutedEventArgs e)
                {
                try
                    {
                    Accept(ConditionGroupType.Or);
                    }
                catch (System.Exception ex)
                    {
                    DialogWindowBase.ReportError(ex, null);
                    }
                }

            private void Accept(ConditionGroupType groupType)
                {
                GroupType = groupType;
                // Grouping needs two or more checked items. With fewer, focus returns to the list,
                // an error is shown, and the dialog stays open.
                if ((ctlItems.GetCheckedIndices().Count < 2))
                    {
                    ctlItems.FocusFirst();
                    MessageDialogs.ShowError("Select at least two conditions to group first", this);

                    return;
                    }

                // Checking every item is also rejected. For example, with three items and all
                // three checked, the error names the group type's description.
                if ((ctlItems.GetCheckedIndices().Count == Group.Items.Count))
                    {
                    ctlItems.FocusFirst();
                    MessageDialogs.ShowError(string.Format("Cannot {0}, as all conditions are selected", EnumUtil.GetEnumDescription(GroupType)), this);

                    return;
                    }

                // A new list replaces the one passed in, filled in checked-index order.
                SelectedItems = new List<ConditionTreeItem>();
                foreach (int index in ctlItems.GetCheckedIndices())
                    {
                    SelectedItems.Add(Group.Items[index]);
                    }

                // Setting DialogResult closes the modal window and makes ShowDialog return true.
                DialogResult = true;
                }

            #endregion

            #region static methods

            public static bool ShowGroupDialog(ConditionGroup group, ref List<ConditionTreeItem> selectedItems, out ConditionGroupType groupType, Window owner)
                {
                var groupDialog = new GroupDialog
                    {
                    Group = group,
                    SelectedItems = selectedItems,
                    Owner = owner
                    };

                // The out parameter needs a value even if the user cancels.
                groupType = ConditionGroupType.And;
                bool? bln = groupDialog.ShowDialog();
                bool result = bln.Value;
                if (result)
                    {
                    groupType = groupDialog.GroupType;
                    // The ref list is replaced only on confirmation, so a cancel leaves the
                    // caller's list unchanged.
                    selectedItems = groupDialog.SelectedItems;
                    }

                return result;
                }

            #endregion
        }
}
