namespace App.Views {
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Markup;
	using System.Collections.Generic;
	using System.Diagnostics;
	using d;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Commands;

	internal sealed class WorkspaceHost : UserControl, IHostContent, IDisposable
	{
		private bool isSuspended;
		private HostedPanel currentPanel;
		private Control contentControl;
		private ProjectModel selection;
		private DockPanel dockPanel;
		private Grid panelGrid;
		private bool isLocked;
		private DropIndicator dropIndicator;

		public WorkspaceHost()
		{
			this.AllowDrop = true;

			dockPanel = new DockPanel { LastChildFill = true, Focusable = false };

			panelGrid = new Grid();
			DockPanel.SetDock(panelGrid, Dock.Left);
			CreateDropIndicator();

			dockPanel.Children.Add(panelGrid);
			this.Content = dockPanel;
		}

		public bool IsSuspended()
		{
			return isSuspended;
		}

		public void SetSuspended(bool suspended)
		{
			isSuspended = suspended;
		}

		public ProjectModel GetSelection()
		{
			return selection;
		}

		public void SetSelection(ProjectModel model)
		{
			if (selection != null)
			{
				selection.dje_z39PNT3LF_ejd -= OnSelectionModelChanged;
			}
			selection = model;
			selection.dje_z39PNT3LF_ejd += OnSelectionModelChanged;
		}

		private void OnSelectionModelChanged(object sender, EventArgs args)
		{
			RefreshPanel();
		}

		public void RefreshPanel()
		{
			if (IsSuspended())
			{
				//already handling an event ourselves
				return;
			}

			if (GetSelection().acmb())
			{
				if (GetSelection().aclt().ewe() != null)
				{
					ShowReportObject();
				}
				else if (GetSelection().aclt().ewc() != null)
				{
					ShowReportPage(GetSelection().aclt().ewc());
				}
				else
				{
					ShowEmptyPanel();
				}
			}
			else if (GetSelection().aclq())
			{
				if (GetSelection().aclo().xex() is Morph.CSContracts.Table)
				{
					ShowTablePanel(false, false);
				}
				else if (GetSelection().aclo().xex() is Morph.CSContracts.Chart
					|| GetSelection().aclo().xex() is Morph.CSContracts.CrossTable)
				{
					SetCurrentPanel(new ChartPanelArgs(GetSelection(), GetSelection().aclo().xex()));
				}
				else if (GetSelection().aclo().xev() != null)
				{
					ShowGroupPanel();
				}
				else
				{
					ShowDefaultPanel();
				}
			}
			else if (GetSelection().acha())
			{
				ShowWorkspaceTablePanel();
			}
			else if (GetSelection().acgu() != null && GetSelection().acgw())
			{
				ShowActionPanel();
			}
			else if (GetSelection().acgl() != null)
			{
				ShowTablePanel(true, false);
			}
			else if (GetSelection().acgm() != null)
			{
				ShowDataSourcePanel();
			}
			else if (GetSelection().acgn() != null)
			{
				ShowFormPanel();
			}
			else
			{
				ShowDefaultPanel();
			}
		}

		public HostedPanel GetCurrentPanel()
		{
			return currentPanel;
		}

		private void SetCurrentPanel(HostedPanel panel)
		{
			if (currentPanel != null)
			{
				GetCurrentPanel().Dispose();
				panelGrid.Children.Remove(GetCurrentPanel());
			}

			currentPanel = panel;
			SetContentControl(null);

			if (currentPanel != null)
			{
				currentPanel.rsd(GetSelection());
				currentPanel.rsp(OnPanelChildRefreshed);
				Morph.CSContracts.Util.WpfUtil.AddToGrid(currentPanel, panelGrid, 0, 0, 1, 1);
				currentPanel.__n717f6e0454f3396ed9991fc2();
			}

			OnContentChanged();
		}

		public Control GetContentControl()
		{
			return contentControl;
		}

		public void SetContentControl(Control control)
		{
			if (contentControl != null)
			{
				dockPanel.Children.Remove(contentControl);
			}

			contentControl = control;

			if (contentControl != null)
			{
				dockPanel.Children.Add(contentControl);
				DockPanel.SetDock(contentControl, Dock.Left);
			}
			else
			{
				SetLocked(false);
			}
		}

