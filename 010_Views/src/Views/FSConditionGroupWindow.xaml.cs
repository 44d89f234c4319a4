/*
 * Dialog that lets the user tick several items of a condition group and combine them with And or
 * Or. EditConditionGroup creates the window, passes in the group and any previously selected
 * items, and shows it modally. On load the checklist is filled with the items' display names, and
 * the preselected items are checked by their index in the group. Each button records the group
 * type, requires at least two but not all items to be checked, rebuilds the selection from the
 * checked indexes, then closes with a true result. EditConditionGroup then returns the type and
 * selection through its out and ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for FSConditionGroupWindow.xaml
    /// </summary>
    internal sealed partial class FSConditionGroupWindow : DialogWindowBase
    {
        /// <summary>
        /// Positions in this group's Items list double as checklist indexes throughout the window.
        /// </summary>
        private ConditionGroup m__mConditionGroup = null;
        private ConditionGroup mConditionGroup {
            get {
                return this.m__mConditionGroup;
            }
            set {
                this.m__mConditionGroup = value;
            }
        }
        /// <summary>
        /// On entry, the items to pre-check; after a successful button click, replaced by a new
        /// list of the checked items.
        /// </summary>
        private List<ConditionTreeItem> m__mConditionTreeItemList = null;
        private List<ConditionTreeItem> mConditionTreeItemList {
            get {
                return this.m__mConditionTreeItemList;
            }
            set {
                this.m__mConditionTreeItemList = value;
            }
        }
        /// <summary>
        /// Set on every button click, even one that then fails validation.
        /// </summary>
        private ConditionGroupType m__mConditionGroupType = default;
        private ConditionGroupType mConditionGroupType {
            get {
                return this.m__mConditionGroupType;
            }
            set {
                this.m__mConditionGroupType = value;
            }
        }

        public FSConditionGroupWindow()
        {
            this.InitializeComponent();
            // The list is filled on Loaded rather than here, because EditConditionGroup calls the
            // setters after construction but before ShowDialog.
            this.Loaded += AfterLoaded;
        }

        public ConditionGroup GetConditionGroup()
        {
            return this.mConditionGroup;
        }
        public void SetConditionGroup(ConditionGroup conditionGroup)
        {
            this.mConditionGroup = conditionGroup;
        }

        public List<ConditionTreeItem> GetSelectedItems()
        {
            return this.mConditionTreeItemList;
        }
        public void SetSelectedItems(List<ConditionTreeItem> conditionTreeItemList)
        {
            this.mConditionTreeItemList = conditionTreeItemList;
        }

        public ConditionGroupType GetGroupType()
        {
            return this.mConditionGroupType;
        }
        public void SetGroupType(ConditionGroupType conditionGroupType)
        {
            this.mConditionGroupType = conditionGroupType;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            //These are necessary:
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void AfterLoaded(object sender, EventArgs e)
        {
            try {
                // Only close remains in the title bar, so the dialog cannot be minimized or
                // maximized.
                Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
                Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);

                if (this.GetConditionGroup() != null) {
                    // Names are added in Items order, so checklist index i means Items[i];
                    // DoAndOrAndLogIt and ConditionItemToIndex both depend on this.
                    this.ConditionList.AddItems(this.GetConditionGroup().Items.Select(by => by.DisplayName));
                }

                if (this.GetSelectedItems() != null) {
                    this.ConditionList.SetCheckedIndexes(new global::System.Collections.Generic.List<int>(this.GetSelectedItems().Select(ConditionItemToIndex)));
                }
            } catch(Exception ex) {
                // Load errors are shown to the user instead of propagating out of the event
                // handler.
                ReportError(ex, null);
            }
        }

        private void AndButton_Click(object sender, RoutedEventArgs e)
        {
            try {
                this.DoAndOrAndLogIt(ConditionGroupType.And);
            } catch(Exception ex) {
                ReportError(ex, null);
            }
        }

        private void OrButton_Click(object sender, RoutedEventArgs e)
        {
            try {
                this.DoAndOrAndLogIt(ConditionGroupType.Or);
            } catch(Exception ex) {
                ReportError(ex, null);
            }
        }

        private void DoAndOrAndLogIt(ConditionGroupType type)
        {
            // The type is stored before validation so the error message below can show its
            // description; on failure the dialog stays open.
            this.SetGroupType(type);

            // With five items, one checked or all five checked is rejected, while two to four are
            // accepted; a two-item group has no valid selection.
            if (this.ConditionList.GetCheckedIndexes().Count < 2) {
                this.ConditionList.FocusFirstItem();
                MessageService.ShowError("Select at least two from the condition tree.", this);
                return;

            } else if(this.ConditionList.GetCheckedIndexes().Count == this.GetConditionGroup().Items.Count) {
                this.ConditionList.FocusFirstItem();
                MessageService.ShowError(string.Format("It's not valid to {0} all of the condition tree together. Select a subset.", EnumUtil.GetEnumDescription(this.GetGroupType())), this);
                return;
            }

            // A fresh list is built, so the list the caller passed in is not modified.
            this.SetSelectedItems(new List<ConditionTreeItem>());
            foreach(var index in this.ConditionList.GetCheckedIndexes()) {
                this.GetSelectedItems().Add(this.GetConditionGroup().Items[index]);
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        public static bool EditConditionGroup(ConditionGroup conditionGroup, ref List<ConditionTreeItem> conditionTreeItemList, out ConditionGroupType conditionGroupType, Window owner)
        {
            var window = new FSConditionGroupWindow();
            window.SetConditionGroup(conditionGroup);
            window.SetSelectedItems(conditionTreeItemList);
            window.Owner = owner;

            // The out value must be assigned; on cancel it stays at default and the ref list is
            // left as passed in.
            conditionGroupType = default;
            var result = window.ShowDialog().Value;
            if (result) {
                conditionGroupType = window.GetGroupType();
                conditionTreeItemList = window.GetSelectedItems();
            }

            return result;
        }

        private int ConditionItemToIndex(ConditionTreeItem ctit)
        {
            // Returns -1 for an item not found in the group.
            return this.GetConditionGroup().Items.IndexOf(ctit);
        }
    }
}
