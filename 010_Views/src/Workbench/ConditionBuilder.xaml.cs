/*
 * Hosts a WPF editor for condition trees that hands almost every user action to a presenter and
 * keeps toolbar rows, buttons and context-menu items enabled according to what that presenter
 * reports. The constructor builds the visual tree, caches items from three context-menu resources,
 * gives those menus to the presenter and then attaches itself to it. Click handlers run presenter
 * calls or thin wrappers inside try/catch and turn any exception into an ErrorRaised event.
 * Handlers named for presenter events refresh the enabled state and re-raise Changed, Modified and
 * ErrorRaised to outside listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Workbench
{
    internal abstract partial class ConditionEditorBase : UserControl
    {
        /// <summary>
        /// Set by Suspend and cleared by Resume; while true, UpdateMenuState disables groupRow
        /// whatever CanEditRows returns.
        /// </summary>
        private bool _isSuspended;
        private MenuItem _viewGroupMenuItem;
        private MenuItem _groupTypeMenuItem;
        private MenuItem _moveUpMenuItem;
        private MenuItem _deleteMenuItem;
        private MenuItem _columnViewGroupMenuItem;
        private MenuItem _columnMoveUpMenuItem;
        private MenuItem _columnDeleteMenuItem;
        private MenuItem _clearMenuItem;
        private MenuItem _duplicateMenuItem;
        private MenuItem _moveDownMenuItem;
        /// <summary>
        /// Async loader that takes a condition token and a flag and yields a dataset; this class
        /// only stores and returns it, and nothing here invokes it.
        /// </summary>
        private System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> _dataLoader;
        /// <summary>
        /// Stored and returned unchanged; nothing in this class runs it.
        /// </summary>
        private System.Action _pendingAction;
        private bool _readOnly;
        private string _title = "DEFAULT_CONDITION";
        /// <summary>
        /// Runs when groupRow is clicked; each concrete editor supplies the action, and any
        /// exception it throws is reported through ErrorRaised.
        /// </summary>
        public abstract void ExecuteSelection();
        /// <summary>
        /// Read only by UpdateMenuState, where it is combined with the suspended flag to decide
        /// whether groupRow is enabled.
        /// </summary>
        public abstract bool CanEditRows();
        public ConditionEditorBase()
        {
            // Must come first: the context-menu resources and named controls used below come from
            // the XAML that this call loads.
            InitializeComponent();
            InitializeContextMenus();
            // Attaching happens after the menus have been handed over in InitializeContextMenus,
            // so the presenter already holds them when it is attached.
            presenter.Attach(this);
            // Keeps the container itself from taking keyboard focus, so focus lands on the
            // controls inside it.
            this.Focusable = false;
        }
        /// <summary>
        /// Recomputes every enabled flag from the presenter's current answers and is called after
        /// most row operations and state changes, so toolbar controls and menu items reflect the
        /// latest selection.
        /// </summary>
        public virtual void UpdateMenuState()
        {
            groupRow.IsEnabled = !_isSuspended && CanEditRows();
            firstRow.IsEnabled = presenter.CanAddCondition();
            secondRow.IsEnabled = presenter.CanAddGroup();
            fifthRow.IsEnabled = presenter.CanEditCondition();
            fourthRow.IsEnabled = presenter.CanMoveRowUp();
            thirdRow.IsEnabled = presenter.CanDeleteSelected();
            sixthRow.IsEnabled = presenter.HasSelection();
            seventhRow.IsEnabled = presenter.CanMoveDown();
            applyButton.IsEnabled = presenter.CanClearRows();
            resetButton.IsEnabled = presenter.CanDuplicateRows();
            browseButton.IsEnabled = presenter.CanMoveRowDown();
            // Menu items copy the flag already computed for the toolbar control that runs the same
            // action, so each pair stays in step and each presenter query runs once per refresh.
            _clearMenuItem.IsEnabled = applyButton.IsEnabled;
            _duplicateMenuItem.IsEnabled = resetButton.IsEnabled;
            _moveDownMenuItem.IsEnabled = browseButton.IsEnabled;
            _moveUpMenuItem.IsEnabled = fourthRow.IsEnabled;
            _deleteMenuItem.IsEnabled = thirdRow.IsEnabled;
            _columnMoveUpMenuItem.IsEnabled = fourthRow.IsEnabled;
            _columnDeleteMenuItem.IsEnabled = thirdRow.IsEnabled;
            _groupTypeMenuItem.IsEnabled = presenter.CanToggleGroupType();
            // The header is rewritten only when a root group exists, otherwise it keeps its
            // earlier text; e.g. a root of type And gives "Rule Type: AND", and any other type
            // gives "Rule Type: OR".
            if (presenter.GetRootGroup() != null)
            {
                _groupTypeMenuItem.Header = "Rule Type: " + (presenter.GetRootGroup().Type == Morph.CSContracts.Conditions.ConditionGroupType.And ? "AND" : "OR");
            }
        }
        /// <summary>
        /// The menus live in resources rather than the visual tree, so items are found by name
        /// inside each ContextMenu. A field is tied to its entry only by the string passed here, so
        /// renaming an item in XAML means changing that string; a name that is not found leaves the
        /// field null.
        /// </summary>
        private void InitializeContextMenus()
        {
            var conditionMenu = (ContextMenu) FindResource("ConditionContextMenu");
            _viewGroupMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(conditionMenu, "viewAndOrGroup");
            _groupTypeMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(conditionMenu, "moveUpCondition");
            _moveUpMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(conditionMenu, "moveDownCondition");
            _deleteMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(conditionMenu, "sortConditions");
            var addColumnMenu = (ContextMenu) FindResource("AddColumnContextMenu");
            _columnViewGroupMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(addColumnMenu, "column_viewGroup");
            _columnMoveUpMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(addColumnMenu, "column_removeGroup");
            _columnDeleteMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(addColumnMenu, "column_removeGroupAndDescendants");
            var columnMenu = (ContextMenu) FindResource("ColumnContextMenu");
            _clearMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(columnMenu, "column_changeColumnSource");
            _duplicateMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(columnMenu, "column_deleteColumn");
            _moveDownMenuItem = (MenuItem) LogicalTreeHelper.FindLogicalNode(columnMenu, "column_convertColumnType");
            // These are the same menu instances whose items were cached above, so enabled flags
            // set in UpdateMenuState show up in the menus the presenter uses.
            presenter.SetConditionContextMenu(conditionMenu);
            presenter.SetAddColumnContextMenu(addColumnMenu);
            presenter.SetColumnContextMenu(columnMenu);
        }
        /// <summary>
        /// Like every click handler below, catches any exception and reports it as ErrorRaised with
        /// a null scenario instead of letting it reach the WPF dispatcher.
        /// </summary>
        private void ViewGroupMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { presenter.ViewGroup(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void GroupTypeMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { presenter.ToggleGroupType(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { DeleteSelected(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void MoveUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { MoveRowUp(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void ClearMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { ClearRows(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void DuplicateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { DuplicateRows(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void MoveDownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try { MoveRowDown(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        /// <summary>
        /// Looks up the same resource key as InitializeContextMenus, so the item joins the menu the
        /// presenter was given; when requested, the separator is placed before the new item.
        /// </summary>
        public void AddContextMenuItem(MenuItem item, bool addSeparator)
        {
            var menu = (ContextMenu) FindResource("AddColumnContextMenu");
            if (addSeparator) { menu.Items.Add(new Separator()); }
            menu.Items.Add(item);
        }
        private void GroupRow_Click(object sender, RoutedEventArgs e)
        {
            try { ExecuteSelection(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void FirstRow_Click(object sender, RoutedEventArgs e)
        {
            try { presenter.AddCondition(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void SecondRow_Click(object sender, RoutedEventArgs e)
        {
            try { presenter.AddGroup(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        /// <summary>
        /// Shares MoveRowUp with the move-up menu item, so both paths refresh menu state
        /// afterwards.
        /// </summary>
        private void FourthRow_Click(object sender, RoutedEventArgs e)
        {
            try { MoveRowUp(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void ThirdRow_Click(object sender, RoutedEventArgs e)
        {
            try { DeleteSelected(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void FifthRow_Click(object sender, RoutedEventArgs e)
        {
            try { presenter.EditCondition(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void SixthRow_Click(object sender, RoutedEventArgs e)
        {
            try { RefreshCache(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        /// <summary>
        /// Calls MoveDown, a separate presenter operation from MoveRowDown, and gated by
        /// CanMoveDown rather than CanMoveRowDown.
        /// </summary>
        private void SeventhRow_Click(object sender, RoutedEventArgs e)
        {
            try { MoveDown(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        /// <summary>
        /// Runs the same ClearRows action as the clear menu item, whose enabled flag is copied from
        /// this button.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try { ClearRows(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            try { DuplicateRows(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            try { MoveRowDown(); }
            catch (Exception ex)
            {
                RaiseError(ex, null);
            }
        }
        /// <summary>
        /// The index goes straight to the panel: Count appends, and a value outside 0..Count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void InsertRow(Control control, int index)
        {
            conditionsPanel.Children.Insert(index, control);
        }
        private void Presenter_StateChanged(object sender, EventArgs e)
        {
            UpdateMenuState();
        }
        /// <summary>
        /// A modification refreshes enabled state before notifying listeners; a plain change
        /// (below) only re-raises.
        /// </summary>
        private void Presenter_Modified(object sender, EventArgs e)
        {
            UpdateMenuState();
            RaiseModified(e);
        }
        private void Presenter_Changed(object sender, EventArgs e)
        {
            RaiseChanged(e);
        }
        /// <summary>
        /// Forwards the presenter's own event args, so the exception and scenario reach listeners
        /// unchanged.
        /// </summary>
        private void Presenter_ErrorRaised(object sender, ExceptionEventArgs e)
        {
            RaiseError(e);
        }
        public Morph.CSContracts.Conditions.ConditionTree GetConditionTree()
        {
            return presenter.GetConditionTree();
        }
        public void SetConditionTree(Morph.CSContracts.Conditions.ConditionTree tree)
        {
            presenter.SetConditionTree(tree);
        }
        public bool HasChanges()
        {
            return presenter.HasChanges();
        }
        /// <summary>
        /// DisplayName starts out equal to Name; the method is virtual so an editor can build
        /// columns differently from the same drag data.
        /// </summary>
        public virtual Morph.CSContracts.Conditions.ConditionColumn CreateConditionColumn(Morph.CSContracts.Conditions.IConditionColumnDragObject dragObject)
        {
            return new Morph.CSContracts.Conditions.ConditionColumn
            {
                Name = dragObject.Name, 
                DisplayName = dragObject.Name, 
                IsExpression = dragObject.IsExpression, 
                Type = dragObject.Type, 
                IsMissing = dragObject.IsMissing, 
                NativeType = dragObject.NativeType, 
                Expression = dragObject.Expression, 
                Image = dragObject.Image
            };
        }
        /// <summary>
        /// Row-changing wrappers refresh menu state after the presenter acts so flags match the new
        /// positions and selection; ClearRows, RefreshCache and MoveDown do not call
        /// UpdateMenuState themselves.
        /// </summary>
        public void DeleteSelected()
        {
            presenter.DeleteSelected();
            UpdateMenuState();
        }
        public void MoveRowUp()
        {
            presenter.MoveRowUp();
            UpdateMenuState();
        }
        public void MoveRowDown()
        {
            presenter.MoveRowDown();
            UpdateMenuState();
        }
        public void ClearRows()
        {
            presenter.ClearRows();
        }
        public void DuplicateRows()
        {
            presenter.DuplicateRows();
            UpdateMenuState();
        }
        public void RenameColumn(string oldName, string newName)
        {
            presenter.RenameColumn(oldName, newName);
        }
        /// <summary>
        /// The selection is reset before validation runs.
        /// </summary>
        public void ApplyChanges()
        {
            presenter.ResetSelection();
            presenter.Validate();
        }
        /// <summary>
        /// Validates first, so the returned flag reflects the state after validation.
        /// </summary>
        public bool ValidateAndCheck()
        {
            presenter.Validate();
            return presenter.HasChanges();
        }
        public void ClearAll()
        {
            presenter.ClearAll();
        }
        public void ResetSelection()
        {
            presenter.ResetSelection();
        }
        public void AddControls(Control[] controls)
        {
            presenter.AddControls(controls);
        }
        /// <summary>
        /// Only groupRow depends on this flag; every other control is still enabled by the
        /// presenter's answers.
        /// </summary>
        public void Suspend()
        {
            _isSuspended = true;
            UpdateMenuState();
        }
        public void Resume()
        {
            _isSuspended = false;
            UpdateMenuState();
        }
        public string GetTitle()
        {
            return _title;
        }
        public void SetTitle(string value)
        {
            _title = value;
        }
        public System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> GetDataLoader()
        {
            return _dataLoader;
        }
        public void SetDataLoader(System.Func<Morph.CSContracts.Conditions.ConditionToken, bool, System.Threading.Tasks.Task<Morph.FSContracts.Dataset>> value)
        {
            _dataLoader = value;
        }
        public System.Action GetPendingAction()
        {
            return _pendingAction;
        }
        public void SetPendingAction(System.Action value)
        {
            _pendingAction = value;
        }
        /// <summary>
        /// Stored only; nothing in this class reads it when enabling controls or handling clicks.
        /// </summary>
        public virtual bool IsReadOnly()
        {
            return _readOnly;
        }
        public virtual void SetReadOnly(bool value)
        {
            _readOnly = value;
        }
        public bool HasSelection()
        {
            return presenter.HasSelection();
        }
        public virtual void RefreshCache()
        {
            presenter.RefreshCache();
        }
        public bool CanMoveDown()
        {
            return presenter.CanMoveDown();
        }
        public virtual void MoveDown()
        {
            presenter.MoveDown();
        }
        public event EventHandler Changed;
        public event EventHandler Modified;
        public event ErrorEventHandler ErrorRaised;
        /// <summary>
        /// The null-conditional call makes raising with no subscribers a no-op.
        /// </summary>
        protected virtual void RaiseChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }
        protected virtual void RaiseModified(EventArgs e)
        {
            Modified?.Invoke(this, e);
        }
        protected virtual void RaiseError(ExceptionEventArgs e)
        {
            ErrorRaised?.Invoke(this, e);
        }
        /// <summary>
        /// Wraps the exception with its scenario label; every click handler in this class passes
        /// null.
        /// </summary>
        protected virtual void RaiseError(Exception e, string scenario)
        {
            RaiseError(new ExceptionEventArgs(e, scenario));
        }
    }
}