		public void ShowProperties(bool expand)
		{
			if (!IsPropertiesPanel())
			{
				SetCurrentPanel(new PropertiesPanel());
				return;
			}

			if (expand)
			{
				((PropertiesPanel)GetCurrentPanel()).aeos();
			}
		}

		public void ShowDefaultPanel()
		{
			if (IsDefaultPanel())
			{
				GetDefaultPanel().__n717f6e0454f3396ed9991fc2();
			}
			else
			{
				SetCurrentPanel(new DefaultPanel());
			}
		}

		public void ShowGroupPanel()
		{
			if (GetSelection().aclq())
			{
				var group = GetSelection().aclo().xev();
				if (group != null)
				{
					if (IsGroupPanel() && GetGroupPanel().GetGroup() == group)
					{
						GetGroupPanel().RefreshData();
					}
					else
					{
						SetCurrentPanel(new GroupNoteDialog(group));
					}
				}
			}
		}

		public void ShowTablePanel(bool isWorkspace, bool forEdit)
		{
			Morph.Controls.Workspace.WorkspaceTableControl tableControl = null;
			if (GetSelection().aclq())
			{
				var table = GetSelection().aclo().xex() as Morph.CSContracts.Table;
				if (table != null)
				{
					tableControl = GetSelection().acfv(table);
				}
			}
			else
			{
				tableControl = GetSelection().acgl();
			}
			
			if (tableControl == null)
			{
				return;
			}

			if (!IsTablePanel() || GetTablePanel().abqy() != tableControl)
			{
				var tablePanel = new TablePanel(tableControl, isWorkspace);
				if (forEdit)
				{
					tablePanel.abrd();
				}
				SetCurrentPanel(tablePanel);
			}
			else if (forEdit)
			{
				GetTablePanel().abrd();
			}
		}

		public void ShowTableForEdit()
		{
			ShowTablePanel(true, true);
		}

		private void ShowWorkspaceTablePanel()
		{
			if (!GetSelection().acha())
			{
				return;
			}

			if (IsWorkspaceTablePanel())
			{
				GetWorkspaceTablePanel().__n717f6e0454f3396ed9991fc2();
			}
			else
			{
				SetCurrentPanel(new WorkspaceTablePanel(GetSelection().acgl()));
			}
		}

		public void ShowActionPanel()
		{
			if (!IsActionPanel() || GetActionPanel().pxu().Action != GetSelection().acgu())
			{
				var type = ActionQuery.kcn(GetSelection().acgu().GetType());
				if (GetSelection().acgu() is Morph.CSContracts.Actions.IActionWithDataConnector)
				{
					SetCurrentPanel(null);
					UiDispatcher.din(() => ShowActionEditor(type), false, null);
				}
				else
				{
					ShowActionEditor(type);
				}
			}
			else
			{
				GetActionPanel().__n717f6e0454f3396ed9991fc2(true);
			}
		}

		public void ShowDataSourcePanel()
		{
			if (GetSelection().acgm() == null)
			{
				return;
			}
			var page = new ChartEditorPage(GetSelection().acgm());
			SetCurrentPanel(page);
			page.RefreshTableSelector();
		}

		public void ShowFormPanel()
		{
			if (GetSelection().acgn() == null)
			{
				return;
			}
			var formPanel = new FormPanel(GetSelection().acgn());
			SetCurrentPanel(formPanel);
			formPanel.aanx(GetSelection().acgn().abpj());
		}

		public void ShowDefinitionPanel(IAnalysisContext context)
		{
			var page = new AnalysisPage(context);
			SetCurrentPanel(page);
		}

		public void ShowResultPanel(ResultSource source)
		{
			var panel = new ResultPanel(source);
			SetCurrentPanel(panel);
			panel.wsm(source.ire());
		}

		public void ShowEmptyPanel()
		{
			SetCurrentPanel(new EmptyPanel());
		}

		public void ShowReportPage(Morph.CSContracts.PdfReporting.ReportPage page)
		{
			SetCurrentPanel(new ReportPagePanel(page));
		}

		public void ShowReportObject()
		{
			var reportObject = GetSelection().aclt().ewe();
			if (reportObject != null)
			{
				var panel = new ReportObjectPanel();
				SetCurrentPanel(panel);
				var factory = ReportObjectFactory.fis(reportObject);
				panel.xzx(factory);
			}
			else
			{
				SetCurrentPanel(new EmptyPanel());
			}
		}

