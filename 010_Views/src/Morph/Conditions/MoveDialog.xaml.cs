using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Conditions
{
    /// <summary>
    ///     Dialog for moving condition tree items into a new AND or OR group, or into an existing group.
    /// </summary>
    internal partial class MoveDialog
        {
            private List<ConditionGroup> _groups;

            private const string OptionAnd = "Move outside to new AND group";
            private const string OptionOr = "Move outside to new OR group";
            private const string OptionGroup = "Move into particular group";

            public MoveDialog(ConditionTree conditionTree, ConditionGroup selectedGroup)
                {
                ConditionTree = conditionTree;
                SelectedGroup = selectedGroup;

                InitializeComponent();
                }

            public ConditionTree ConditionTree { get; set; }

            public ConditionGroup SelectedGroup { get; set; }

            public ConditionGroupType RootGroupType { get; set; }

            #region dialog handling

            /// <summary>
            /// The options are built here, before the window is shown, so the window size can
            /// follow whether any target groups exist.
            /// </summary>
            protected override void OnInitialized(System.EventArgs e)
                {
                base.OnInitialized(e);

                try
                    {
                    ShowData();

                    // With no other group to move into, only the fixed AND and OR choices are
                    // left, so the window is kept at a fixed small height.
                    if (CollectionUtil.IsListNullOrEmpty(_groups))
                        {
                        ResizeMode = ResizeMode.NoResize;

                        this.Height = 155;

                        MinHeight = Height;
                        }
                    else
                        {
                        this.SizeToContent = SizeToContent.Manual;
                        ResizeMode = ResizeMode.CanResizeWithGrip;
                        }
                    }
                catch (System.Exception ex)
                    {
                    DialogWindowBase.ReportError(ex, null);
                    }
                }

            private void window_Loaded(object sender, RoutedEventArgs e)
                {
                this.SetAvailabilityOfControls();
                }

            #endregion

            private void ShowData()
                {
                _groups = ConditionTree.GetAllGroups();
                if (SelectedGroup != null)
                    {
                    // The current group is removed from the targets, since moving items into the
                    // group they already belong to does nothing.
                    _groups = _groups.Except(new SingleItemList<ConditionGroup>(SelectedGroup))
                                     .ToList();
                    }

                // Capture whether the "groups" option (3rd button) makes sense
                WpfUtil.SetVisibility((!CollectionUtil.IsListNullOrEmpty(_groups)), bdrGroups);

                if (!CollectionUtil.IsListNullOrEmpty(_groups))
                    {
                    // If there are some possible groups to select - build the options
                    // string array to use for the radio buttons, and set up the label above
                    // the buttons, accordingly.
                    this.rsLocation.SetOptions(new[] { OptionAnd, OptionOr, OptionGroup });
                    // The radio buttons follow the order of _groups, so a selected index maps
                    // straight back to a group in Accept.
                    this.rsGroups.SetOptions(_groups.Select(b => b.DisplayName)
                                                    .ToArray());
                    }
                else
                    {
                    // ...otherwise, collapse the section for the option, and adjust
                    // the label above the remaining options accordingly.
                    this.rowGroups.Height = new GridLength(0);
                    this.rsLocation.SetOptions(new[] { OptionAnd, OptionOr });
                    WpfUtil.SetVisibility(false, bdrGroups);
                    }
                }

            private void rsLocation_SelectionChanged(object sender, CSContracts.StringEventArgs e)
                {
                this.SetAvailabilityOfControls();
                }

            /// <summary>
            ///     Sets the availability of controls.
            /// </summary>
            private void SetAvailabilityOfControls()
                {
                // The "groups" radio group is only enabled if its radio button
                // is selected.
                this.rsGroups.IsEnabled = (this.rsLocation.SelectedIndex == (this.rsLocation.GetOptions().Length - 1));
                }

            private void btnOK_Click(object sender, RoutedEventArgs e)
                {
                try
                    {
                    this.Accept();
                    }
                catch (System.Exception ex)
                    {
                    DialogWindowBase.ReportError(ex, null);
                    }
                }

            private void Accept()
                {
                // The _groups check keeps the last option from being read as "into a group" when
                // no groups exist; in that case the index is mapped to AND or OR.
                if (rsLocation.SelectedIndex == (this.rsLocation.GetOptions().Length - 1) && !CollectionUtil.IsListNullOrEmpty(_groups))
                    {
                    // The "groups" option was active - get the selected index from our
                    // groups list - not by testing the selected "group" value
                    // against all groups and all radio group options, as they might have
                    // the same user-generated name.
                    SelectedGroup = _groups[rsGroups.SelectedIndex];
                    }
                else
                    {
                    // A null SelectedGroup tells the caller to make a new root group of type
                    // RootGroupType; index 0 means AND and any other index means OR.
                    SelectedGroup = null;
                    RootGroupType = ((rsLocation.SelectedIndex == 0) ? ConditionGroupType.And : ConditionGroupType.Or);
                    }

                DialogResult = true;
                }

            #region static methods

            /// <summary>
            /// selectedGroup goes in as the group to leave out and comes back as the target, or
            /// null for a new group; both outputs are written only when the user accepts.
            /// </summary>
            public static bool ShowMoveDialog(ConditionTree conditionTree, ref ConditionGroup selectedGroup, out ConditionGroupType rootGroupType, Window owner)
                {
                var moveDialog = new MoveDialog(conditionTree, selectedGroup)
                    {
                    Owner = owner
                    };

                rootGroupType = ConditionGroupType.And;

                bool? bln = moveDialog.ShowDialog();
                bool result = bln.Value;
                if (result)
                    {
                    selectedGroup = moveDialog.SelectedGroup;
                    rootGroupType = moveDialog.RootGroupType;
                    }

                return result;
                }

            #endregion
        }
}
