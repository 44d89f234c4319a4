/*
 * Modal WPF dialog that lets the user pick at least two, but not all, of a condition group's items
 * and combine them with And or Or. EditConditions is the entry point: it hands the group and the
 * current selection to the dialog, shows it, and copies the chosen type and items back only when
 * the dialog closes with true. On Loaded, the group's display names fill conditionSelector, and
 * previously selected items are checked by their position in the group. Either button runs
 * performAndOrStuff, which checks the count, rebuilds the selection from the checked indexes and
 * sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ConditionGroupDialog.xaml
    /// </summary>
    internal sealed partial class ConditionGroupDialog : DialogWindow
    {
        // Input
        private ConditionGroup conditionGroup;

        // Both input and output
        private List<ConditionTreeItem> selectedConditions;

        // Output
        private ConditionGroupType selectedGroupType;

        public ConditionGroupDialog()
        {
            InitializeComponent();
            this.Loaded += this.ConditionGroupWindowLoaded;
        }

        public ConditionGroup GetConditionGroup()
        {
            return this.conditionGroup;
        }

        public void SetConditionGroup(ConditionGroup value)
        {
            this.conditionGroup = value;
        }

        public List<ConditionTreeItem> GetSelectedItems()
        {
            return this.selectedConditions;
        }

        public void SetSelectedItems(List<ConditionTreeItem> value)
        {
            this.selectedConditions = value;
        }

        public ConditionGroupType GetGroupType()
        {
            return this.selectedGroupType;
        }

        public void SetGroupType(ConditionGroupType value)
        {
            this.selectedGroupType = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing with a resize grip lets the user resize the dialog instead of having
            // it follow its content.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void ConditionGroupWindowLoaded(
            object sender,
            EventArgs e)
        {
            try
            {
                WpfUtil.RemoveWindowMinimizeButton(this);
                WpfUtil.RemoveWindowMaximizeButton(this);

                // Conditions to test
                if (this.GetConditionGroup() != null)
                {
                    // Checkbox i corresponds to Items[i]; performAndOrStuff relies on this order
                    // to map checked indexes back to items.
                    this.conditionSelector.AddItems(this.GetConditionGroup().Items.Select(ci => ci.DisplayName));
                }

                // Conditions already selected
                if (this.GetSelectedItems() != null)
                {
                    // Each preselected item is turned into its position in the group; an item not
                    // found there yields -1 from IndexOf, which is passed on unchanged.
                    this.conditionSelector.SetCheckedIndexes(
                        new List<int>(this.GetSelectedItems().Select(ci => this.getIndexOfConditionInConditionGroupToTest(ci))));
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void or_ButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.performAndOrStuff(ConditionGroupType.Or);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void and_ButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.performAndOrStuff(ConditionGroupType.And);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
            }
        }

        private void performAndOrStuff(ConditionGroupType selectedGroupType)
        {
            // Stored first because the "not all" message below names the chosen type.
            this.SetGroupType(selectedGroupType);

            if (this.conditionSelector.GetCheckedIndexes().Count < 2)
            {
                this.conditionSelector.FocusFirstItem();
                MessageBoxUtil.ErrorMessageBox(ResourceKeys.RuleSelectMoreThan);
                return;
            }

            // Example with four items: checking two or three passes, while checking one or all
            // four shows an error and keeps the dialog open.
            if (this.conditionSelector.GetCheckedIndexes().Count == this.GetConditionGroup().Items.Count)
            {
                this.conditionSelector.FocusFirstItem();
                MessageBoxUtil.ErrorMessageBox(string.Format(ResourceKeys.RuleNotAllFor, EnumUtil.GetEnumDescription(this.GetGroupType())));
                return;
            }

            // A fresh list, filled in checked-index order, so the caller's original list is left
            // as it was.
            this.SetSelectedItems(new List<ConditionTreeItem>());
            foreach (int selectedIndex in this.conditionSelector.GetCheckedIndexes())
            {
                this.GetSelectedItems().Add(this.GetConditionGroup().Items[selectedIndex]);
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        public static bool EditConditions(
            ConditionGroup conditionGroup, // input
            ref List<ConditionTreeItem> currentlySelectedConditions, // input and output
            out ConditionGroupType selectedGroupType, // output
            System.Windows.Window owner = null)
        {
            // Instantiate the dialog box
            ConditionGroupDialog conditionGroupDialog = new ConditionGroupDialog();
            conditionGroupDialog.SetConditionGroup(conditionGroup);
            conditionGroupDialog.SetSelectedItems(currentlySelectedConditions);
            conditionGroupDialog.Owner = owner;

            // An out parameter must be assigned on every path, so Or is the value callers see when
            // the dialog is cancelled.
            selectedGroupType = ConditionGroupType.Or;
            // ShowDialog blocks until the dialog closes; a window closed without setting
            // DialogResult yields false here.
            bool result = conditionGroupDialog.ShowDialog().Value;

            if (result)
            {
                selectedGroupType = conditionGroupDialog.GetGroupType();
                // On cancel, the ref list still points at the caller's original list.
                currentlySelectedConditions = conditionGroupDialog.GetSelectedItems();
            }

            return result;
        }

        private int getIndexOfConditionInConditionGroupToTest(ConditionTreeItem condition)
        {
            return this.GetConditionGroup().Items.IndexOf(condition);
        }
    }
}
