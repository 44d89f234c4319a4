/*
 * Abstract WPF control that edits a condition tree by passing button and menu clicks to its
 * controller and then recomputing which buttons and menu items are enabled. Each click handler
 * wraps its action in try/catch and reports failures through ErrorRaised, so exceptions are not
 * thrown back into WPF event dispatch. UpdateControlStates combines the lock flag set by
 * LockEditing and UnlockEditing, the subclass's CanEditGroups and CanEditItems checks, and the
 * controller's Can* queries. It runs after each editing action and whenever the controller reports
 * a selection change. The control also stores a metadataset, title, dataset loader, action and
 * busy flag, which callers set and read back through plain accessors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using static Morph.CSContracts.Table;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.ComponentModel;
using System.Threading.Tasks;
using Morph.Server.Sdk;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ConditionControl.xaml
    /// </summary>
    internal abstract partial class ConditionControl
    {
        /// <summary>
        /// Read by GetFieldNames, which yields field names only when MetaDataset.IsCalculated
        /// accepts this value.
        /// </summary>
        private MetaDataset parentDataset;
        private string title;
        /// <summary>
        /// Only stored and returned by the dataset loader accessors; nothing in this class invokes
        /// it.
        /// </summary>
        private Func<ConditionToken, bool, Task<Dataset>> datasetFunc;
        private Action freeDataset;
        private bool isBusy;

        public ConditionControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, so the controller is linked to this control once the
            // component has been initialized.
            this.controller.SetOwner(this);
        }

        /// <summary>
        /// Subclass hooks: AddItem and AddLookupRow back the add-row clicks, and the two Can*
        /// checks are consulted only while editing is unlocked.
        /// </summary>
        public abstract void AddItem();
        public abstract void AddLookupRow();
        public abstract bool CanEditGroups();
        public abstract bool CanEditItems();

        /// <summary>
        /// True while editing is locked: LockEditing sets it and UnlockEditing clears it, and each
        /// then calls UpdateControlStates.
        /// </summary>
        private bool RefreshCapable = false;
        /// <summary>
        /// Refreshes the UI
        /// </summary>
        public virtual void UpdateControlStates()
        {
            // The editor toggle and edit menu item are enabled only while editing is unlocked.
            WpfUtil.EnableControls(!this.RefreshCapable,
                this.editorToggle, this.editMenuItem);

            // While locked, the add, undo, remove and redo items are not touched here, so they
            // keep the enabled state they had when the lock was applied.
            if (!this.RefreshCapable)
            {
                // The add and undo items are gated by CanEditGroups, and the remove and redo items
                // by CanEditItems.
                WpfUtil.EnableControls(this.CanEditGroups(),
                    this.addMenuItem, this.undoMenuItem);
                WpfUtil.EnableControls(this.CanEditItems(),
                    this.removeMenuItem, this.redoMenuItem);
            }

            // The remaining controls follow the controller's queries whether or not editing is
            // locked.
            this.operatorBox.IsEnabled = this.controller.CanInsertOperator();
            this.valueBox.IsEnabled = this.controller.CanInsertValue();
            this.fieldBox.IsEnabled = this.controller.CanInsertField();
            WpfUtil.EnableControls(this.controller.CanDeleteSelected(), this.leftBox, this.groupDeleteMenuItem, this.deleteMenuItem);
            WpfUtil.EnableControls(this.controller.CanPasteItems(), this.rightBox, this.groupPasteMenuItem, this.pasteMenuItem);
            // Each of these two buttons is enabled by the same controller check its click handler
            // relies on: negateBox runs Validate, which by default copies, and groupBox runs
            // Paste.
            this.negateBox.IsEnabled = this.controller.CanCopy();
            this.groupBox.IsEnabled = this.controller.CanPaste();
            WpfUtil.EnableControls(this.controller.CanMoveUp(), this.moveUpButton, this.moveUpMenuItem);
            WpfUtil.EnableControls(this.controller.CanMoveDown(), this.moveDownButton, this.moveDownMenuItem);
            WpfUtil.EnableControls(this.controller.CanEditSelected(), this.deleteButton, this.clearMenuItem);
            this.groupHeaderMenuItem.IsEnabled = this.controller.CanAddRow();
            // When there is no current group the header keeps its previous text. Otherwise an And
            // group gives "Insert Into And Group" and any other type gives "Insert Into Or Group".
            if (null != this.controller.GetCurrentGroup())
            {
                this.groupHeaderMenuItem.Header = "Insert Into " + (this.controller.GetCurrentGroup().Type == ConditionGroupType.And ? "And" : "Or") + " Group";
            }
        }

        public MetaDataset GetMetaDataset()
        {
            return parentDataset;
        }

        public void SetMetaDataset(MetaDataset value)
        {
            parentDataset = value;
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the metadataset is not calculated, so
        /// callers must check for null.
        /// </summary>
        public IEnumerable<string> GetFieldNames()
        {
            if (MetaDataset.IsCalculated(this.GetMetaDataset()))
            {
                return this.GetMetaDataset().Dataset.FieldNames;
            }
            else
            {
                return null;
            }
        }

        #region Button Clicks and other UI

        private void addGroup_Click(object sender, RoutedEventArgs e)
        {
            // Every click handler below follows this pattern: run one action and pass any
            // exception to OnException with a null message.
            try
            {
                controller.AddGroup();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void addRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                controller.AddRow();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void contextMenuItemDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeleteItems();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void contextMenuItemPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteItems();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void contextMenuItemMoveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveItemUp();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void contextMenuItemMoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveItemDown();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        /// <summary>
        /// Passing newItem as true puts a separator before the item, which starts a new visual
        /// section in the tree's context menu.
        /// </summary>
        public void AppendContextItem(MenuItem menuItem, bool newItem)
        {
            if (newItem)
            {
                this.treeContextMenu.Items.Add(new Separator());
            }
            this.treeContextMenu.Items.Add(menuItem);
        }

        private void AddRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddItem();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void AddLookupRow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddLookupRow();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void operatorBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.controller.InsertOperator();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void valueBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.controller.InsertValue();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void rightBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PasteItems();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void leftBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeleteItems();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void fieldBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.controller.InsertField();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void negateBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Validate();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void groupBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Paste();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void buttonMoveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveItemUp();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void buttonMoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MoveItemDown();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EditItem();
            }
            catch (Exception x) { this.OnException(x, null); }
        }

        /// <summary>
        /// The index must lie between 0 and the panel's current child count, or the collection's
        /// Insert throws ArgumentOutOfRangeException.
        /// </summary>
        public void InsertControl(Control control, int index)
        {
            this.controlsPanel.Children.Insert(index, control);
        }

        private void controller_SelectionChanged(object sender, EventArgs e)
        {
            UpdateControlStates();
        }

        private void BackToCallingControl_Click(object sender, EventArgs e)
        {
            // Control states are refreshed before Refreshed is raised, so handlers see the current
            // enabled states.
            UpdateControlStates();
            OnRefreshed(e);
        }

        private void encodingConfigurationControl_CloseButtonClick(object sender, EventArgs e)
        {
            OnChanged(e);
        }

        private void conditionTree_Exception(object sender, ErrorEventArgs e)
        {
            this.OnException(e);
        }

        #endregion

        public ConditionTree GetConditionTree()
        {
            return this.controller.GetConditionTree();
        }

        public void SetConditionTree(ConditionTree conditionTree)
        {
            this.controller.SetConditionTree(conditionTree);
        }

        public bool HasConditions()
        {
            return this.controller.HasConditions();
        }

        public virtual ConditionColumn CreateColumn(IConditionColumnDragObject column)
        {
            // DisplayName starts out equal to Name; subclasses can override to build the column
            // differently.
            return new ConditionColumn
            {
                Name = column.Name,
                DisplayName = column.Name,
                IsExpression = column.IsExpression,
                Type = column.Type,
                IsMissing = column.IsMissing,
                NativeType = column.NativeType,
                Expression = column.Expression,
                Image = column.Image
            };
        }

        /// <summary>
        /// Each editing wrapper runs one controller action and then refreshes control states,
        /// because the action can change the selection and what is allowed next.
        /// </summary>
        public void DeleteItems()
        {
            this.controller.DeleteSelected();
            this.UpdateControlStates();
        }

        public void PasteItems()
        {
            this.controller.PasteItems();
            this.UpdateControlStates();
        }

        public void EditItem()
        {
            this.controller.EditSelected();
            this.UpdateControlStates();
        }

        /// <summary>
        /// Like MoveItemDown, this refreshes control states afterwards.
        /// </summary>
        public void MoveItemUp()
        {
            this.controller.MoveUp();
            this.UpdateControlStates();
        }

        public void MoveItemDown()
        {
            this.controller.MoveDown();
            this.UpdateControlStates();
        }

        public void AddNamedItem(string name, string value)
        {
            // Unlike the editing wrappers, this wrapper and the ones that follow do not call
            // UpdateControlStates.
            this.controller.AddNamedItem(name, value);
        }

        /// <summary>
        /// The filter is reset before Refresh, so the refresh runs without the previous filter.
        /// </summary>
        public void ResetSelection()
        {
            this.controller.ResetFilter();
            this.controller.Refresh();
        }

        /// <summary>
        /// HasConditions is read only after Refresh, so the result reflects the refreshed tree.
        /// </summary>
        public bool RefreshAndCheck()
        {
            this.controller.Refresh();
            return this.controller.HasConditions();
        }

        public void ApplyEdits()
        {
            this.controller.ApplyEdits();
        }

        public void ResetFilter()
        {
            this.controller.ResetFilter();
        }

        public void AttachControls(Control[] controls)
        {
            this.controller.AttachControls(controls);
        }

        public void LockEditing()
        {
            this.RefreshCapable = true;
            this.UpdateControlStates();
        }

        public void UnlockEditing()
        {
            this.RefreshCapable = false;
            this.UpdateControlStates();
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public Func<ConditionToken, bool, Task<Dataset>> GetDatasetLoader()
        {
            return datasetFunc;
        }

        public void SetDatasetLoader(Func<ConditionToken, bool, Task<Dataset>> value)
        {
            datasetFunc = value;
        }

        /// <summary>
        /// Returns the action stored by SetRefreshAction.
        /// </summary>
        public Action GetRefreshAction()
        {
            return freeDataset;
        }

        public void SetRefreshAction(Action value)
        {
            freeDataset = value;
        }

        /// <summary>
        /// Virtual so subclasses can attach behaviour to busy changes; this class itself never
        /// reads the flag.
        /// </summary>
        public virtual bool GetIsBusy()
        {
            return isBusy;
        }

        public virtual void SetIsBusy(bool value)
        {
            isBusy = value;
        }

        public bool CanCopy()
        {
            return this.controller.CanCopy();
        }

        /// <summary>
        /// The default implementation copies through the controller; the negateBox click calls this
        /// method.
        /// </summary>
        public virtual void Validate()
        {
            this.controller.Copy();
        }

        public bool CanPaste()
        {
            return this.controller.CanPaste();
        }

        public virtual void Paste()
        {
            this.controller.Paste();
        }

        public event EventHandler Changed;

        public event EventHandler Refreshed;

        public event ErrorHandler ErrorRaised;

        protected virtual void OnChanged(EventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            Changed?.Invoke(this, e);
        }

        protected virtual void OnRefreshed(EventArgs e)
        {
            Refreshed?.Invoke(this, e);
        }

        protected virtual void OnException(ErrorEventArgs args)
        {
            ErrorRaised?.Invoke(this, args);
        }

        /// <summary>
        /// Wraps the exception and message into ErrorEventArgs; the click handlers in this class
        /// always pass a null message.
        /// </summary>
        protected virtual void OnException(Exception exception, string message)
        {
            OnException(new ErrorEventArgs(exception, message));
        }
    }
}
