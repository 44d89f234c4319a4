/*
 * Provides the abstract base for condition-tree editor controls. The host supplies settings
 * through setters: metadata, context, dataset loader, refresh action, caption and editing flags.
 * Tree operations are forwarded to Controller, which is registered with the control in the
 * constructor. Menu and toolbar click handlers catch any exception and report it through
 * ErrorOccurred2, so it does not propagate. Several operations call UpdateControlStates
 * afterwards, and derived classes supply the add/remove actions and the CanAddItems/CanEditItems
 * rules used there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
	internal abstract partial class ConditionEditorBase : UserControl
	{
		/// <summary>
		/// Set only by DisableEditing and EnableEditing. When true, the parameter panel and group
		/// header are disabled and the add/edit checks are skipped.
		/// </summary>
		private bool _readOnly;
		private MetaDataset _meta;
		private ParameterProvider _context;
		private Func<ConditionToken, bool, Task<Dataset>> _datasetLoader;
		private Action _refreshAction;
		private bool _editingEnabled;
		/// <summary>
		/// Stays as the caption until SetCaption replaces it.
		/// </summary>
		private string _caption = "Command";

		public ConditionEditorBase()
		{
			InitializeComponent();
			// Runs after InitializeComponent, so the named XAML elements already exist when
			// Controller receives this control.
			Controller.vez(this);
		}

		#region abstract methods

		public abstract void AddCondition();
		public abstract void RemoveCondition();
		public abstract bool CanAddItems();
		public abstract bool CanEditItems();

		#endregion

		/// <summary>
		/// Enables or disables the toolbar and context menu entries.
		/// </summary>
		public virtual void UpdateControlStates()
		{
			// In read-only mode the add and edit menu items are not re-evaluated and keep their
			// last enabled state.
			WpfUtil.EnableControls(!_readOnly, ParameterPanel, GroupHeaderMenuItem);
			if (!_readOnly)
			{
				WpfUtil.EnableControls(CanAddItems(), AddItemMenuItem, AddGroupMenuItem);
				WpfUtil.EnableControls(CanEditItems(), EditItemMenuItem, EditGroupMenuItem);
			}
			//toolbar
			FilterToggle.IsEnabled = Controller.vgw();
			// These toolbar states depend only on Controller, whether or not the control is
			// read-only.
			GroupToggle.IsEnabled = Controller.vgz();
			ExpressionToggle.IsEnabled = Controller.vgp();
			WpfUtil.EnableControls(Controller.vgq(), ClearToggle, MoveDownMenuItem, ClearSelectionMenuItem);
			WpfUtil.EnableControls(Controller.vgu(), SortToggle, MoveUpMenuItem, SelectAllMenuItem);
			UndoToggle.IsEnabled = Controller.vjg();
			RedoToggle.IsEnabled = Controller.vji();
			WpfUtil.EnableControls(Controller.vhh(), AddButton, GroupAddButtonItem);
			WpfUtil.EnableControls(Controller.vhj(), EditButton, GroupEditButtonItem);
			WpfUtil.EnableControls(Controller.vgm(), DeleteButton, GroupDeleteButtonItem);
			//contextmenu
			ShowExpressionMenuItem.IsEnabled = Controller.vhc();

			if (Controller.vgd() != null)
			{
				// Shows "Remove Condition" or "Remove Group" depending on the item's type. The
				// header is left unchanged when there is no such item.
				ShowExpressionMenuItem.Header = "Remove " + (Controller.vgd().Type == ConditionGroupType.Condition ? "Condition" : "Group");
			}
		}

		public MetaDataset GetMetaDataset() => _meta;
		public void SetMetaDataset(MetaDataset meta) => _meta = meta;
		public IEnumerable<string> GetFieldNames()
		{
			// Returns null rather than an empty sequence when the metadata is not calculated, so
			// callers must check for null.
			if (MetaDataset.IsCalculated(GetMetaDataset()) == false) 
				return null;
			
			return GetMetaDataset().Dataset.FieldNames;
		}

		public ParameterProvider GetContext() => _context;
		public void SetContext(ParameterProvider context) => _context = context;

		#region context menu event handlers

		private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Any exception is reported through ErrorOccurred2 with a null log id; the other
				// handlers follow the same pattern.
				Controller.vhf();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void ShowExpressionMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Controller.vhd();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void ExpandSelectedMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ExpandSelected();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void CollapseSelectedMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CollapseSelected();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void InvertSelectionMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				InvertSelection();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void MoveSelectedDownMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveSelectedDown();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void MoveSelectedUpMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveSelectedUp();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		public void AppendContextMenuItem(MenuItem mi, bool withSeparator)
		{
			// The optional separator goes just before the new item; both are appended to the end
			// of the menu.
			if(withSeparator)
				ParameterContextMenu.Items.Add(new Separator());
			ParameterContextMenu.Items.Add(mi);
		}
		private void AddConditionMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				AddCondition();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void RemoveMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				RemoveCondition();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		#endregion

		private void FilterToggle_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Controller.vgx();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void GroupToggle_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Controller.vha();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void SortToggle_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CollapseSelected();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void ClearToggle_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ExpandSelected();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void ExpressionToggle_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Controller.vhb();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void undoMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Undo();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void redoMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Redo();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				InvertSelection();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveSelectedDown();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}
		private void removeButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MoveSelectedUp();
			}
			catch (Exception ex)
			{
				RaiseError(ex, null);
			}
		}

		public void InsertControl(Control control, int index)
		{
			// The index is a position among ContentPanel's existing children.
			ContentPanel.Children.Insert(index, control);
		}

		private void UserControl_LoadNow(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		private void UserControl_ChangedNow(object sender, EventArgs e)
		{
			// The states are refreshed before Refreshed2 fires, so subscribers see the updated
			// enabled controls.
			UpdateControlStates();
			RaiseRefreshed(e);
		}
		private void UserControl_PreviewNow(object sender, EventArgs e)
		{
			RaiseValueChanged(e);
		}

		private void UserControl_Error(object sender, ErrorEventArgs e)
		{
			RaiseError(e);
		}

		public ConditionTree GetConditionTree()
		{
			return Controller.vfa();
		}

		public void SetConditionTree(ConditionTree e)
		{
			Controller.vfb(e);
		}

		public bool IsTreeValid()
		{
			return Controller.vfl();
		}

		/// <summary>
		/// DisplayName starts as a copy of Name. Derived editors can override this method to map
		/// drag data differently.
		/// </summary>
		public virtual ConditionColumn CreateColumnFromDrag(IConditionColumnDragObject e)
		{
			return new ConditionColumn
			{
				Name = e.Name,
				DisplayName = e.Name,
				IsExpression = e.IsExpression,
				Type = e.Type,
				IsMissing = e.IsMissing,
				NativeType = e.NativeType,
				Expression = e.Expression,
				Image = e.Image
			};
		}

		public void ExpandSelected()
		{
			Controller.vgt();
			UpdateControlStates();
		}

		public void CollapseSelected()
		{
			Controller.vgv();
			UpdateControlStates();
		}

		public void MoveSelectedUp()
		{
			Controller.vgn();
			UpdateControlStates();
		}

		public void InvertSelection()
		{
			// Unlike the neighbouring move and expand methods, this does not call
			// UpdateControlStates afterwards.
			Controller.vhi();
		}

		public void MoveSelectedDown()
		{
			Controller.vhk();
			UpdateControlStates();
		}

		public void RenameCondition(string oldName, string newName)
		{
			Controller.vfo(oldName, newName);
		}

		public void ResetTree()
		{
			// Makes the same Controller call as ApplyTree, then the call that ValidateTree makes
			// before it reads validity.
			Controller.vhn();
			Controller.vfi();
		}

		public bool ValidateTree()
		{
			Controller.vfi();
			// Validity is read only after the preceding Controller call, and it uses the same
			// result as IsTreeValid.
			return Controller.vfl();
		}

		public void SaveTree()
		{
			Controller.vht();
		}

		public void ApplyTree()
		{
			Controller.vhn();
		}

		public void InsertControls(Control[] controls)
		{
			Controller.vjb(controls);
		}

		/// <summary>
		/// Changes only _readOnly; _editingEnabled is a separate flag reached through
		/// IsEditingEnabled.
		/// </summary>
		public void DisableEditing()
		{
			_readOnly = true;
			UpdateControlStates();
		}

		public void EnableEditing()
		{
			_readOnly = false;
			UpdateControlStates();
		}

		public string GetCaption() => _caption;

		public void SetCaption(string e) => _caption = e;

		public Func<ConditionToken, bool, Task<Dataset>> GetDatasetLoader() => _datasetLoader;
		public void SetDatasetLoader(Func<ConditionToken, bool, Task<Dataset>> e) => _datasetLoader = e;
		public Action GetRefreshAction() => _refreshAction;
		public void SetRefreshAction(Action e) => _refreshAction = e;

		/// <summary>
		/// Virtual and independent of _readOnly, so derived classes decide what this flag controls.
		/// </summary>
		public virtual bool IsEditingEnabled() => _editingEnabled;
		public virtual void SetEditingEnabled(bool e) => _editingEnabled = e;

		/// <summary>
		/// Uses the same Controller queries that enable UndoToggle and RedoToggle.
		/// </summary>
		public bool CanUndo() => Controller.vjg();
		public virtual void Undo() => Controller.vjh();
		public bool CanRedo() => Controller.vji();
		public virtual void Redo() => Controller.vjj();

		#region event handlers

		public event EventHandler ValueChanged;
		public event EventHandler Refreshed2;
		/// <summary>
		/// Receives every exception caught by the click handlers above.
		/// </summary>
		public event ErrorEventHandler2 ErrorOccurred2;

		protected virtual void RaiseValueChanged(EventArgs e)
		{
			// Nothing happens when there is no subscriber.
			ValueChanged?.Invoke(this, e);
		}

		protected virtual void RaiseRefreshed(EventArgs e)
		{
			Refreshed2?.Invoke(this, e);
		}

		protected virtual void RaiseError(ErrorEventArgs e)
		{
			ErrorOccurred2?.Invoke(this, e);
		}
		protected virtual void RaiseError(Exception e, string targetLogId)
		{
			// The click handlers pass a null log id.
			RaiseError(new ErrorEventArgs(e, targetLogId));
		}
#endregion
	}
}