		public void ShowFallbackPanel()
		{
			if (GetCurrentPanel() is FallbackPanel)
			{
				TextExporter.kkg(GetCurrentPanel());
			}
			else
			{
				SetCurrentPanel(new FallbackPanel());
			}
		}

		public bool IsLocked()
		{
			return isLocked;
		}

		public void SetLocked(bool locked)
		{
			if (isLocked == locked)
			{
				return;
			}

			isLocked = locked;

			if (isLocked)
			{
				if (GetCurrentPanel() != null)
				{
					GetCurrentPanel().Width = this.ActualWidth;
				}
				OnExpanded();
			}
			else
			{
				if (contentControl != null)
				{
					dockPanel.Children.Remove(contentControl);
					contentControl = null;
				}
				if (GetCurrentPanel() != null)
				{
					GetCurrentPanel().Width = double.NaN;
				}
				OnCollapsed();
			}
		}

		public bool? ValidateCurrent(bool interactive)
		{
			if (GetCurrentPanel() != null)
			{
				return GetCurrentPanel().__na235521938c3f2081cc6bdff(interactive);
			}

			return null;
		}

		public bool IsCurrentValid()
		{
			return GetCurrentPanel() == null || GetCurrentPanel().__nc1cc993e49e3b00c2b2e9356();
		}

		public void ApplyCurrent()
		{
			GetCurrentPanel()?.__nd0b10f741c71b97e43dc0cc5(true);
		}

		public void RefreshCurrentPanel()
		{
			GetCurrentPanel()?.__n717f6e0454f3396ed9991fc2();
		}

		public void ClearPanel()
		{
			SetCurrentPanel(null);
		}

		public bool IsPropertiesPanel()
		{
			return GetCurrentPanel() is PropertiesPanel;
		}

		public bool IsActionPanel()
		{
			return GetCurrentPanel() is ActionPanel;
		}

		public bool IsDataSourcePanel()
		{
			return GetCurrentPanel() is ChartEditorPage;
		}

		public bool IsWorkspaceTablePanel()
		{
			return GetCurrentPanel() is WorkspaceTablePanel;
		}

		public bool IsTablePanel()
		{
			return GetCurrentPanel() is TablePanel;
		}

		public bool IsGroupPanel()
		{
			return GetCurrentPanel() is GroupNoteDialog;
		}

		public bool IsDefaultPanel()
		{
			return GetCurrentPanel() is DefaultPanel;
		}

		public bool IsDefaultPanelReady()
		{
			return IsDefaultPanel() && GetDefaultPanel().afdz();
		}

		public bool IsReportObjectPanel()
		{
			return GetCurrentPanel() is ReportObjectPanel;
		}

		public bool IsFormPanel()
		{
			return GetCurrentPanel() is FormPanel;
		}

		public bool IsDefinitionPanel()
		{
			return GetCurrentPanel() is AnalysisPage;
		}

		public bool IsResultPanel()
		{
			return GetCurrentPanel() is ResultPanel;
		}

		public bool IsFallbackPanel()
		{
			return GetCurrentPanel() is IPageHost;
		}

		public bool IsCurrentDirty()
		{
			return GetCurrentPanel() != null && GetCurrentPanel().__n532213a2f060cf7fa28504fd();
		}

		public GroupNoteDialog GetGroupPanel()
		{
			if (IsGroupPanel())
			{
				return (GroupNoteDialog)GetCurrentPanel();
			}
			return null;
		}

		public DefaultPanel GetDefaultPanel()
		{
			if (IsDefaultPanel())
			{
				return (DefaultPanel)GetCurrentPanel();
			}
			return null;
		}

		public ActionPanel GetActionPanel()
		{
			if (IsActionPanel())
			{
				return (ActionPanel)GetCurrentPanel();
			}
			return null;
		}

		public ActionEditor GetActionEditor()
		{
			if (GetActionPanel() != null)
			{
				return GetActionPanel().pxu();
			}
			return null;
		}

		public WorkspaceTablePanel GetWorkspaceTablePanel()
		{
			if (IsWorkspaceTablePanel())
			{
				return (WorkspaceTablePanel)GetCurrentPanel();
			}
			return null;
		}

		public TablePanel GetTablePanel()
		{
			if (IsTablePanel())
			{
				return (TablePanel)GetCurrentPanel();
			}
			return null;
		}

		public ChartEditorPage GetDataSourcePanel()
		{
			if (IsDataSourcePanel())
			{
				return (ChartEditorPage)GetCurrentPanel();
			}
			return null;
		}

