/*
 * Hosts one property editor in a grid docked at the left of a dock panel and chooses which editor
 * to build from the current workspace selection. SetSelection subscribes to the selection's
 * ContentChanged, which runs RefreshEditor; that picks one of the Show methods, and most of them
 * end in SetEditor, which disposes and removes the previous editor, wires up the new one and
 * refreshes it. A side control can be docked next to the editor, and removing it collapses the
 * host; expanding widens the editor to the host's full width, and each real change raises Expanded
 * or Collapsed. A hidden drop label shares the editor's grid cell and accepts dragged
 * transformations that belong to a table. The Is...Shown and Get... accessors test the runtime
 * type of the current editor and return false or null when it doesn't match.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Editors
{
	/// <summary>
	/// Hosts the property editor that matches the current selection.
	/// </summary>
	internal sealed class DesignHostControl : UserControl, IDisposable
	{
		#region Fields

		/// <summary>
		/// The one editor placed in the editor grid; SetEditor disposes and removes it before
		/// putting in the next one, and it stays null until the first SetEditor call.
		/// </summary>
		private DialogBase _editor;
		/// <summary>
		/// Extra control docked beside the editor grid; null means none is shown, and clearing it
		/// collapses the host.
		/// </summary>
		private Control _currentControl;
		private WorkspaceView2 _selection;
		private DockPanel _dockPanel;
		private Grid _editorGrid;
		private TruncatingLabel _dropTarget;
		/// <summary>
		/// Compared in SetExpanded so that Expanded and Collapsed are raised only when the state
		/// really changes.
		/// </summary>
		private bool _expanded;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignHostControl"/> class.
		/// </summary>
		public DesignHostControl()
		{
			this.AllowDrop = true;
			// With LastChildFill, the child added last takes the remaining space: the editor grid
			// is added first here, and any side control is added after it by SetCurrentControl.
			_dockPanel = new DockPanel { LastChildFill = true, Focusable = false };
			_editorGrid = new Grid();
			DockPanel.SetDock(_editorGrid, Dock.Left);
			// The drop label starts collapsed and is shown only through ShowDropTarget.
			_dropTarget = new TruncatingLabel { Text = ResourceStrings.Get(-272401672), Visibility = Visibility.Collapsed };
			_dropTarget.DragEnter += new DragEventHandler(this.DropTargetDragEnterHandler);
			_dropTarget.DragLeave += new DragEventHandler(this.DropTargetDragLeaveHandler);
			_dropTarget.DragOver += new DragEventHandler(this.DropTargetDragOverHandler);
			_dropTarget.Drop += new DragEventHandler(this.DropTargetDropHandler);
			// The label and every editor are placed in the same grid cell 0,0, so they overlap;
			// ShowDropTarget raises the label's z-index to draw it on top.
			WpfUtil.AddToGrid(_dropTarget, _editorGrid, 0, 0, 1, 1);
			_dockPanel.Children.Add(_editorGrid);
			this.Content = _dockPanel;
		}

		#endregion // Constructors

		#region Events

		/// <summary>
		/// Raised when the content of the current editor changes.
		/// </summary>
		public event EventHandler EditorChanged;

		/// <summary>
		/// Raised when the control is expanded.
		/// </summary>
		public event EventHandler Expanded;

		/// <summary>
		/// Raised when the control is collapsed.
		/// </summary>
		public event EventHandler Collapsed;

		#endregion // Events

		#region Methods

		public WorkspaceView2 GetSelection()
		{
			return _selection;
		}

		public void SetSelection(WorkspaceView2 value)
		{
			if (_selection != null)
			{
				_selection.ContentChanged -= new EventHandler(this.SelectionContentChangedHandler);
			}
			_selection = value;
			// The handler is removed from the previous view before it is added here, so each
			// change refreshes the editor once.
			_selection.ContentChanged += new EventHandler(this.SelectionContentChangedHandler);
		}

		/// <summary>
		/// Shows the editor that matches the current selection.
		/// </summary>
		public void RefreshEditor()
		{
			// Outside report mode the checks run in priority order: selected columns, then a
			// selected transformation, then an active table, then an active chart, and otherwise
			// the transformation list. For example, with columns selected while a table is active,
			// the column list is shown, not the table details.
			if (!GetSelection().IsReportSelected())
			{
				if (GetSelection().HasSelectedColumns())
				{
					ShowColumnList();
					return;
				}
				if (GetSelection().GetSelectedTransformation() != null && GetSelection().IsTransformationSelected())
				{
					ShowTransformationProperties();
					return;
				}
				if (GetSelection().GetActiveTableControl() != null)
				{
					ShowTableDetails(false);
					return;
				}
				if (GetSelection().GetActiveChartControl() != null)
				{
					ShowChartProperties();
					return;
				}
				ShowTransformationList();
				return;
			}
			// In report mode an editor is built only when the active designer has a selected
			// object; otherwise the nothing-selected editor is shown.
			if (GetSelection().GetActiveReportDesigner() != null && GetSelection().GetActiveReportDesigner().GetSelectedObjectDesigner() != null)
			{
				ShowReportObjectProperties();
				return;
			}
			ShowNothingSelected();
		}

		public DialogBase GetCurrentEditor()
		{
			return _editor;
		}

		/// <summary>
		/// The workspace and host are set before the new editor is added and refreshed, so Refresh
		/// can use both. Clearing the side control also calls SetExpanded(false), which collapses
		/// the host for the new editor.
		/// </summary>
		private void SetEditor(DialogBase editor)
		{
			if (_editor != null)
			{
				GetCurrentEditor().Dispose();
				_editorGrid.Children.Remove(GetCurrentEditor());
			}
			_editor = editor;
			_editor.SetWorkspace(GetSelection());
			_editor.SetHost(this);
			_editor.AddChangedHandler(new EventHandler(this.EditorContentChangedHandler));
			WpfUtil.AddToGrid(_editor, _editorGrid, 0, 0, 1, 1);
			SetCurrentControl(null);
			_editor.Refresh();
		}

		public Control GetCurrentControl()
		{
			return _currentControl;
		}

		public void SetCurrentControl(Control control)
		{
			if (_currentControl != null)
			{
				_dockPanel.Children.Remove(_currentControl);
			}
			_currentControl = control;
			if (_currentControl != null)
			{
				_dockPanel.Children.Add(_currentControl);
				DockPanel.SetDock(_currentControl, Dock.Left);
				return;
			}
			SetExpanded(false);
		}

		public void ShowTableSelection()
		{
			if (GetSelection().GetActiveTableControl() != null)
			{
				// The table selection editor is preselected with the active table's name, or given
				// null when no table is active.
				SetEditor(new TableSelectionEditor(false, GetSelection().GetActiveTableControl().Table.Name));
				return;
			}
			SetEditor(new TableSelectionEditor(false, null));
		}

		public void ShowColumnList()
		{
			// If the column editor is already shown, it is given the new columns and refreshed
			// instead of being rebuilt.
			if (IsColumnListShown())
			{
				GetColumnList().Columns = GetSelection().GetSelectedColumns();
				((DialogBase)GetColumnList()).Refresh();
				return;
			}
			SetEditor(new ColumnFormatEditor(GetSelection().GetSelectedColumns()));
		}

		public void ShowTransformationList()
		{
			if (IsTransformationListShown())
			{
				((DialogBase)GetTransformationList()).Refresh();
				return;
			}
			SetEditor(new TransformationListEditor());
		}

		public void ShowTableDetails(bool beginEdit)
		{
			if (GetSelection().GetActiveTableControl() == null)
			{
				return;
			}
			// When the table control has its transformation flag set, this call only clears the
			// flag and leaves the editor unchanged.
			if (GetSelection().GetActiveTableControl().IsTransformationSelected)
			{
				GetSelection().GetActiveTableControl().IsTransformationSelected = false;
				return;
			}
			// The same table's details are refreshed in place; a different table gets a new
			// editor.
			if (IsTableDetailsShown() && GetTableDetails().GetTable() == GetSelection().GetActiveTableControl().Table)
			{
				((DialogBase)GetTableDetails()).Refresh();
				return;
			}
			TableDetailsEditor editor = new TableDetailsEditor(GetSelection().GetActiveTableControl().Table);
			// BeginEdit runs before SetEditor, so before the editor is hosted and refreshed.
			if (beginEdit)
			{
				editor.BeginEdit();
			}
			SetEditor(editor);
		}

		public void ShowTransformationProperties()
		{
			// A new dialog is built when none is shown or it edits a different transformation. The
			// editor type is looked up from the transformation's runtime type and created through
			// its parameterless constructor. The dialog is hosted before its inner editor is
			// attached.
			if (!IsTransformationPropertiesShown() || GetTransformationProperties().GetEditor().GetTransformation() != GetSelection().GetSelectedTransformation())
			{
				Type editorType = ImageProvider.GetEditorType(GetSelection().GetSelectedTransformation().GetType());
				TransformationDialog dialog = new TransformationDialog();
				SetEditor(dialog);
				TransformationEditorBase editor = (TransformationEditorBase)Activator.CreateInstance(editorType);
				editor.SetTransformation(GetSelection().GetSelectedTransformation());
				dialog.SetEditor(editor);
				return;
			}
			// The same transformation is still selected, so the existing dialog reloads from the
			// model.
			GetTransformationProperties().RefreshFromModel(true);
		}

		public void ShowChartProperties()
		{
			// A new chart view is always built. The selected element picks the content: none gives
			// ChartDesigner, a Category gives CategoryEditor, a Series gives SeriesEditor, and any
			// other type passes null to SetContent.
			ChartItemView view = new ChartItemView(GetSelection().GetActiveChartControl());
			SetEditor(view);
			ChartPropertiesBase properties = null;
			if (GetSelection().GetActiveChartControl().GetSelectedElement() == null)
			{
				properties = new ChartDesigner();
			}
			else if (GetSelection().GetActiveChartControl().GetSelectedElement() is Category)
			{
				properties = new CategoryEditor((Category)GetSelection().GetActiveChartControl().GetSelectedElement());
			}
			else if (GetSelection().GetActiveChartControl().GetSelectedElement() is Series)
			{
				properties = new SeriesEditor((Series)GetSelection().GetActiveChartControl().GetSelectedElement());
			}
			view.SetContent(properties);
		}

		public void ShowNothingSelected()
		{
			SetEditor(new NothingSelectedEditor());
		}

		/// <summary>
		/// Differs from ShowNothingSelected only by calling ShowHint after the editor is hosted.
		/// </summary>
		public void ShowInitialEditor()
		{
			NothingSelectedEditor editor = new NothingSelectedEditor();
			SetEditor(editor);
			editor.ShowHint();
		}

		public void ShowReportObjectProperties()
		{
			if (GetSelection().GetActiveReportDesigner().GetSelectedObjectDesigner() != null)
			{
				ReportEditor editor = new ReportEditor();
				SetEditor(editor);
				ReportObjectEditorBase objectEditor = null;
				ReportObject reportObject = GetSelection().GetActiveReportDesigner().GetSelectedObjectDesigner().GetReportObject();
				// The inner editor is chosen from the report object's runtime type; any type not
				// listed here leaves objectEditor null.
				if (reportObject is ReportText)
				{
					objectEditor = new TextStyleDialog((ReportText)reportObject);
				}
				else if (reportObject is ReportTitle)
				{
					objectEditor = new ReportTitleEditor((ReportTitle)reportObject);
				}
				else if (reportObject is ReportImage)
				{
					objectEditor = new ReportImageView((ReportImage)reportObject);
				}
				else if (reportObject is ReportTable)
				{
					objectEditor = new ReportTableEditor((ReportTable)reportObject);
				}
				else if (reportObject is ReportChart)
				{
					objectEditor = new ReportChartEditor((ReportChart)reportObject);
				}
				editor.SetObjectEditor(objectEditor);
				return;
			}
			SetEditor(new NothingSelectedEditor());
		}

		public void ShowDatasetList()
		{
			// Unlike ShowTableSelection, this passes true and never preselects a table name.
			SetEditor(new TableSelectionEditor(true, null));
		}

		public void ShowDefaultEditor()
		{
			SetEditor(new EmptyEditor());
		}

		public bool GetExpanded()
		{
			return _expanded;
		}

		public void SetExpanded(bool value)
		{
			if (_expanded == value)
			{
				return;
			}
			// The field is set before SetCurrentControl(null) runs, so the SetExpanded(false) that
			// it calls back stops at the guard above and does not recurse.
			_expanded = value;
			if (_expanded)
			{
				// Expanding fixes the editor's width to the host's current width; collapsing sets
				// NaN, which returns the width to automatic sizing.
				GetCurrentEditor().Width = this.ActualWidth;
				RaiseExpanded();
				return;
			}
			SetCurrentControl(null);
			GetCurrentEditor().Width = double.NaN;
			RaiseCollapsed();
		}

		/// <summary>
		/// Returns null when there is no editor; otherwise returns the editor's Commit result.
		/// </summary>
		public bool? CommitEditing(bool value)
		{
			if (GetCurrentEditor() != null)
			{
				return GetCurrentEditor().Commit(value);
			}
			return null;
		}

		public bool IsCurrentEditorValid()
		{
			// True when no editor is hosted; otherwise the result of the editor's Refresh.
			return GetCurrentEditor() == null || GetCurrentEditor().Refresh();
		}

		public void BeginEditing()
		{
			if (GetCurrentEditor() != null)
			{
				GetCurrentEditor().Commit(true);
			}
		}

		public void EndEditing()
		{
			if (GetCurrentEditor() != null)
			{
				GetCurrentEditor().Refresh();
			}
		}

		public bool IsTransformationPropertiesShown()
		{
			return GetCurrentEditor() is TransformationDialog;
		}

		public bool IsChartElementShown()
		{
			return GetCurrentEditor() is ChartItemView;
		}

		public bool IsTableDetailsShown()
		{
			return GetCurrentEditor() is TableDetailsEditor;
		}

		public bool IsTransformationListShown()
		{
			return GetCurrentEditor() is TransformationListEditor;
		}

		public bool CanEditTransformationList()
		{
			// These checks are false unless the transformation list is shown; if it is, they defer
			// to that list.
			return IsTransformationListShown() && GetTransformationList().CanEdit();
		}

		public bool CanDeleteTransformations()
		{
			return IsTransformationListShown() && GetTransformationList().CanDelete();
		}

		public bool CanCopyTransformations()
		{
			return IsTransformationListShown() && GetTransformationList().CanCopy();
		}

		public bool IsColumnListShown()
		{
			return GetCurrentEditor() is ColumnFormatEditor;
		}

		public bool IsReportShown()
		{
			return GetCurrentEditor() is ReportEditor;
		}

		public bool UsesDataConnectors()
		{
			// True only when transformation properties are shown and the inner editor reports that
			// it uses data connectors.
			return GetPropertyEditor() != null && GetPropertyEditor().UsesDataConnectors;
		}

		/// <summary>
		/// Each typed accessor returns null when a different editor type is shown, so callers must
		/// check for null.
		/// </summary>
		public TransformationListEditor GetTransformationList()
		{
			if (IsTransformationListShown())
			{
				return (TransformationListEditor)GetCurrentEditor();
			}
			return null;
		}

		public TransformationDialog GetTransformationProperties()
		{
			if (IsTransformationPropertiesShown())
			{
				return (TransformationDialog)GetCurrentEditor();
			}
			return null;
		}

		public ChartItemView GetChartElement()
		{
			if (IsChartElementShown())
			{
				return (ChartItemView)GetCurrentEditor();
			}
			return null;
		}

		public TransformationEditorBase GetPropertyEditor()
		{
			if (GetTransformationProperties() != null)
			{
				return GetTransformationProperties().GetEditor();
			}
			return null;
		}

		public TableDetailsEditor GetTableDetails()
		{
			if (IsTableDetailsShown())
			{
				return (TableDetailsEditor)GetCurrentEditor();
			}
			return null;
		}

		public ColumnFormatEditor GetColumnList()
		{
			if (IsColumnListShown())
			{
				return (ColumnFormatEditor)GetCurrentEditor();
			}
			return null;
		}

		/// <summary>
		/// Disposes the current editor.
		/// </summary>
		public void Dispose()
		{
			if (GetCurrentEditor() != null)
			{
				GetCurrentEditor().Dispose();
			}
		}

		public void ShowDropTarget(bool highlighted)
		{
			// The label is made visible and given z-index 1 so it draws above the editor that
			// shares its cell.
			_dropTarget.SetHighlighted(highlighted);
			WpfUtil.SetVisibility(true, new UIElement[] { _dropTarget });
			Panel.SetZIndex(_dropTarget, 1);
		}

		public void HideDropTarget()
		{
			WpfUtil.SetVisibility(false, new UIElement[] { _dropTarget });
		}

		private void SetDropTargetHighlight(bool highlighted)
		{
			_dropTarget.SetHighlighted(highlighted);
		}

		private bool CanAcceptDrop(object sender, DragEventArgs e)
		{
			// Effects is reset to None first, so every rejected case reports no drop. Only a
			// TransformationBase payload with a non-null Table is accepted, and it is given the
			// Move effect.
			e.Effects = DragDropEffects.None;
			if (!e.Data.GetDataPresent(typeof(TransformationBase)))
			{
				return false;
			}
			if (((TransformationBase)e.Data.GetData(typeof(TransformationBase))).Table == null)
			{
				return false;
			}
			e.Effects = DragDropEffects.Move;
			return true;
		}

		protected void RaiseEditorChanged()
		{
			EditorChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseExpanded()
		{
			Expanded?.Invoke(this, EventArgs.Empty);
		}

		protected void RaiseCollapsed()
		{
			Collapsed?.Invoke(this, EventArgs.Empty);
		}

		#region Event Handlers

		private void DropTargetDragEnterHandler(object sender, DragEventArgs e)
		{
			if (CanAcceptDrop(sender, e))
			{
				SetDropTargetHighlight(true);
			}
		}

		private void DropTargetDragLeaveHandler(object sender, DragEventArgs e)
		{
			SetDropTargetHighlight(false);
		}

		private void DropTargetDragOverHandler(object sender, DragEventArgs e)
		{
			// Called only for the Effects it sets; marking the event handled lets that effect
			// stand without other handlers changing it.
			CanAcceptDrop(sender, e);
			e.Handled = true;
		}

		private void DropTargetDropHandler(object sender, DragEventArgs e)
		{
			if (!CanAcceptDrop(sender, e))
			{
				return;
			}
			// Deletes the selection's transformation; the dragged data is not used to find what to
			// delete.
			GetSelection().DeleteSelectedTransformation();
			e.Handled = true;
		}

		private void SelectionContentChangedHandler(object sender, EventArgs e)
		{
			// Every content change of the selection rebuilds or refreshes the editor.
			RefreshEditor();
		}

		private void EditorContentChangedHandler(object sender, EventArgs e)
		{
			// Change notifications from any hosted editor are passed on as this host's
			// EditorChanged.
			RaiseEditorChanged();
		}

		#endregion // Event Handlers

		#endregion // Methods
	}
}
