/*
 * A workspace canvas item that shows one Chart inside a ChartContentView (ContentView) under a
 * title bar. It passes selection, title-bar, context-menu and resize events between the canvas and
 * the chart view. Edits from the view arrive as ChangeRecorder sequences and pass through
 * ApplyChange. ApplyChange marks the workspace as changed, publishes an ItemChangedEventArgs and
 * invalidates chart output. It then refreshes the navigator and UI, or only the content view,
 * depending on whether the sequence contains a chart. The chart reference lives in m_chart and the
 * selection flag in m_isSelected; both are read by most members here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Morph.Controls;
using Morph.Controls.Workspace;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Charting;

namespace App.Views
{
	/// <summary>
	/// Interaction logic for ChartWorkspaceItem.xaml
	/// </summary>
	internal sealed partial class ChartWorkspaceItem : WorkspaceObjectControl
	{
		#region Constructors

		public ChartWorkspaceItem (WorkspaceCanvas p_workspace) : base(p_workspace)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to the one-argument constructor runs InitializeComponent first, so m_titleBar
		/// and ContentView exist before the title bar is set up and the chart is bound into the
		/// view.
		/// </summary>
		public ChartWorkspaceItem (Chart p_chart, WorkspaceCanvas p_workspace) : this(p_workspace)
		{
			InitializeTitleBar(m_titleBar);
			SetChart(p_chart);
			Workspace = p_workspace;
			BindChart(p_chart);
			Title = ((ModelObject) p_chart).Name;
			SetInitialSize(p_chart);
		}

		#endregion
		#region Public properties

		/// <summary>
		/// Represents whether this workspace object is currently selected
		/// </summary>
		public override bool IsSelected {
			get
			{
				return m_isSelected;
			}
			// The setter keeps the title bar highlight and the border effect in step with the
			// flag, and moves keyboard focus into the content view when the item becomes selected.
			set
			{
				m_isSelected = value;
				
				m_titleBar.IsSelected = m_isSelected;
				
				if (m_isSelected)
				{
					Border.Effect = SelectedBorderEffect;
					
					ContentView.Focus();
				}
				else
					Border.Effect = null;
			}
		}

		public Chart GetChart ()
		{
			return m_chart;
		}

		private void SetChart (Chart p_chart)
		{
			m_chart = p_chart;
		}

		/// <summary>
		/// The handler is removed before the selected item is cleared, so the reset does not raise
		/// OnSelectionChanged. It is then added back once, so calling BindChart again does not
		/// subscribe twice.
		/// </summary>
		public void BindChart (Chart p_chart)
		{
			ContentView.Bind(p_chart.Core, p_chart);
			GetContentView().SelectionChanged -= OnSelectionChanged;
			SetViewState(null);
			GetContentView().SelectionChanged += OnSelectionChanged;
		}
		
		/// <summary>
		/// The view state is simply the content view's selected item; passing null to SetViewState
		/// clears the selection.
		/// </summary>
		public object GetViewState ()
		{
			return ContentView.GetSelectedItem();
		}

		public void SetViewState (object p_item)
		{
			ContentView.SetSelectedItem(p_item);
		}

		public ViewOptions GetViewOptions ()
		{
			return ContentView.GetViewOptions();
		}
		
		public override ModelObject ModelObject { get { return GetChart(); } }
		 
		public ChartContentView GetContentView ()
		{
			return ContentView;
		}

		/// <summary>
		/// Minimum width in pixels. 
		/// </summary>
		public override int MinWidth
		{
			get
			{
				return 50;
			}
		}
		/// <summary>
		/// Minimum height in pixels. 
		/// </summary>
		public override int MinHeight
		{
			// UpdateLayout forces a WPF layout pass, so the title and grid heights summed below
			// reflect the current layout.
			get
			{
				UpdateLayout();
				
				return TitleHeight + MinContentHeight;
			}
		}

		/// <summary>
		/// Missing inputs or outputs and an action without errors are passed as null. A collapsed
		/// item is snapped back to MinHeight after the refresh.
		/// </summary>
		public override void Refresh ()
		{
			ContentView.RefreshUi(Action.FirstInput != null ? Action.FirstInput.Dataset : null, Action.FirstOutput?.Dataset, Action.HasErrors ? Action.GetErrors() : null, true);
			
			if (State == ModelObjectState.Collapsed)
				Height = MinHeight;
		}
		
		/// <summary>
		/// Uses the single-flag refresh of the content view; ApplyChange calls this instead of the
		/// full work-area refresh when the change sequence contains a chart.
		/// </summary>
		public void RefreshAdvanced ()
		{
			ContentView.RefreshUi(false);
		}

		public override ActionBase Action { get { return GetChart().Action; } }

		public override ModelObjectState State
		{
			get
			{
				return base.State;
			}
			set
			{
				base.State = value;
				
				// Resize the schema grid so that when exiting the collapsed state it becomes the correct size.
				ContentView.ResizeGrid(value != ModelObjectState.Collapsed);
			}
		}

		public override int MinContentHeight
		{
			get
			{
				return ContentView.GetMinGridHeight();
			}
		}

		/// <summary>
		/// While grids are loading, the connector sits at half the grid height plus the header
		/// height, e.g. a 200 px grid with 30 px headers gives 130. Otherwise it sits at half of
		/// MinContentHeight with integer division, e.g. 91 gives 45.
		/// </summary>
		public override int ConnectorTop
		{
			get
			{
				if (ContentView.AreGridsBeingLoaded())
					return (int) (ContentView.GetGridHeight() / 2.0 + ContentView.GetUiHeadersHeight());
				else
					return MinContentHeight / 2;
			}
		}
		
		public override void HideBorder ()
		{
			Border.BorderThickness = new Thickness(0);
			Border.Effect = null;
		}

		public override void ShowBorder ()
		{
			Border.BorderThickness = new Thickness(1);

			// Restores the 1 px border and puts back the selection effect only if the item is
			// selected; HideBorder removes both.
			Border.Effect = m_isSelected ? SelectedBorderEffect : null;
		}
		
		public override void FocusOverride ()
		{
			ContentView.Focus();
		}
		
		/// <summary>
		/// True only when view options exist and have data, and some field of the first output
		/// dataset refers to the given meta column.
		/// </summary>
		public override bool UsesMetaColumn(MetaColumn p_metaColumn)
		{
			return GetViewOptions() != null && GetViewOptions().HasData() 
				&& Action.FirstOutput.Dataset.Fields.Any(p_field => p_field.MetaColumn == p_metaColumn);
		}

		/// <summary>
		/// Selects the corresponding data series in the tree view corresponding to the selected section
		/// </summary>
		/// <remarks>This is useful when locating a selected section in the workspace view and wanting to indicate to the user what actual data series it corresponds to</remarks>
		/// <param name="p_item">The selected section</param>
		public void OnSeriesClicked (ChartElement2 p_item)
		{
			// A null item, or one whose Tag is neither a Series nor a Category, is ignored.
			if (p_item != null)
			{
				var seriesItem = p_item.Tag as Series;

				if (seriesItem != null)
				{
					GetContentView().ShowSeriesPropertyGrid(seriesItem);

					// If auto refresh is enabled it causes selecting a row to give focus to the window which causes the clicked on workspace object to be reselected
					// This effectively sets focus back to the property grid that was just switched to show the parameters after you clicked a node
					// As far as the user knows this is a deselection and will cause them to wonder why no analysis is appearing. This fixes it.
					if (WorkArea.Navigator.IsAutoRefreshEnabled())
					{
						WorkArea.Navigator.Refresh();
					}
				}
				else
				{
					var categoryItem = p_item.Tag as Category;

					if (categoryItem != null)
						GetContentView().ShowUniversePropertyGrid();
				}
			}
		}

        #endregion
		#region Events handlers

		/// <summary>
		/// Clears the content view's selected item before the base class handles the title click.
		/// </summary>
		protected override void OnTitleMouseDown (MouseButtonEventArgs e)
		{
			ContentView.SetSelectedItem(null);
			base.OnTitleMouseDown(e);
		}
		
		/// <summary>
		/// Menu entries are shown according to the work area's current mode. View data is enabled
		/// only when the view options hold data, and auto fit only when the chart action's output
		/// is valid.
		/// </summary>
		private void OnTitleContextMenuOpening (object p_sender, ContextMenuEventArgs e)
		{
			OpenInAnalysisMenuItem.SetVisibility(!WorkArea.IsInAnalysisView());
			MenuItemViewOutput.SetVisibility(WorkArea.IsOutputMode());
			MenuItemManageAnalyses.SetVisibility(!WorkArea.IsOutputMode());

			ViewDataMenuItem.IsEnabled = GetViewOptions().HasData();
			MenuItemAutoFit.IsEnabled = GetChart().Action.IsOutputValid;
		}
		
		private void OnCreateMenuItemClick (object p_sender, RoutedEventArgs e)
		{
			WorkArea.CreateFromSelection();
		}
		
		private void OnAutoFitMenuItemClick (object p_sender, RoutedEventArgs e)
		{
			ContentView.AutoFit();
		}
		
		private void OnViewDataMenuItemClick (object p_sender, RoutedEventArgs e)
		{
			ContentView.ShowData();
		}

		private void OnOpenInAnalysisMenuItemClick (object p_sender, RoutedEventArgs e)
		{
			OpenInAnalysisView();
		}
		
		private void OnOpenInModuleDiagramMenuItemClick (object p_sender, RoutedEventArgs e)
		{
			ShowInModuleDiagram();
		}

		private void OnOpenInAnalysisViewClick (object p_sender, RoutedEventArgs e)
		{
			m_titleBar.OpenInAnalysisView();
		}

		private void OnViewOutputMenuItemClick (object sender, RoutedEventArgs e)
		{
			WorkArea.ViewOutput();
		}

		private void OnManageAnalysesMenuItemClick (object sender, RoutedEventArgs e)
		{
			WorkArea.ManageAnalyses(false);
		}
		
		private void OnViewLogMenuItemClick (object sender, RoutedEventArgs e)
		{
			WorkArea.ViewLog();
		}


		/// <summary>
		/// The payload is wrapped as a tuple of this chart and the original object before it is
		/// forwarded, so listeners receive the chart together with the item.
		/// </summary>
		private void OnSelectionChanging (object p_sender, CancelObjectEventArgs e)
		{
			e.Object = new Tuple<Chart, object>(GetChart(), e.Object);
			OnSelectionChanging(e);
		}
		
		private void OnSelectionChanged (object p_sender, EventArgs e)
		{
			OnSelectionChanged();
		}
		
		/// <summary>
		/// When the item is not yet selected, listeners get a cancellable selection-changing event
		/// carrying this item. If one of them cancels, the mouse press is marked handled and does
		/// not reach the content.
		/// </summary>
		private void OnPreviewMouseLeftButtonDown (object p_sender, MouseButtonEventArgs e)
		{
			if (!IsSelected)
			{
				CancelObjectEventArgs e0 = new CancelObjectEventArgs(this);
				OnSelectionChanging(e0);
				e.Handled = e0.Cancel;
			}
		}
		
		/// <summary>
		/// A different non-null table is recorded in the incoming sequence and set on the chart
		/// before the sequence is applied. ApplyChange is called even when nothing was recorded,
		/// and it returns at once for an empty sequence.
		/// </summary>
		private void OnInputSourceTableChanged (object p_sender, ObjectEventArgs<Tuple<ChangeRecorder, Table>> p_e)
		{
			var changeSeqeunce = p_e.Object.Item1;
			var table = p_e.Object.Item2;
			
			if (table != null && GetChart().SourceTable != table)
			{
				changeSeqeunce.Add(GetChart(), StringResources.Get(1620354099), GetChart().SourceTable, table);
				GetChart().SourceTable = table;
			}
			
			ApplyChange(changeSeqeunce, true, true);
		}
		
		private void OnInputAssociationsChanged (object p_sender, ObjectEventArgs<Tuple<ChangeRecorder, Table>> p_e)
		{
			var changeSeqeunce = p_e.Object.Item1;
			var table = p_e.Object.Item2;
			
			if (table != null && GetChart().SourceTable != table)
			{
				changeSeqeunce.Add(GetChart(), StringResources.Get(1620354099), GetChart().SourceTable, table);
				GetChart().SourceTable = table;
			}
			
			ApplyChange(changeSeqeunce, true, true);
		}
		
		/// <summary>
		/// The event's bool only decides whether the navigator refreshes; IsEdited is not set here.
		/// </summary>
		private void OnObjectChanged (object p_sender, ObjectEventArgs<Tuple<ChangeRecorder, bool>> p_e)
		{
			ApplyChange(p_e.Object.Item1, false, p_e.Object.Item2);
		}
		
		/// <summary>
		/// Runs the full change path without a change sequence: mark changed, mark edited,
		/// invalidate, refresh the navigator and UI, run global analysis, then auto-run if the
		/// settings enable it.
		/// </summary>
		public void RecordChange ()
		{
			WorkArea.GetCurrent().IsChanged = true;
			GetChart().Action.IsEdited = true;
			
			GetChart().Invalidate();
			
			WorkArea.Navigator.Refresh();
			
			WorkArea.RefreshUi();
			
			WorkArea.RunGlobalAnalysis();

			if (WorkArea.GetSettings().AutoRun)
				AutoRunner.Run();
		}

		/// <summary>
		/// A null or empty sequence changes nothing. The navigator refresh depends only on
		/// p_updateUi.
		/// </summary>
		public void ApplyChange (ChangeRecorder p_op, bool p_setEdited, bool p_updateUi)
		{
			if (CollectionUtil.IsListNullOrEmpty(p_op))
				return;

			WorkArea.GetCurrent().IsChanged = true;

			EventBus.Apply(new ItemChangedEventArgs(p_op, GetChart()));
			ErrorLogger.InvalidateChartOutputIfChartInvolved(GetChart(), p_op);
			
			if (p_setEdited)
				GetChart().Action.IsEdited = true;

			// When the sequence contains a chart, invalidation, the work-area refresh, global
			// analysis and auto-run are all skipped, and only the content view refreshes via
			// RefreshAdvanced.
			bool chartInOperationGroup = p_op.ContainsChart();
			
			if (!chartInOperationGroup)
				GetChart().Invalidate();
			
			if (p_updateUi)
				WorkArea.Navigator.Refresh();
			
			if (!chartInOperationGroup)
			{
				WorkArea.RefreshUi();

				WorkArea.RunGlobalAnalysis();

				if (WorkArea.GetSettings().AutoRun)
					AutoRunner.Run();
			}
			else
				RefreshAdvanced();
		}

		/// <summary>
		/// The old table is read before being overwritten, so the recorded TableChange holds both
		/// the old and new values. The false flag avoids setting IsEdited twice.
		/// </summary>
		public void ChangeSourceTable (Table p_table)
		{
			GetChart().Action.IsEdited = true;
			
			Table existingTable = GetChart().SourceTable;
			
			GetChart().SourceTable = p_table;
			
			ApplyChange(new ChangeRecorder(new TableChange(GetChart(), StringResources.Get(1620354099), existingTable, p_table)), false, true);
		}
		
		/// <summary>
		/// Any resize marks the workspace as changed, and a collapsed item is held at MinHeight;
		/// OnHeightChanged does the same.
		/// </summary>
		private void OnWidthChanged (object p_sender, EventArgs e)
		{
			WorkArea.GetCurrent().IsChanged = true;
			
			if (State == ModelObjectState.Collapsed)
				Height = MinHeight;
			
			OnLayoutChanged();
		}
		
		private void OnHeightChanged (object p_sender, EventArgs e)
		{
			WorkArea.GetCurrent().IsChanged = true;
			
			if (State == ModelObjectState.Collapsed)
				Height = MinHeight;
			
			OnLayoutChanged();
		}
		
		private void OnTotalHeaderClicked (object p_sender, EventArgs e)
		{
			ProcessTotalCategoryClicked();
		}
		 
		private void ProcessTotalCategoryClicked ()
		{
			GetChart().Invalidate();
		}

		#endregion
		#region Private fields

		private Chart m_chart;
		private bool m_isSelected;

		#endregion
    }
}