		public FormPanel GetFormPanel()
		{
			if (IsFormPanel())
			{
				return (FormPanel)GetCurrentPanel();
			}
			return null;
		}

		public ResultPanel GetResultPanel()
		{
			if (IsResultPanel())
			{
				return (ResultPanel)GetCurrentPanel();
			}
			return null;
		}

		public AnalysisPage GetDefinitionPanel()
		{
			if (IsDefinitionPanel())
			{
				return (AnalysisPage)GetCurrentPanel();
			}
			return null;
		}

		public IPageHost GetPageHost()
		{
			if (IsFallbackPanel())
			{
				return (IPageHost)GetCurrentPanel();
			}

			return null;
		}

		public ReportObjectPanel GetReportObjectPanel()
		{
			if (IsReportObjectPanel())
			{
				return (ReportObjectPanel)GetCurrentPanel();
			}
			return null;
		}

		public void Dispose()
		{
			if (selection != null)
			{
				selection.dje_z39PNT3LF_ejd -= OnSelectionModelChanged;
			}
			GetCurrentPanel()?.Dispose();
		}

		public void CommitCurrent()
		{
			GetCurrentPanel()?.__n39a7459348ae8431cbbd518f();
		}

		public void DiscardCurrent()
		{
			GetCurrentPanel()?.__nd8e952d9c5cc73630725bc0a();
		}

		private void CreateDropIndicator()
		{
			dropIndicator = new DropIndicator { Visibility = Visibility.Collapsed };

			dropIndicator.DragEnter += OnDropIndicatorDragEnter;
			dropIndicator.DragLeave += (sender, args) => SetDropHighlight(false);
			dropIndicator.DragOver += OnDropIndicatorDragOver;
			dropIndicator.Drop += (sender, args) =>
			{
				if (!IsValidDrop(sender, args))
				{
					return;
				}
				if (GetSelection().acib())
				{
					GetSelection().acic();
				}
				args.Handled = true;
			};


			Morph.CSContracts.Util.WpfUtil.AddToGrid(dropIndicator, panelGrid, 0, 0, 1, 1);
		}

		public void ShowDropHint(bool intoPipeline)
		{
			dropIndicator.Text = intoPipeline ? Localizable.DragIntoTYPPM : Localizable.DragIntoTYPCalcs;
			dropIndicator.agzx(false);
			Morph.CSContracts.Util.WpfUtil.SetVisibility(true, dropIndicator);
			Panel.SetZIndex(dropIndicator, 1);
		}

		public void HideDropHint()
		{
			Morph.CSContracts.Util.WpfUtil.SetVisibility(false, dropIndicator);
		}

		private void SetDropHighlight(bool highlighted)
		{
			dropIndicator.agzx(highlighted);
		}

		private bool IsValidDrop(object sender, DragEventArgs args)
		{
			args.Effects = DragDropEffects.None;
			if (!args.Data.GetDataPresent(typeof(List<Morph.CSContracts.Actions.ActionBase>)))
			{
				return false;
			}

			List<ActionBase> actions = (List<ActionBase>)args.Data.GetData(typeof(List<Morph.CSContracts.Actions.ActionBase>));
			if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(actions) || actions[0].Table == null)
			{
				return false;
			}

			args.Effects = DragDropEffects.Move;

			return true;
		}

		private void OnDropIndicatorDragEnter(object sender, DragEventArgs args)
		{
			if (IsValidDrop(sender, args))
			{
				SetDropHighlight(true);
			}
		}

		private void OnDropIndicatorDragOver(object sender, DragEventArgs args)
		{
			IsValidDrop(sender, args);

			args.Handled = true;
		}

		public event EventHandler ContentChanged;

		public event EventHandler ChildRefreshed;

		public event EventHandler Expanded;

		public event EventHandler Collapsed;

		protected void OnContentChanged()
		{
			ContentChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnChildRefreshed()
		{
			ChildRefreshed?.Invoke(this, EventArgs.Empty);
		}

		protected void OnExpanded()
		{
			Expanded?.Invoke(this, EventArgs.Empty);
		}

		protected void OnCollapsed()
		{
			Collapsed?.Invoke(this, EventArgs.Empty);
		}

		private void OnPanelChildRefreshed(object sender, EventArgs args)
		{
			OnChildRefreshed();
		}

		private void ShowActionEditor(Type editorType)
		{
			var actionPanel = new ActionPanel();
			SetCurrentPanel(actionPanel);
			ActionEditor editor = (ActionEditor)Activator.CreateInstance(editorType);
			editor.Action = GetSelection().acgu();
			actionPanel.pxv(editor);
		}
	}

