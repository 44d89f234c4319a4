/*
 * Hosts a condition-tree editor made of a work area plus toolbar buttons and context menus, whose
 * enabled state and actions all go through a named-command ShortcutManager. Each command name is
 * registered with the controls that trigger it. A status handler maps names to work-area or
 * builder checks, and an executed handler maps them to work-area operations or to this class's
 * wrappers, sending any exception to OperationException. Work-area selection and model events, and
 * most public operations, call UpdateCommands and then UpdateControls to refresh button states and
 * the group-type menu header. Subclasses decide how plain and custom conditions are added and
 * whether they may be.
 */
using Morph.CSContracts.Conditions;
using Morph.Wpf.Common.ModelExtensions;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Conditions
{
    internal abstract partial class ConditionBuilder: UserControl
    {
        /// <summary>
        /// Set by DisallowAddCondition and cleared by AllowAddCondition; while true, CanAdd is
        /// false, which turns off Add and, through it, AddCondition and AddCustomCondition as well.
        /// </summary>
        private bool _disallowAddCondition;

        //CommandManager
        public const string AddCommandName = "Add";
        /// <summary>
        /// These names are the keys shared by registration, the status switch and the executed
        /// switch, so a new command needs an entry in each; a name missing from the status switch
        /// falls to its default and is enabled.
        /// </summary>
        public const string AddConditionCommandName = "AddCondition";
        public const string AddCustomConditionCommandName = "AddCustomCondition";
        public const string GroupCommandName = "Group";
        public const string UngroupCommandName = "Ungroup";
        public const string AnnotateCommandName = "Annotate";
        public const string NegateCommandName = "Negate";
        public const string RemoveCommandName = "Remove";
        public const string MoveCommandName = "Move";
        public const string ChangeTypeCommandName = "ChangeType";
        public const string UndoCommandName = "Undo";
        public const string RedoCommandName = "Redo";
        //context commads
        public const string CopyCommandName = "Copy";
        public const string PasteCommandName = "Paste";
        public const string ClearCommandName = "Clear";

        /// <summary>
        /// A field initializer, so the manager exists before the constructor body runs
        /// InitializeCommands.
        /// </summary>
        public ShortcutManager CommandManager = new ShortcutManager();

        public string GetValuesErrorDescription { get; set; } = "Cannot get values. Possible problem: the connection timed out, the connection was interrupted, or the database server was rebooted.";

        public ConditionBuilder()
        {
            // InitializeComponent creates workArea and the named buttons and menus, so it must run
            // before any of them is used below.
            InitializeComponent();

            workArea.SetConditionBuilder(this);
            // The page keeps the token and group menus among the work area's resources, under the
            // names of the work area's menu properties.
            workArea.TokenContextMenu = (ContextMenu)workArea.Resources["TokenContextMenu"];
            workArea.GroupContextMenu = (ContextMenu)workArea.Resources["GroupContextMenu"];
            // Registration reads CanAdd and workArea queries through UpdateCommands, so
            // the work area's builder is set first.
            InitializeCommands();
        }

        /// <summary>
        /// Binds each command name to its controls, makes this control the host, attaches the
        /// status and execution handlers, and then requests a first status pass so the controls
        /// start in the right enabled state. Commands with one control use the overload that takes
        /// a single element and null.
        /// </summary>
        private void InitializeCommands()
        {
            CommandManager.Register(AddCommandName, new UIElement[] { btnAdd, mnuAdd });
            CommandManager.Register(AddConditionCommandName, new UIElement[] { mnuAddCondition, mnuAddConditionContext });
            CommandManager.Register(AddCustomConditionCommandName, new UIElement[] { mnuAddCustomCondition, mnuAddCustomConditionContext });
            CommandManager.Register(GroupCommandName, btnGroup, null);
            CommandManager.Register(UngroupCommandName, btnUngroup, null);
            CommandManager.Register(AnnotateCommandName, new UIElement[] { mnuTokenAnnotate, mnuGroupAnnotate });
            CommandManager.Register(NegateCommandName, new UIElement[] { btnNegate, mnuTokenNegate, mnuGroupNegate });
            CommandManager.Register(RemoveCommandName, new UIElement[] { btnRemove, mnuTokenRemove, mnuGroupRemove });
            CommandManager.Register(MoveCommandName, btnMove, null);
            CommandManager.Register(ChangeTypeCommandName, mnuGroupChange, null);
            CommandManager.Register(UndoCommandName, btnUndo, null);
            CommandManager.Register(RedoCommandName, btnRedo, null);
            CommandManager.Register(CopyCommandName, new UIElement[] { btnCopy, mnuCopy });
            CommandManager.Register(PasteCommandName, new UIElement[] { btnPaste, mnuPaste });
            CommandManager.Register(ClearCommandName, new UIElement[] { btnClear, mnuClear });

            CommandManager.SetHostElement(this);

            CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
            CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));

            UpdateCommands();
        }

        /// <summary>
        /// Subclasses may override this to refresh more state; the base asks the manager to
        /// re-query the registered commands, and commandManager_CommandCanExecute, attached in
        /// InitializeCommands, answers those queries.
        /// </summary>
        public virtual void UpdateCommands()
        {
            CommandManager.RequestAll();
        }

        /// <summary>
        /// Answers a status query for one command name; the bool passed to SetIsHandled is that
        /// command's availability.
        /// </summary>
        private void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
        {
            switch (e.GetMessage())
            {
                case AddCommandName:
                    e.SetIsHandled(CanAdd);
                    break;
                case AddConditionCommandName:
                    // Both kinds of add need the general Add flag as well as the subclass's own
                    // check, so one DisallowAddCondition call turns all three off.
                    e.SetIsHandled(CanAdd && CanAddCondition);
                    break;
                case AddCustomConditionCommandName:
                    e.SetIsHandled(CanAdd && CanAddCustomCondition);
                    break;
                case GroupCommandName:
                    e.SetIsHandled(workArea.CanGroupItems());
                    break;
                case UngroupCommandName:
                    e.SetIsHandled(workArea.CanUngroup());
                    break;
                case AnnotateCommandName:
                    // Annotate is always available, as is any name that is not listed.
                    e.SetIsHandled(true);
                    break;
                case NegateCommandName:
                    e.SetIsHandled(workArea.CanNegateSelectedItem());
                    break;
                case RemoveCommandName:
                    e.SetIsHandled(workArea.CanDeleteSelectedItem());
                    break;
                case MoveCommandName:
                    e.SetIsHandled(workArea.CanDeleteItem());
                    break;
                case ChangeTypeCommandName:
                    e.SetIsHandled(workArea.CanConvertGroup());
                    break;
                case UndoCommandName:
                    e.SetIsHandled(CanUndo);
                    break;
                case RedoCommandName:
                    e.SetIsHandled(CanRedo);
                    break;
                case CopyCommandName:
                    e.SetIsHandled(workArea.CanCopyConditions());
                    break;
                case PasteCommandName:
                    e.SetIsHandled(workArea.CanPasteConditions());
                    break;
                case ClearCommandName:
                    e.SetIsHandled(workArea.CanClear());
                    break;
                default: e.SetIsHandled(true);
                    break;
            }
        }

        /// <summary>
        /// Runs the action for a triggered name. Group, Ungroup, Annotate, Move and ChangeType call
        /// the work area directly, while the others go through this class's methods, which also
        /// refresh command state. Undo and Redo are virtual, so subclass overrides take effect
        /// here.
        /// </summary>
        private void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
        {
            try
            {
                switch (e.GetName())
                {
                    case AddConditionCommandName:
                        AddCondition();
                        break;
                    case AddCustomConditionCommandName:
                        AddCustomCondition();
                        break;
                    case GroupCommandName:
                        workArea.GroupItems();
                        break;
                    case UngroupCommandName:
                        workArea.Ungroup();
                        break;
                    case AnnotateCommandName:
                        workArea.EditNote();
                        break;
                    case NegateCommandName:
                        Negate();
                        break;
                    case RemoveCommandName:
                        Remove();
                        break;
                    case MoveCommandName:
                        workArea.MoveSelectedItem();
                        break;
                    case ChangeTypeCommandName:
                        workArea.ConvertSelectedGroup();
                        break;
                    case UndoCommandName:
                        Undo();
                        break;
                    case RedoCommandName:
                        Redo();
                        break;
                    case CopyCommandName:
                        Copy();
                        break;
                    case PasteCommandName:
                        Paste();
                        break;
                    case ClearCommandName:
                        Clear();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any command are reported through OperationException with no
                // operation name instead of propagating to the command manager.
                OnOperationException(ex);
            }
        }

        /// <summary>
        /// Relabels the group-type item to offer the opposite of the selected group's type: an And
        /// group shows "Switch to make OR", and any other type shows "Switch to make AND". With no
        /// group selected, the header keeps its previous text.
        /// </summary>
        public void UpdateControls()
        {
            //mnuGroupChange
            if (workArea.GetSelectedGroup() != null)
            {
                mnuGroupChange.Header = "Switch to make " + (workArea.GetSelectedGroup().Type == ConditionGroupType.And ? "OR" : "AND");
            }
        }

        public void Close()
        {
            CommandManager.Clear3();
        }

        public Morph.CSContracts.MetaDataset MetaDataset { get; set; }
        public IEnumerable<string> ColumnNames
        {
            // Field names are returned only when MetaDataset.IsCalculated says the dataset is
            // calculated; otherwise the result is null, and callers must handle that.
            get { return Morph.CSContracts.MetaDataset.IsCalculated(MetaDataset) ? MetaDataset.Dataset.FieldNames : null; }
        }

        /// <summary>
        /// Custom condition editors call GetParameters on this, so it must be set before they open
        /// the expression dialog or insert parameters.
        /// </summary>
        public ParameterEditorBase ParametersProvider { get; set; }

        /// <summary>
        /// Items go to the end of the token context menu, after the built-in ones; the optional
        /// separator is added first.
        /// </summary>
        public void AddTokenMenuItem(MenuItem menuItem, bool insertSeparatorBefore = false)
        {
            if (insertSeparatorBefore) cmnuToken.Items.Add(new Separator());
            cmnuToken.Items.Add(menuItem);
        }

        /// <summary>
        /// index counts the toolbar panel's existing children; an index greater than their count
        /// makes Insert throw.
        /// </summary>
        public void AddToolbarItem(Control ctl, int index)
        {
            pnlCommands.Children.Insert(index, ctl);
        }

        /// <summary>
        /// Selection changes only refresh command and menu state.
        /// </summary>
        private void workArea_SelectionChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            UpdateControls();
        }

        /// <summary>
        /// Refreshing first means the builder's own controls are current before ModelChanged
        /// listeners run.
        /// </summary>
        private void workArea_ModelChanged(object sender, EventArgs e)
        {
            UpdateCommands();
            UpdateControls();

            OnModelChanged(e);
        }

        private void workArea_DataChangedExplicit(object sender, EventArgs e)
        {
            OnDataChangedExplicit(e);
        }

        /// <summary>
        /// Work-area failures reach OperationException the same way that command failures do.
        /// </summary>
        private void workArea_OperationException(object sender, ExceptionEventArgs2 e)
        {
            OnOperationException(e);
        }

        #region Public API

        /// <summary>
        /// Both getting and setting go straight to the work area; the builder keeps no copy of the
        /// tree.
        /// </summary>
        public ConditionTree ConditionTree
        {
            get { return workArea.GetConditionTree(); }
            set { workArea.SetConditionTree(value); }
        }

        /// <summary>
        /// Unlike Validate, this does not refresh condition state before the check.
        /// </summary>
        public bool IsValid
        {
            get { return workArea.HasNoConditions(); }
        }

        private bool CanAdd
        {
            get { return !_disallowAddCondition; }
        }

        /// <summary>
        /// Copies the dragged column's name, expression fields, missing flag and both type forms
        /// into a new column, then its image. Subclasses may override this to map more.
        /// </summary>
        public virtual ConditionColumn ColumnFromDragObject(DragColumn columnObj)
        {
            ConditionColumn column = new ConditionColumn()
            {
                Name = columnObj.Name,
                IsExpression = columnObj.IsExpression,
                Type = columnObj.GetColumnType(),
                IsMissing = columnObj.IsMissing,
                NativeType = columnObj.GetTypeName(),
                Expression = columnObj.Expression
            };
            column.SetWpfImage(columnObj.Image);
            return column;
        }

        /// <summary>
        /// Remove, Negate, Clear and Paste each run the work-area operation and then refresh both
        /// commands and controls, because the selection or the groups may have changed.
        /// </summary>
        public void Remove()
        {
            workArea.DeleteSelectedItem();
            UpdateCommands();
            UpdateControls();
        }

        public void Negate()
        {
            workArea.NegateSelectedItem();
            UpdateCommands();
            UpdateControls();
        }

        public void Clear()
        {
            workArea.Clear();
            UpdateCommands();
            UpdateControls();
        }

        /// <summary>
        /// Only commands are re-queried, since copying leaves the tree as it was but Paste's
        /// availability may change.
        /// </summary>
        public void Copy()
        {
            workArea.CopyConditions();
            UpdateCommands();
        }

        public void Paste()
        {
            workArea.PasteConditions();
            UpdateCommands();
            UpdateControls();
        }

        public void RenameExpression(string oldName, string newName)
        {
            workArea.RenameExpression(oldName, newName);
        }

        /// <summary>
        /// Redraws the tree and recomputes condition state, then re-queries commands;
        /// UpdateControls is not called.
        /// </summary>
        public void Update()
        {
            workArea.RefreshTree();
            workArea.RefreshConditionsState();
            UpdateCommands();
        }

        /// <summary>
        /// Condition state is refreshed first so that the check sees the current conditions.
        /// </summary>
        public bool Validate()
        {
            workArea.RefreshConditionsState();
            return workArea.HasNoConditions();
        }

        public void PrepareToExternalDragDrop()
        {
            workArea.SelectFirstItem();
        }

        /// <summary>
        /// After a drop, redraws the tree and re-queries commands.
        /// </summary>
        public void UpdateAfterDragDrop()
        {
            workArea.RefreshTree();
            UpdateCommands();
        }

        public void SetOutsideDragControls(params Control[] controls)
        {
            workArea.SetExternalDropTargets(controls);
        }

        /// <summary>
        /// Refreshes at once so the Add buttons and menus change immediately.
        /// </summary>
        public void DisallowAddCondition()
        {
            _disallowAddCondition = true;
            UpdateCommands();
            UpdateControls();
        }

        public void AllowAddCondition()
        {
            _disallowAddCondition = false;
            UpdateCommands();
            UpdateControls();
        }

        public event EventHandler DataChangedExplicit;
        public event EventHandler ModelChanged;
        public event ErrorEventHandler OperationException;

        /// <summary>
        /// Host-supplied: given a token and a flag, it returns a task that produces a dataset of
        /// values, and CancelGetValuesCallback is the matching way to abort it.
        /// </summary>
        public Func<ConditionToken, bool, System.Threading.Tasks.Task<FSContracts.Dataset>> GetValuesCallback { get; set; }
        public Action CancelGetValuesCallback { get; set; }

        /// <summary>
        /// CanAddCondition and CanAddCustomCondition are combined with CanAdd in the status
        /// handler.
        /// </summary>
        public abstract void AddCondition();
        public abstract void AddCustomCondition();
        public abstract bool CanAddCondition { get; }
        public abstract bool CanAddCustomCondition { get; }
        public virtual bool PreFilterValues { get; set; }
        public bool CanUndo { get { return workArea.CanUndo(); } }
        /// <summary>
        /// Undo and Redo re-query commands afterwards but do not call UpdateControls.
        /// </summary>
        public virtual void Undo()
        {
            workArea.Undo();
            UpdateCommands();
        }
        public bool CanRedo { get { return workArea.CanRedo(); } }
        public virtual void Redo()
        {
            workArea.Redo();
            UpdateCommands();
        }
        #endregion

        #region On ..
        /// <summary>
        /// Raising an event with no subscribers does nothing.
        /// </summary>
        protected virtual void OnDataChangedExplicit(EventArgs e)
        {
            DataChangedExplicit?.Invoke(this, e);
        }

        protected virtual void OnModelChanged(EventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }

        protected virtual void OnOperationException(ExceptionEventArgs2 e)
        {
            OperationException?.Invoke(this, e);
        }

        /// <summary>
        /// Wraps a raw exception with an optional operation name; the command handler passes none.
        /// </summary>
        protected virtual void OnOperationException(Exception ex, string operation = null)
        {
            OnOperationException(new ExceptionEventArgs2(ex, operation));
        }
        #endregion
    }
}
