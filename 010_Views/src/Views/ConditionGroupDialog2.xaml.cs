using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Interaction logic for ConditionGroupDialog2.xaml
    /// </summary>
    internal sealed partial class ConditionGroupDialog2 : BaseWindow
    {
        //*constructors*//

        public ConditionGroupDialog2()
        {
            InitializeComponent();

            this.Loaded += WindowLoadedHandler;
        }

        //*properties*//
        private ConditionGroup conditionGroup;
        public ConditionGroup GetConditionGroup()
        {
            return this.conditionGroup;
        }
        public void SetConditionGroup(ConditionGroup value)
        {
            this.conditionGroup = value;
        }

        private List<ConditionTreeItem> conditionTreeItems;
        public List<ConditionTreeItem> GetSelectedItems()
        {
            return this.conditionTreeItems;
        }
        public void SetSelectedItems(List<ConditionTreeItem> value)
        {
            this.conditionTreeItems = value;
        }

        /// <remarks>holds the user's intended use of the UI</remarks>
        private ConditionGroupType conditionGroupType;
        public ConditionGroupType GetGroupType()
        {
            return this.conditionGroupType;
        }
        public void SetGroupType(ConditionGroupType value)
        {
            this.conditionGroupType = value;
        }

        //*initialize*//

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //prevent window from collapsing when trying to size it thinner
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        //*controls*//

        #region WindowLoadedHandler

        void WindowLoadedHandler(object sender, EventArgs e)
        {
            try
            {
                //remove the minimize and maximize buttons from the top right of the window
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                //add all condition items to the list box as items
                if (GetConditionGroup() != null)
                {
                    this.ConditionList.AddItems(this.GetConditionGroup().Items.Select(by => by.DisplayName));
                }
                
                //select from the condition group based on previously selected
                if (this.GetSelectedItems() != null)
                {
                    // Each preselected item is mapped to its position in the group's Items, so the
                    // list must already hold every group item in the same order; an item not found
                    // in the group gives an index of -1, and a null group fails here and is
                    // reported through ShowError.
                    this.ConditionList.SetCheckedIndexes(new List<int>(this.GetSelectedItems().Select(@do => this.GetConditionGroup().Items.IndexOf(@do))));
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex, null);
            }
        }

        #endregion

        #region btnMatchAll_Click

        /// <summary>
        /// Both group buttons share SaveWindowState and differ only in the group type they pass.
        /// </summary>
        private void btnMatchAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SaveWindowState(ConditionGroupType.All);
            }
            catch (Exception ex)
            {
                this.ShowError(ex, null);
            }
        }

        #endregion

        #region btnNewLogGroupWindowAdd_Click

        private void btnNewLogGroupWindowAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SaveWindowState(ConditionGroupType.Any);
            }
            catch (Exception ex)
            {
                this.ShowError(ex, null);
            }
        }

        #endregion

        #region SaveWindowState

        private void SaveWindowState(ConditionGroupType saveType)
        {
            //set the intended container type
            this.SetGroupType(saveType);

            //check that at least two are selected
            if (this.ConditionList.GetCheckedIndexes().Count < 2)
            {
                this.ConditionList.FocusFirstItem();

                DialogService.ShowNotification(MorphStrings.ConditionGroupBranch_OneOrMoreConditionsRequired, this);

                return;
            }

            //check if all are selected
            if (this.ConditionList.GetCheckedIndexes().Count == this.GetConditionGroup().Items.Count)
            {
                this.ConditionList.FocusFirstItem();

                DialogService.ShowNotification(string.Format(MorphStrings.ConditionGroupBranch_AllConditionsMustHaveAnAction, EnumUtil.GetEnumDescription(this.GetGroupType())), this);

                return;
            }

            //otherwise, save the list and close
            this.SetSelectedItems(new List<ConditionTreeItem>());
            foreach (int selectedIndex in this.ConditionList.GetCheckedIndexes())
            {
                this.GetSelectedItems().Add(this.GetConditionGroup().Items[selectedIndex]);
            }

            //update the DialogResult with our click
            this.DialogResult = true;
        }

        #endregion

        #region Loader

        /// <summary>
        /// Returns true only when the user confirmed a valid selection; selectedConditions and
        /// intendedUse are replaced only then, and intendedUse is All otherwise.
        /// </summary>
        public static bool SelectConditions(ConditionGroup parentConditions, ref List<ConditionTreeItem> selectedConditions, out ConditionGroupType intendedUse, Window owner)
        {
            //construct the form
            ConditionGroupDialog2 branchCondition = new ConditionGroupDialog2();
            branchCondition.SetConditionGroup(parentConditions);
            branchCondition.SetSelectedItems(selectedConditions);

            //set the owner to tell the modal form what to be modal of
            branchCondition.Owner = owner;

            //show the form modally and store the return value
            ConditionGroupDialog2 f = branchCondition;
            intendedUse = ConditionGroupType.All; //default
            // Close is the cancel button, so closing that way or with the window's close box
            // leaves DialogResult false and the ref list untouched.
            bool returnValue = f.ShowDialog().Value;

            //if the form returned an OK to us
            if (returnValue)
            {
                //get our results from the form
                intendedUse = f.GetGroupType();
                selectedConditions = f.GetSelectedItems();
            }

            return returnValue;
        }

        #endregion
    }
}