	internal sealed class CheckListEditor : ContentEditorBase
	{
		private CheckListPanel checkList;
		
		public CheckListEditor()
		{
		}

		protected override UIElement CreateVisual()
		{
			var editor = this;
			var panel = new CheckListPanel { Focusable = false };
			panel.SetHighlighted(false);
			panel.Margin = new Thickness(5);
			editor.checkList = panel;

			checkList.AddChangedHandler(OnCheckListChanged);

			return checkList;
		}

		private void OnCheckListChanged(object sender, EventArgs args)
		{
			OnValueChanged(EventArgs.Empty);
		}

		public string SelectedValues
		{
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					checkList.AddItems(value.Split(new char[]{';'}));
				}
				else
				{
					checkList.Clear();
				}
			}
		}

		public List<Int32> GetSelectedIndices()
		{
			return checkList.GetCheckedIndexes();
		}

		public void SetSelectedIndices(List<Int32> indices)
		{
			checkList.SetCheckedIndexes(indices);
		}

		public event EventHandler ValueChanged;

		protected void OnValueChanged(EventArgs args)
		{
			ValueChanged?.Invoke(this, args);
		}
	}

	internal sealed class CleanFolderCommandPage : CommandEditorBase, IComponentConnector
	{
		internal Morph.Controls.TypifiedFolderPathControl FolderPathControl;
		internal OptionComboBox CleanOptions;
		private bool contentLoaded;

		public CleanFolderCommandPage(FileCommandCleanFolder command) : base(command)
		{
			InitializeComponent();
		}

		public FileCommandCleanFolder GetCommand()
		{
			return (FileCommandCleanFolder) cxz();
		}

		public override void LoadFromCommand()
		{
			SetFolderPath(GetCommand().FolderPath.Clone());
			SetCleanOption(GetCommand().CleanSubfoldersOption);
		}

		public override void __ndda7b0b1370c4647bce9069a(ChangeRecorder recorder)
		{
			if (!GetFolderPath().Equals(GetCommand().FolderPath))
			{
				recorder.cxd(GetCommand(), Localizable.FolderDirectory, (object) GetCommand().FolderPath, (object) GetFolderPath());
			}
			if (GetCleanOption() != GetCommand().CleanSubfoldersOption)
			{
				recorder.cxd(GetCommand(), Localizable.CleanSubfolders, (object) GetCommand().CleanSubfoldersOption, (object) GetCleanOption());
			}
		}

		public override void ApplyChanges()
		{
			GetCommand().FolderPath = GetFolderPath();
			GetCommand().CleanSubfoldersOption = GetCleanOption();
		}

		public override bool IsValidInput()
		{
			if (!FolderPathControl.Validate(Localizable.FolderDirectory, null))
			{
				return false;
			}

			return true;
		}

		private Morph.CSContracts.TypifiedPath GetFolderPath()
		{
			return FolderPathControl.TypifiedPath;
		}

		private void SetFolderPath(Morph.CSContracts.TypifiedPath path)
		{
			FolderPathControl.SetTypfiedPathWithColumnNames(path,cyb());
		}

		private Morph.CSContracts.CleanSubfoldersOption GetCleanOption()
		{
			return (Morph.CSContracts.CleanSubfoldersOption) CleanOptions.SelectedIndex;
		}

		private void SetCleanOption(Morph.CSContracts.CleanSubfoldersOption option)
		{
			CleanOptions.SelectedIndex = (int) option;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = true;
			Uri resourceLocator = new Uri("/Morph;component/CommandPages.xaml",UriKind.Relative);
			Application.LoadComponent(this,resourceLocator);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateHandler(Type delegateType,string handler)
		{
			return Delegate.CreateDelegate(delegateType,this,handler);
		}

		[GeneratedCode("PresentationBuildTasks","4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never), DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId,object target)
		{
			switch (connectionId)
			{
			case 1:
				this.FolderPathControl = (Morph.Controls.TypifiedFolderPathControl)target;
				return;
			case 2:
				this.CleanOptions = (OptionComboBox)target;
				return;
			default:
				this.contentLoaded = true;
				return;
			}
		}
	}
}
