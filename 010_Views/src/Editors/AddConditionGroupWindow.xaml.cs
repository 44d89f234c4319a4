/*
 * A modal dialog for choosing how a condition is grouped: as a new And or Or group or, when the
 * tree has other groups, as one of them. The constructor stores the tree and the edited group, and
 * OnInitialized builds the candidate list from them and sizes the window by whether that list is
 * empty. The last entry of the type list stands for picking an existing group.
 * ShowConditionGroupDialog creates and shows the dialog, then reads the choice back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for AddConditionGroupWindow.xaml
    /// </summary>
    internal sealed partial class ConditionGroupDialog : DialogWindowBase
    {
        private ConditionTree _conditionTree;

        private ConditionGroup _selectedGroup;

        private ConditionGroupType _selectedGroupType;

        /// <summary>
        /// Groups the user may pick: every group of the tree except the edited one, in the same
        /// order as the entries of GroupList.
        /// </summary>
        private List<ConditionGroup> _groups;

        public ConditionGroupDialog(ConditionTree tree, ConditionGroup existingGroup)
        {
            // These are set before InitializeComponent because OnInitialized, which reads them
            // through Initialize, runs as the XAML is loaded.
            SetConditionTree(tree);
            SetSelectedGroup(existingGroup);
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);
                // Matches the enabled state of the group list to the type selection the dialog
                // starts with.
                UpdateGroupListEnabled();
            };
        }

        public ConditionTree GetConditionTree()
        {
            return _conditionTree;
        }

        public void SetConditionTree(ConditionTree tree)
        {
            _conditionTree = tree;
        }

        public ConditionGroup GetSelectedGroup()
        {
            return _selectedGroup;
        }

        public void SetSelectedGroup(ConditionGroup group)
        {
            _selectedGroup = group;
        }

        public ConditionGroupType GetSelectedGroupType()
        {
            return _selectedGroupType;
        }

        public void SetSelectedGroupType(ConditionGroupType groupType)
        {
            _selectedGroupType = groupType;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                Initialize();
                if (CollectionUtil.IsListNullOrEmpty(_groups))
                {
                    ResizeMode = ResizeMode.NoResize;
                    // With no groups to offer, the window is fixed at 155 high and cannot shrink
                    // below it.
                    Height = 155;
                    MinHeight = Height;
                }
                else
                {
                    SizeToContent = SizeToContent.Manual;
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                }
            }
            catch (Exception exception)
            {
                ErrorMessageBox(exception, null);
            }
        }

        private void Initialize()
        {
            _groups = GetConditionTree().GetAllGroups();
            if (GetSelectedGroup() != null)
            {
                // Drops the edited group so a group cannot be chosen as its own target.
                _groups = _groups.Except(new ConditionGroup[] { GetSelectedGroup() }).ToList();
            }
            WpfUtil.SetVisibility(
                !CollectionUtil.IsListNullOrEmpty(_groups),
                GroupBorder);
            if (!CollectionUtil.IsListNullOrEmpty(_groups))
            {
                GroupTypeList.ValuesText = StringTable.Get(1647235118);
                GroupList.SetValues(_groups.Select((ConditionGroup group) => ((ConditionTreeItem)group).DisplayName).ToArray());
            }
            else
            {
                // Collapsing the row keeps the hidden group area from taking space.
                GroupRow.Height = new GridLength(0d);
                GroupTypeList.ValuesText = StringTable.Get(1647235210);
                WpfUtil.SetVisibility(false, GroupBorder);
            }
        }

        private void GroupTypeList_SelectedIndexChanged(object sender, StringEventArgs e)
        {
            UpdateGroupListEnabled();
        }

        private void UpdateGroupListEnabled()
        {
            // For example, with three type entries only index 2 enables the group list.
            GroupList.IsEnabled = (GroupTypeList.SelectedIndex == GroupTypeList.GetValues().Length - 1);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PerformOKButtonAction();
            }
            catch (Exception exception)
            {
                ErrorMessageBox(exception, null);
            }
        }

        private void PerformOKButtonAction()
        {
            // The empty check keeps the last type entry from indexing _groups when there are no
            // groups to pick.
            if (GroupTypeList.SelectedIndex == GroupTypeList.GetValues().Length - 1 && !CollectionUtil.IsListNullOrEmpty(_groups))
            {
                // GroupList was filled from _groups in the same order, so its index selects the
                // matching group.
                SetSelectedGroup(_groups[GroupList.SelectedIndex]);
            }
            else
            {
                SetSelectedGroup(null);
                // Index 0 means And and any other index Or; the type is set only in this branch,
                // so picking an existing group leaves it unchanged.
                SetSelectedGroupType((GroupTypeList.SelectedIndex == 0) ? ConditionGroupType.And : ConditionGroupType.Or);
            }
            DialogResult = true;
        }

        public static bool ShowConditionGroupDialog(
            ConditionTree tree,
            ref ConditionGroup group,
            out ConditionGroupType groupType,
            Window parentWindow)
        {
            ConditionGroupDialog dialog = new ConditionGroupDialog(tree, group)
            {
                Owner = parentWindow
            };
            // Gives the out parameter a value even when the dialog is cancelled.
            groupType = ConditionGroupType.And;
            // A cancelled dialog yields false, so group keeps the value the caller passed in.
            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                group = dialog.GetSelectedGroup();
                groupType = dialog.GetSelectedGroupType();
            }
            return result;
        }
    }
}
