using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Morph.Controls.DataGrid;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Charting;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Global;
using Morph.Workflow.Workspace;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace AnalysisPanel
{
	internal sealed class ChartWorkspaceControl : WorkspaceObjectControl, IComponentConnector
	{
		private Chart chart;

		private bool isSelected;

		internal Border selectionBorder;

		internal TitleBarControl titleBar;

		internal MenuItem copyMenuItem;

		internal MenuItem resetMenuItem;

		internal MenuItem hasSelectionMenuItem;

		internal MenuItem openAnalysisMenuItem;

		internal MenuItem showInDiagramMenuItem;

		internal MenuItem autoAlignMenuItem;

		internal MenuItem moveToGroupMenuItem;

		internal MenuItem moveToNewGroupMenuItem;

		internal MenuItem removeMenuItem;

		internal ChartPanel chartPanel;

		private bool contentLoaded;

		public override bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
				titleBar.IsSelected = isSelected;
				if (isSelected)
				{
					selectionBorder.Effect = SelectedBorderEffect;
					chartPanel.Focus();
				}
				else
				{
					selectionBorder.Effect = null;
				}
			}
		}

		public override ModelObject ModelObject => GetChart();

		public SelectionState GetSelectionState()
		{
			return chartPanel.afts();
		}

		public override int MinWidth => 50;

		public override int MinHeight
		{
			get
			{
				UpdateLayout();
				return TitleHeight + MinContentHeight;
			}
		}

		public override ActionBase Action => GetChart().Action;

		public override ModelObjectState State
		{
			get
			{
				return base.State;
			}
			set
			{
				base.State = value;
				chartPanel.aftd(value != ModelObjectState.Collapsed);
			}
		}

		public override int MinContentHeight => chartPanel.aftb();

		public override int ConnectorTop
		{
			get
			{
				if (!chartPanel.afum())
				{
					return MinContentHeight / 2;
				}
				return (int)(chartPanel.afun() / 2.0 + chartPanel.afuo());
			}
		}

		public ChartWorkspaceControl(Morph.Workflow.Workspace.WorkspaceControl workspace)
			: base(workspace)
		{
			InitializeComponent();
			chartPanel.aftn(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView);
			chartPanel.aftp(WorkspaceObjectControl.AreColumnsFromTableOrDatasetView);
			chartPanel.aftr(HandleDropDataGridColumnsOnLegend);
			chartPanel.aftk(ControlFactory.hzf(ResourceStrings.hfd(-472265852), delegate
			{
				WorkflowAppControl.ToolWindowManager.hoc(chartPanel.afti());
			}), 2, handledEventsToo: true);
			chartPanel.aftl(ControlFactory.hzf(ResourceStrings.hfd(-472265852), (object sender, RoutedEventArgs e) => OpenToolWindow(sender, e)), 4, handledEventsToo: true);
		}

		public ChartWorkspaceControl(Chart chart, Morph.Workflow.Workspace.WorkspaceControl workspace)
			: this(workspace)
		{
			InitializeTitleBar(titleBar);
			SetChart(chart);
			Workspace = workspace;
			BindChart(chart);
			Title = chart.Name;
			SetInitialSize(chart);
		}

		public Chart GetChart()
		{
			return chart;
		}

		private void SetChart(Chart value)
		{
			chart = value;
		}

		public ChartPanel GetChartPanel()
		{
			return chartPanel;
		}

		public void BindChart(Chart value)
		{
			chartPanel.afsx(value.Core, value);
			GetChartPanel().dje_zRG74HDWS_ejd -= dje_zJ28CBCUSELKTZ2DD78AEA_ejd;
			SetSelectedObject(null);
			GetChartPanel().dje_zRG74HDWS_ejd += dje_zJ28CBCUSELKTZ2DD78AEA_ejd;
		}

		protected override void OnTitleMouseDown(MouseButtonEventArgs e)
		{
			chartPanel.afth(null);
			base.OnTitleMouseDown(e);
		}

		private void dje_zKZ7PSU8CTKTA5W6KAP8ZQ_ejd(object sender, ContextMenuEventArgs e)
		{
			WpfUtil.SetVisibility(!WorkArea.AnalysisMode, openAnalysisMenuItem);
			WpfUtil.SetVisibility(WorkArea.CanMoveSelectedModelObjectToGroup, moveToGroupMenuItem);
			WpfUtil.SetVisibility(!WorkArea.CanMoveSelectedModelObjectToGroup, moveToNewGroupMenuItem);
			hasSelectionMenuItem.IsEnabled = GetSelectionState().est();
			resetMenuItem.IsEnabled = GetChart().Action.IsOutputValid;
		}

		private void CopyMenuItem_Click(object sender, RoutedEventArgs e)
		{
			WorkArea.CopySelectedObject();
		}

		private void HasSelectionMenuItem_Click(object sender, RoutedEventArgs e)
		{
			chartPanel.afur();
		}

		private void OpenAnalysisMenuItem_Click(object sender, RoutedEventArgs e)
		{
			OpenInAnalysisView();
		}

		private void ShowInDiagramMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ShowInModuleDiagram();
		}

		private void AutoAlignMenuItem_Click(object sender, RoutedEventArgs e)
		{
			titleBar.BeginEdit();
		}

		private void MoveToGroupMenuItem_Click(object sender, RoutedEventArgs e)
		{
			WorkArea.MoveSelectedModelObjectToGroup();
		}

		private void dje_zQEVEBGBZWCZWYHVTKGD6E_ejd(object sender, CancelObjectEventArgs e)
		{
			e.Object = new Tuple<Chart, object>(GetChart(), e.Object);
			OnSelectionChanging(e);
		}

		private void dje_zJ28CBCUSELKTZ2DD78AEA_ejd(object sender, EventArgs e)
		{
			OnSelectionChanged();
			if (WorkArea.SideBar.ysw())
			{
				WorkArea.SideBar.ytl().SelectTabByObject(chartPanel.aftg());
			}
		}

		private void dje_z2ATS5B2JT37ZQM6UGSKN5_ejd(object sender, MouseButtonEventArgs e)
		{
			if (!IsSelected)
			{
				CancelObjectEventArgs c = new CancelObjectEventArgs(this);
				OnSelectionChanging(c);
				e.Handled = c.Cancel;
			}
		}

		private void dje_zATWQLCNL56AGGRXJDD22E_ejd(object sender, ObjectEventArgs<Tuple<PropertyChangeList, List<DataGridColumn>>> e)
		{
			PropertyChangeList t = e.Object.Item1;
			List<DataGridColumn> s = e.Object.Item2;
			if (s != null)
			{
				Table table = ControlFocusHelper.kuj(s);
				if (table != null && GetChart().SourceTable != table)
				{
					t.hmw(GetChart(), ResourceStrings.hfd(-472210972), GetChart().SourceTable, table);
					GetChart().SourceTable = table;
				}
			}
			HandleChangeSet(t, allowRun: true, dontLog: false);
		}

		private void dje_zAZL4HB2LJLUVHEKFTSTFV_ejd(object sender, ObjectEventArgs<Tuple<PropertyChangeList, List<DataGridColumn>>> e)
		{
			PropertyChangeList t = e.Object.Item1;
			List<DataGridColumn> s = e.Object.Item2;
			if (s != null)
			{
				Table table = ControlFocusHelper.kuj(s);
				if (table != null && GetChart().SourceTable != table)
				{
					t.hmw(GetChart(), ResourceStrings.hfd(-472210972), GetChart().SourceTable, table);
					GetChart().SourceTable = table;
				}
			}
			HandleChangeSet(t, allowRun: true, dontLog: false);
		}

		private void dje_zG5HJS424DRXMXYQ_ejd(object sender, ObjectEventArgs<Tuple<PropertyChangeList, bool>> e)
		{
			HandleChangeSet(e.Object.Item1, e.Object.Item2, dontLog: false);
		}

		public void MarkChanged()
		{
			WorkArea.Project.IsChanged = true;
			GetChart().Action.IsEdited = true;
			GetChart().Invalidate();
			WorkArea.SideBar.yss();
			WorkArea.RefreshObjectControls();
			WorkArea.CreateConnectors();
			if (WorkArea.Module.AutoRun)
			{
				AutoRunService.jkf();
			}
		}

		public void HandleChangeSet(PropertyChangeList changes, bool allowRun, bool dontLog)
		{
			if (!changes.hmx())
			{
				return;
			}
			WorkArea.Project.IsChanged = true;
			if (!dontLog)
			{
				ActionHistory2.iui(new ActionRequest(changes, GetChart()));
				string text = ResourceStrings.hfd(-472265806) + GetChart().Name + ResourceStrings.hfd(-472251823) + GetChart().Module.DisplayName + ResourceStrings.hfd(-472204184);
				text += StringUtil.JoinStringList(((IEnumerable<ChangeItem>)changes).Select((ChangeItem g) => g.msd().GetType().Name + ResourceStrings.hfd(-472215343) + g.msf()), ResourceStrings.hfd(-472219396));
				Loggers.Ui.Debug(text);
			}
			if (!changes.hmu())
			{
				chartPanel.afsx(GetChart().Core, GetChart());
				GetChart().Action.IsEdited = true;
				GetChart().Invalidate();
			}
			if (allowRun)
			{
				WorkArea.SideBar.yss();
			}
			if (!changes.hmu())
			{
				WorkArea.RefreshObjectControls();
				WorkArea.CreateConnectors();
				if (WorkArea.Module.AutoRun)
				{
					AutoRunService.jkf();
				}
			}
			else
			{
				chartPanel.afsy(GetChart().Core);
				RefreshPanel();
			}
		}

		public void ChangeSourceTable(Table table)
		{
			Table sourceTable = GetChart().SourceTable;
			GetChart().SourceTable = table;
			HandleChangeSet(new PropertyChangeList(new ChangeItem(GetChart(), ResourceStrings.hfd(-472210972), sourceTable, table)), allowRun: true, dontLog: false);
		}

		private void dje_zCMZBBNM288LNWJTGU2SA2_ejd(object sender, EventArgs e)
		{
			WorkArea.Project.IsChanged = true;
			if (State == ModelObjectState.Collapsed)
			{
				Height = MinHeight;
			}
			OnLayoutChanged();
		}

		private void dje_z6NDSHSAV8D66END9Y2PCR_ejd(object sender, EventArgs e)
		{
			WorkArea.Project.IsChanged = true;
			if (State == ModelObjectState.Collapsed)
			{
				Height = MinHeight;
			}
			OnLayoutChanged();
		}

		private void dje_zUC8YNB3WKC7BQU4TNJPJV_ejd(object sender, EventArgs e)
		{
			InvalidateChart();
		}

		private void InvalidateChart()
		{
			GetChart().Invalidate();
		}

		private void OpenToolWindow(object sender, RoutedEventArgs e)
		{
			WorkflowAppControl.ToolWindowManager.hoc(chartPanel.aftj());
		}

		public object GetSelectedObject()
		{
			return chartPanel.aftg();
		}

		public void SetSelectedObject(object value)
		{
			chartPanel.afth(value);
		}

		public void RefreshPanel()
		{
			chartPanel.afsz(runIncomplete: false);
		}

		public override void Refresh()
		{
			chartPanel.afsz((Action.FirstInput == null) ? null : Action.FirstInput.Dataset, (Action.FirstOutput != null) ? ((IDataset)Action.FirstOutput.Dataset) : null, Action.HasErrors ? Action.GetErrors() : null, setFocus: true);
			if (State == ModelObjectState.Collapsed)
			{
				Height = MinHeight;
			}
		}

		public override void HideBorder()
		{
			selectionBorder.BorderThickness = new Thickness(0.0);
			selectionBorder.Effect = null;
		}

		public override void ShowBorder()
		{
			selectionBorder.BorderThickness = new Thickness(1.0);
			selectionBorder.Effect = ((!isSelected) ? null : SelectedBorderEffect);
		}

		public override void FocusOverride()
		{
			chartPanel.Focus();
		}

		public override bool UsesMetaColumn(MetaColumn metaColumn)
		{
			return GetSelectionState() != null && GetSelectionState().est() && GetChart().Action.FirstOutput.Dataset.Fields.Any((Field field) => field.MetaColumn == metaColumn);
		}

		public void HandleTreeSelection(LegendItem item)
		{
			if (item == null)
			{
				return;
			}
			if (item.Tag is Series series)
			{
				GetChartPanel().aftu(series);
				if (WorkArea.SideBar.ysw())
				{
					WorkArea.SideBar.yss();
				}
			}
			else if (item.Tag is Category)
			{
				GetChartPanel().afua();
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!contentLoaded)
			{
				contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.hfd(-472265780), UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				selectionBorder = (Border)target;
				break;
			case 2:
				titleBar = (TitleBarControl)target;
				break;
			case 3:
				copyMenuItem = (MenuItem)target;
				copyMenuItem.Click += CopyMenuItem_Click;
				break;
			case 4:
				resetMenuItem = (MenuItem)target;
				resetMenuItem.Click += delegate
				{
					chartPanel.afuq();
				};
				break;
			case 5:
				hasSelectionMenuItem = (MenuItem)target;
				hasSelectionMenuItem.Click += HasSelectionMenuItem_Click;
				break;
			case 6:
				openAnalysisMenuItem = (MenuItem)target;
				openAnalysisMenuItem.Click += OpenAnalysisMenuItem_Click;
				break;
			case 7:
				showInDiagramMenuItem = (MenuItem)target;
				showInDiagramMenuItem.Click += ShowInDiagramMenuItem_Click;
				break;
			case 8:
				autoAlignMenuItem = (MenuItem)target;
				autoAlignMenuItem.Click += AutoAlignMenuItem_Click;
				break;
			case 9:
				moveToGroupMenuItem = (MenuItem)target;
				moveToGroupMenuItem.Click += MoveToGroupMenuItem_Click;
				break;
			case 10:
				moveToNewGroupMenuItem = (MenuItem)target;
				moveToNewGroupMenuItem.Click += delegate
				{
					WorkArea.MoveSelectedModelObjectToNewGroup(false);
				};
				break;
			case 11:
				removeMenuItem = (MenuItem)target;
				removeMenuItem.Click += delegate
				{
					WorkArea.RemoveSelectedChart();
				};
				break;
			case 12:
				chartPanel = (ChartPanel)target;
				break;
			default:
				contentLoaded = true;
				break;
			}
		}
	}
}
