/*
 * Hosts a tree of opened catalog results next to a collapsible side panel, a details view and a
 * status bar, and routes menu commands to whichever CatalogSelection is selected in the tree.
 * Opening an item adds its root node to the tree first, then awaits the catalog item, computation
 * and result data, and removes the node again if any lookup returns null. The getters read the
 * tree's current selection, and UpdateView and UpdateStatusBar redraw the panels from it. Edit
 * events mark the host document modified and raise ContentChanged, so SetHost must be called
 * before those handlers fire. The side panel width is kept in hiddenCatalogWidth while collapsed
 * and in the persistent configuration between launches.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Views
{
	/// <summary>
	/// Interaction logic for CatalogEditorWrapper.xaml
	/// </summary>
	internal sealed partial class CatalogEditorWrapper : UserControl
	{
		#region Constructor

		public CatalogEditorWrapper()
		{
			this.InitializeComponent();

			// Only sets the header bar and the panel's bottom border; the sidePanel's own open
			// state is set separately through SetSidePanelState.
			this.SetSidePanelOpen(true);

			// Re-runs UpdateStatusBar on every display settings change.
			EventHub.SubscribeDisplaySettingsChanged(new EventHandler(this.OnDisplaySettingsChanged));
		}

		#endregion

		#region Data Members

		/// <summary>
		/// Workspace hosting this panel.
		/// </summary>
		private HostWorkspace host;

        /// <summary>
        /// Context menu attached to this panel.
        /// </summary>
        private ContextMenu editorContextMenu = null;

        /// <summary>
        /// Width of the left column before hiding it.  Useful for restoring the width when the panel is shown again.  In real pixels.
        /// </summary>
        private GridLength? hiddenCatalogWidth = null;

        /// <summary>
        /// Event occurring when the content of this panel has changed.
        /// </summary>
        public event EventHandler ContentChanged;

		/// <summary>
		/// ModelEditItemUpdated event delegate.
		/// </summary>
		public event ObjectEventHandler<Tuple<CatalogItem, ComputationItem>> EditItemUpdated;

		#endregion

		#region Methods

		#region Host

		public HostWorkspace GetHost()
		{
			// Returns null until SetHost has been called; every edit handler below dereferences
			// this to reach the document.
			return this.host;
		}

		public void SetHost(HostWorkspace host)
		{
			this.host = host;
		}

		#endregion

		#region Event Routers

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The context menu is only resolved on Loaded, so any root added by Open before this
			// runs is given a null editorContextMenu.
			this.editorContextMenu = (ContextMenu)this.FindResource("editContextMenu");
			this.UpdateView();
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			this.UpdateStatusBar();
		}

		/// <summary>
		/// Ensures that the left pane and the right pane both resize accordingly when the control is resized.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Caps the left column so the splitter and the right column's minimum always fit.
			// Example: width 1000, splitter 2, right MinWidth 300 gives MaxWidth 698; a negative
			// result is clamped to 0.
			double availableWidth = Math.Max(0, e.NewSize.Width - this.splitterColumn.ActualWidth - this.rightColumn.MinWidth);
			this.leftColumn.MaxWidth = availableWidth;

			// Shrinks the left column only when it no longer fits. Example: left 800 in a
			// 1000-wide control needs 800+2+300 = 1102 > 1000, so the left width becomes 698.
			if (e.NewSize.Width < this.leftColumn.ActualWidth + this.splitterColumn.ActualWidth + this.rightColumn.MinWidth)
			{
				this.leftColumn.Width = new GridLength(availableWidth);
			}
		}

		private void OnNavigateFileEditorClicked(object sender, RoutedEventArgs e)
		{
			//Get context menu items
			MenuItem explore = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.editorContextMenu, "editorContextMenuExplore");
			// Menu items are found by name inside editorContextMenu each time the menu opens, so
			// their enabled state always reflects the current selection.
			MenuItem sandbox = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.editorContextMenu, "editorContextMenuSandbox");
			MenuItem analysis = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.editorContextMenu, "editorContextMenuAnalysis");
			MenuItem workflow = (MenuItem)LogicalTreeHelper.FindLogicalNode(this.editorContextMenu, "editorContextMenuWorkflow");

			//Enable/disable
			WpfUtil.EnableControls(this.HasDataset(), explore, sandbox, analysis);
			// Workflow needs only a selected catalog item, while explore, sandbox and analysis
			// need a non-empty output dataset.
			WpfUtil.EnableControls(this.HasSelectedCatalogItem(), workflow);

			//Build sandbox menu
			if (this.HasDataset())
			{
				// The sandbox submenu is rebuilt on every open so it lists the workflow module's
				// sandbox tables as they are now.
				this.RebuildNavigateMenu(sandbox.Items);
			}
		}

		private void OnEditorContextMenuSandboxCreateButtonClicked(object sender, RoutedEventArgs e)
		{
			this.CreateSandbox();
		}

		private void OnExportMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ExportSelectedItem();
		}

		private void OnDetailsMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ShowSelectedItemDetails();
		}

		private void OnSourceMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ShowSelectedItemSource();
		}

		private void OnHistoryMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ShowSelectedItemHistory();
		}

		private void OnLogMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ShowSelectedItemLog();
		}

        private void OnEditorContextMenuWorkflowEditorButtonClicked(object sender, RoutedEventArgs e)
        {
	        this.OpenSelectedInWorkflowEditor();
        }

		private void OnRemoveMenuClicked(object sender, RoutedEventArgs e)
		{
			this.catalogTree.RemoveSelected();
		}

		private void OnClearCacheMenuClicked(object sender, RoutedEventArgs e)
		{
			this.ClearCache();
		}

        //Build a pop-up menu to be used for sandbox navigation
        public void RebuildNavigateMenu(ItemCollection items)
        {
	        // Clearing first keeps repeated menu opens from piling up duplicate entries.
	        items.Clear();

	        MenuItem createSandboxItem = ControlFactory.CreateMenuItem(Strings.WpfCatalogEditorWrapper_NavigateMenuCreateSandbox, new RoutedEventHandler(this.OnEditorContextMenuSandboxCreateButtonClicked), null, null);
	        items.Add(createSandboxItem);

            // The separator and table entries are added only when at least one sandbox table
            // exists; otherwise the menu holds just the create entry.
            IEnumerable<Table> sandboxTables = ModelOperations.GetSandboxTables(AppShell.GetWorkflowEditor().GetModule());
            if (sandboxTables.Any())
            {
	            items.Add(new Separator());
	            foreach (Table sandbox in sandboxTables)
	            {
		            // Since C# 5 each foreach iteration gets its own variable, so every menu
		            // item's lambda loads its own table.
		            MenuItem menuItem = ControlFactory.CreateMenuItem(sandbox.Name, (s, evt) => this.LoadExistingSandboxDataset(sandbox), null, null);
		            items.Add(menuItem);
	            }
            }
        }

		private void CreateSandbox()
		{
			// The main window is switched to workflow editor mode and the workflow is shown before
			// the sandbox is created or refreshed, here and in LoadExistingSandboxDataset.
			AppShell.GetMainWindow().SetMode(Morph.AppMode.WorkflowEditor);
			AppShell.GetLayout().SetWorkflowVisible(true);

			// Needs a selection; from the menu this holds because the sandbox entry is enabled
			// only when HasDataset is true. The view passed is the result of Clone(), not the
			// instance the selection holds.
			SandboxAction sandboxAction = AppShell.GetWorkflowEditor().CreateSandbox(this.GetSelectedDataset(), this.GetSelectedSelection().GetAnalysisView().Clone());
			// When no action comes back, nothing is navigated to, but the mode switch above has
			// already happened.
			if (sandboxAction != null)
			{
				AppShell.GetWorkflowEditor().TryShowAction(sandboxAction);
			}
		}

		private void LoadExistingSandboxDataset(Table sandbox)
		{
			AppShell.GetMainWindow().SetMode(Morph.AppMode.WorkflowEditor);
			AppShell.GetLayout().SetWorkflowVisible(true);

			// Navigates to the sandbox table only when refreshing it with the selected output
			// returned something.
			if (AppShell.GetWorkflowEditor().RefreshSandboxTable(sandbox.Name, this.GetSelectedDataset()) != null)
			{
				AppShell.GetWorkflowEditor().TryShowModelObject(sandbox);
			}
		}

		#endregion

		#region Action Handlers

		private void OnItemAdded(object sender, ObjectEventArgs args)
		{
			this.GetHost().GetDocument().MarkModified();
			this.OnContentChanged();
		}

		private void OnItemUpdated(object sender, ObjectEventArgs args)
		{
			// EditItemUpdated is raised only when the event carries a CatalogSelection, yet the
			// document is marked modified in every case.
			CatalogSelection selection = args.Object as CatalogSelection;
			if (selection != null)
			{
				this.OnEditItemUpdated(selection.GetItem(), selection.GetComputationItem());
			}

			this.GetHost().GetDocument().MarkModified();
			this.OnContentChanged();
		}

		private void OnParameterUpdated(object sender, SelectionChangedEventArgs args)
		{
			// Redraws the results panel, details and status bar before marking the document
			// modified.
			this.UpdateView();

			this.GetHost().GetDocument().MarkModified();
			this.OnContentChanged();
		}

		/// <summary>
		/// Updates status bar when the input dataset changes.
		/// </summary>
		private void OnInputDatasetChanged(object sender, ObjectEventArgs<IDataset> args)
		{
			this.UpdateStatusBar();
		}

		private void OnColumnsChanged(object sender, EventArgs args)
		{
			// The details profile is refreshed only when a selection exists; otherwise the current
			// profile stays.
			if (this.GetSelectedSelection() != null)
			{
				this.detailsView.ShowProfile(this.GetSelectedSelection().GetEditor());
			}
		}

		private void OnEditorModified(object sender, EventArgs args)
		{
			// Unlike add and update, editor changes mark the document dirty without raising
			// ContentChanged.
			this.GetHost().GetDocument().MarkModified();
		}

		private void OnRelatedItemClicked(object sender, ObjectEventArgs<CatalogRelatedItemInfo> args)
		{
			HostWorkspace.OpenRelatedItem(args.Object.Id);
		}

		private void OnPropertyNameFocusEnter(object sender, MouseEventArgs e)
		{
			// Hover swaps the header highlight to the drop brush; leaving restores the selected
			// brush.
			this.headerBar.SetHighlight((Brush)this.FindResource("selectedDropHighlightBackground"));
		}

		private void OnPropertyNameFocusExit(object sender, MouseEventArgs e)
		{
			this.headerBar.SetHighlight((Brush)this.FindResource("selectedHighlightBackground"));
		}

		private void OnSidePanelOpened(object sender, EventArgs e)
		{
			this.ShowSidePanel();
		}

		private void OnSidePanelClosed(object sender, EventArgs e)
		{
			this.HidePanel();
		}

		private void OnRefreshSelectedMenuClicked(object sender, RoutedEventArgs e)
		{
			// Refreshes the whole host document, not only the selected node.
			this.GetHost().GetDocument().Refresh();
		}

		#endregion

		#region Opening Items

		/// <summary>
		/// Opens the result of a computation in the tree.
		/// </summary>
		public async void Open(ComputationItem computation)
		{
			CatalogEventSource eventSource = computation.EventSource as CatalogEventSource;

			// resultId stays empty unless the computation is in a dataset success state; that id
			// is the key for both the duplicate check and the new root.
			string resultId = string.Empty;
			DatasetSuccessComputationState successState = computation.State as DatasetSuccessComputationState;
			if (successState != null)
			{
				resultId = successState.ResultId;
			}

			//Already open
			CatalogSelection root = this.catalogTree.FindRoot(resultId);
			// A root with this id already exists, so the method returns without fetching anything
			// or changing the selection.
			if (root != null)
			{
				return;
			}

			// The root is added before any await so the node shows at once; each failure path
			// below removes it again.
			root = this.catalogTree.AddRoot(resultId, this.editorContextMenu);
			// Each new root's grid menu gets its own separator and refresh entry appended.
			this.AddRefreshSelectedMenuItem(root.GetRoot().DataGrid.GetContextMenu());

			CatalogItem item = await ComputationQueries.FindCatalogItemAsync(eventSource.CatalogItemId, false, true, System.Windows.Window.GetWindow(this));
			if (item == null)
			{
				this.catalogTree.Remove(root, false);

				return;
			}

			// Replaces the passed computation with a fresh copy fetched by its id; a null result
			// cancels the open.
			computation = await ComputationQueries.FindComputationAsync(computation.ComputationId, System.Windows.Window.GetWindow(this));
			if (computation == null)
			{
				this.catalogTree.Remove(root, false);

				return;
			}

			// Item, computation and parameters are set before the result is fetched, so the node
			// shows its metadata while data loads.
			root.SetItem(item);
			root.SetComputationItem(computation);
			root.SetParameters(computation.Parameters);
			root.BringIntoView();

			// The first callback marks the node's view state as locked; the second and third both
			// restore the unlocked status.
			Tuple<Dataset, AnalysisView> result = await ComputationQueries.GetResultAsync(resultId,
				System.Windows.Window.GetWindow(this), () =>
				{
					root.UpdateStatusOnLockForViewState();
				},
				() =>
				{
					root.UpdateStatusOnUnlockForViewState();
				}, () =>
				{
					root.UpdateStatusOnUnlockForViewState();
				});

			if (result == null)
			{
				this.catalogTree.Remove(root, false);

				return;
			}

			root.SetInput(result.Item1);
			root.SetSource(result.Item2);

			// The view is redrawn before ContentChanged is raised, so listeners see the updated
			// panels.
			this.UpdateView();
			this.OnContentChanged();
		}

		/// <summary>
		/// Opens a catalog item in the tree.
		/// </summary>
		public async void Open(CatalogItem item)
		{
			//Add it to the tree
			CatalogSelection root = this.catalogTree.AddRoot(string.Empty, this.editorContextMenu);

			this.AddRefreshSelectedMenuItem(root.GetRoot().DataGrid.GetContextMenu());

			//Set its data and view
			root.SetItem(item);
			root.BringIntoView();

			//Get the output for the item and show it
			Tuple<Dataset, AnalysisView, DateTime?> si = await ComputationQueries.GetCatalogItemResultAsync(item,
	            System.Windows.Window.GetWindow(this), () =>
                {
	                root.UpdateStatusOnLockForViewState();
                },
                () =>
                {
	                root.UpdateStatusOnUnlockForViewState();
                }, () =>
                {
	                root.UpdateStatusOnUnlockForViewState();
                });

			if (si == null)
			{
				this.catalogTree.Remove(root, false);

				return;
			}

			root.SetInput(si.Item1);
			root.SetSource(si.Item2);
			root.SetTimestamp(si.Item3);

            this.UpdateView();
			this.OnContentChanged();
		}

		#endregion

		#region Selection API

		public void ClearCache()
		{
			this.catalogTree.ClearCache();
		}

		public void ShowSelectedItemDialog()
		{
			// Passes the selected item and output as they are, including null when nothing is
			// selected.
			DialogHelper.ShowItemDialog(this.GetSelectedCatalogItem(), true, this.GetSelectedDataset(), System.Windows.Window.GetWindow(this));
		}

		/// <summary>
		/// Returns the selected item, if possible.
		/// </summary>
		public CatalogItem GetSelectedCatalogItem()
		{
			// The as-cast yields null both when nothing is selected and when the selected node is
			// not a CatalogSelection.
			CatalogSelection selectedItem = this.catalogTree.SelectedItem as CatalogSelection;
			if (selectedItem != null)
			{
				return selectedItem.GetItem();
			}

			return null;
		}

		/// <summary>
		/// Returns the output of the selected item, if possible.
		/// </summary>
		public Dataset GetSelectedDataset()
		{
			CatalogSelection selectedItem = this.catalogTree.SelectedItem as CatalogSelection;
			if (selectedItem != null)
			{
				// This returns the selection's output, while GetSelectedDatasetInterface returns
				// its input; the status bar shows both.
				return selectedItem.GetOutput();
			}

			return null;
		}

		/// <summary>
		/// Returns the input of the selected item, if possible.
		/// </summary>
		public IDataset GetSelectedDatasetInterface()
		{
			CatalogSelection selectedItem = this.catalogTree.SelectedItem as CatalogSelection;
			if (selectedItem != null)
			{
				return selectedItem.GetInput();
			}

			return null;
		}

		public bool HasDataset()
		{
			// True only for a non-null, non-empty output; it gates every View Results method and
			// the explore, sandbox and analysis menu items.
			return this.GetSelectedDataset() != null && !this.GetSelectedDataset().IsEmpty;
		}

		public bool HasSelectedTree()
		{
			return this.catalogTree.HasSelection();
		}

		public void SelectNextTreeItem()
		{
			this.catalogTree.SelectNext();
		}

		public ColumnsGrid GetSelectedResult()
		{
			return this.GetSelectedSelection()?.GetEditor();
		}

		public void ResetSelectedState()
		{
			this.GetSelectedSelection()?.Reset();
		}

		/// <summary>
		/// Returns whether the tree holds an item with the given id.
		/// </summary>
		public bool HasTreeNode(string catalogItemId)
		{
			// FindRoot matches the key given to AddRoot: a result id for computations and
			// string.Empty for catalog items.
			return this.catalogTree.FindRoot(catalogItemId) != null;
		}

		public void ClearDetails()
		{
			this.detailsView.Refresh();
		}

		/// <summary>
		/// Returns the view mode of the selected item.
		/// </summary>
		public ViewMode GetViewMode()
		{
			if (this.GetSelectedSelection() != null)
			{
				return this.GetSelectedSelection().GetViewMode();
			}

			// FiltersAndObjects is reported when nothing is selected; SetViewMode does nothing in
			// that case.
			return ViewMode.FiltersAndObjects;
		}

		/// <summary>
		/// Sets the view mode of the selected item.
		/// </summary>
		public void SetViewMode(ViewMode mode)
		{
			if (this.GetSelectedSelection() != null)
			{
				this.GetSelectedSelection().SetViewMode(mode);
			}
		}

		/// <summary>
		/// Returns the selected item.
		/// </summary>
		public CatalogSelection GetSelectedSelection()
		{
			return this.catalogTree.SelectedItem as CatalogSelection;
		}

		/// <summary>
		/// Returns the selected cell in this editor's current output.
		/// </summary>
		public Cell GetSelectedCell()
		{
			return this.GetSelectedResult()?.GetSelectedCell();
		}

		/// <summary>
		/// Returns the column format of the selected column in this editor's current output.
		/// </summary>
		public ColumnFormat GetSelectedColumnFormat()
		{
			if (this.GetSelectedResult() == null)
			{
				// Returns default(ColumnFormat) when no result grid is available.
				return default(ColumnFormat);
			}

			return this.GetSelectedResult().GetSelectedColumnFormat();
		}

		public bool HasSelectedCatalogItem()
		{
			return this.GetSelectedCatalogItem() != null;
		}

		#endregion

		// Append a separator and a refresh option to an existing context menu
		private void AddRefreshSelectedMenuItem(ContextMenu e)
		{
			// Called once per new root from both Open overloads, so each root's grid menu ends
			// with one separator and one refresh entry.
			e.Items.Add(new Separator());
			e.Items.Add(ControlFactory.CreateMenuItem(Strings.WpfCatalogEditorWrapper_RefreshSelectedMenu, new RoutedEventHandler(this.OnRefreshSelectedMenuClicked), null, null));
		}

		#region Retrieve to Workflow

		/// <summary>
		/// Retrieve into workflow
		/// </summary>
		public void OpenSelectedInWorkflowEditor()
		{
			if (this.GetSelectedCatalogItem() == null)
			{
				// Does nothing without a selected catalog item.
				return;
			}

			AppShell.GetMainWindow().SetMode(Morph.AppMode.WorkflowEditor);
			AppShell.GetLayout().SetWorkflowVisible(true);

			RetrieveCatalogItemType retrieveCatalogItemType;
			// IsDatasetResult is tested first, so an item flagged as both dataset and file is
			// retrieved as a dataset.
			if (this.GetSelectedCatalogItem().IsDatasetResult)
			{
				retrieveCatalogItemType = RetrieveCatalogItemType.Dataset;
			}
			else if (this.GetSelectedCatalogItem().IsFileResult)
			{
				retrieveCatalogItemType = RetrieveCatalogItemType.File;
			}
			else
			{
				retrieveCatalogItemType = RetrieveCatalogItemType.Unknown;
			}

			//Set retrieve action parameters
			CatalogParameterCollection parameters = new CatalogParameterCollection();

			//Add catalog item parameters if available
			if (!CollectionUtil.IsListNullOrEmpty(this.catalogTree.GetSelection().GetParameters()))
			{
				foreach (KeyValuePair<string, string> parameter in this.catalogTree.GetSelection().GetParameters())
				{
					parameters.Add(new CatalogParameter(parameter.Key, new TypifiedText(parameter.Value, TypifiedTextType.String)));
				}
			}

			// The action points at the item's full path and carries the current output as
			// OverrideOutput, marked as edited.
			RetrieveCatalogItemAction retrieveAction = new RetrieveCatalogItemAction()
			{
				ItemPath = new TypifiedText(((CatalogItemBase)this.GetSelectedCatalogItem()).FullPath, TypifiedTextType.String),
				ItemType = retrieveCatalogItemType,
				Parameters = parameters,
				OverrideOutput = this.GetSelectedDataset(),
				IsEdited = true
			};

			// The new analysis table is named after the catalog item and gets a Clone() of the
			// selection's analysis view.
			AppShell.GetWorkflowEditor().CreateAnalysisTable(retrieveAction, null, ((CatalogItemBase)this.GetSelectedCatalogItem()).Name, true, false,
				this.GetSelectedSelection().GetAnalysisView().Clone());
		}

		#endregion

		#region View Results

		/// <summary>
		/// View the report of the selected result
		/// </summary>
		public void ShowResultReport()
		{
			if (this.HasDataset())
			{
				// HasDataset guarantees a selection, so GetSelectedResult is only dereferenced
				// when a node is selected.
				ReportViewer.Show(this.GetSelectedResult().Report, System.Windows.Window.GetWindow(this));
			}
		}

		/// <summary>
		/// Export the selected result
		/// </summary>
		public void ExportSelectedItem()
		{
			if (this.HasDataset())
			{
				// Export, details, history, log and source all need a non-empty output and title
				// their dialogs with the item's Name.
				DatasetDialogs.ShowExport(this.GetSelectedDataset(), ((CatalogItemBase)this.GetSelectedCatalogItem()).Name, System.Windows.Window.GetWindow(this));
			}
		}

		/// <summary>
		/// View the details of the selected result
		/// </summary>
		public void ShowSelectedItemDetails()
		{
			if (this.HasDataset())
			{
				DatasetDialogs.ShowDetails(this.GetSelectedDataset(), ((CatalogItemBase)this.GetSelectedCatalogItem()).Name, System.Windows.Window.GetWindow(this));
			}
		}

		/// <summary>
		/// View the history of the selected result
		/// </summary>
		public void ShowSelectedItemHistory()
		{
			if (this.HasDataset())
			{
				DatasetDialogs.ShowHistory(this.GetSelectedDataset(), ((CatalogItemBase)this.GetSelectedCatalogItem()).Name, System.Windows.Window.GetWindow(this));
			}
		}

		/// <summary>
		/// View the log of the selected result
		/// </summary>
		public void ShowSelectedItemLog()
		{
			if (this.HasDataset())
			{
				// The project path is passed only when the item's result is a ComputedResultBase;
				// otherwise null.
				DatasetDialogs.ShowLog(this.GetSelectedDataset(), ((CatalogItemBase)this.GetSelectedCatalogItem()).Name,
					                                       (this.GetSelectedCatalogItem().Result as ComputedResultBase)?.ProjectPath,
										                   System.Windows.Window.GetWindow(this));
			}
		}

		/// <summary>
		/// View the source of the selected result
		/// </summary>
		public void ShowSelectedItemSource()
		{
			if (this.HasDataset())
			{
				DatasetDialogs.ShowSource(this.GetSelectedDataset(), this.GetSelectedSelection().GetAnalysisView(), ((CatalogItemBase)this.GetSelectedCatalogItem()).Name, System.Windows.Window.GetWindow(this));
			}
		}

		#endregion

		#region Configuration

		private CatalogConfigSection GetPersistentConfiguration()
		{
			return AppShell.GetConfiguration().CatalogConfiguration.PersistentCatalogConfiguration;
		}

		/// <summary>
		/// Loads the side panel configuration.
		/// </summary>
		public void LoadSidePanelState()
		{
			// The saved width is applied only when the panel opens; otherwise hiddenCatalogWidth
			// is cleared so the next ShowSidePanel uses the 360 pixel default.
			this.SetSidePanelState(this.GetPersistentConfiguration().IsSidePanelOpen());
			if (this.IsSideOpen())
			{
				ConfigurationUtil.SetGridLengthFromString(this.GetPersistentConfiguration().GetLeftColumnWidth(),
					(g) => this.leftColumn.Width = g);
				return;
			}

			this.hiddenCatalogWidth = null;
		}

		/// <summary>
		/// Save the side panel state and the left column width in the configuration to view next launch.
		/// </summary>
		public void SaveSidePanelState()
		{
			// The width is saved only while the panel is open, so a collapsed panel keeps the
			// width saved earlier.
			this.GetPersistentConfiguration().SetSidePanelOpen(this.IsSideOpen());
			if (this.IsSideOpen())
			{
				this.GetPersistentConfiguration().SetLeftColumnWidth(
					ConfigurationUtil.GridLengthToString(this.leftColumn.Width));
			}
		}

		#endregion

		#region UI Widget Routers

		/// <summary>
		/// Show or hide various components depending on whether an item is selected.
		/// </summary>
		private void UpdateView()
		{
			// Results panel and empty text are shown mutually exclusively, depending on whether a
			// node is selected.
			WpfUtil.SetVisibility(this.GetSelectedSelection() != null, this.resultsPanel);
			WpfUtil.SetVisibility(this.GetSelectedSelection() == null, this.emptyText);

			if (this.GetSelectedSelection() != null)
			{
				this.resultsPanel.ShowItem(this.GetSelectedSelection().GetItem(), this.GetSelectedSelection().GetParameters());
				this.detailsView.ShowProfile(this.GetSelectedSelection().GetEditor());
			}
			else
			{
				// With nothing selected, both panels are cleared with nulls rather than keeping
				// the last item.
				this.resultsPanel.ShowItem(null, null);
				this.detailsView.ShowProfile(null);
			}

			this.UpdateStatusBar();
		}

		/// <summary>
		/// Update status bar to reflect the selected item.
		/// </summary>
		private void UpdateStatusBar()
		{
			if (this.GetSelectedSelection() != null)
			{
				//Set computation timestamp, if possible...
				IComputationStateWithFinishTime timedComputationState = this.GetSelectedSelection().GetComputationItem() != null
					? this.GetSelectedSelection().GetComputationItem().State as IComputationStateWithFinishTime
					: null;
				if (timedComputationState != null && timedComputationState.FinishTimestamp.HasValue)
				{
					this.finishedText.Text = GetFinishedTimestampString(this.GetSelectedSelection().GetComputationItem());
					// The text gives the relative form from GetFinishedTimestampString, while the
					// tooltip always holds the full short date and time.
					this.finishedText.ToolTip = Strings.WpfCatalogEditorWrapper_RetrievedTooltip + timedComputationState.FinishTimestamp.Value.ToShortDateString() + " " + timedComputationState.FinishTimestamp.Value.ToShortTimeString();
					WpfUtil.SetVisibility(true, this.finishedStatusItem, this.finishedSeparator);
				}
                else if (this.GetSelectedSelection().GetTimestamp().HasValue)
                {
	                this.finishedText.Text = GetFinishedTimestampString(this.GetSelectedSelection().GetTimestamp().Value);
	                this.finishedText.ToolTip = Strings.WpfCatalogEditorWrapper_RetrievedTooltip + this.GetSelectedSelection().GetTimestamp().Value.ToShortDateString() + " " + this.GetSelectedSelection().GetTimestamp().Value.ToShortTimeString();
	                WpfUtil.SetVisibility(true, this.finishedStatusItem, this.finishedSeparator);
                }
				else
				{
					this.finishedText.Text = String.Empty;
					this.finishedText.ToolTip = null;
					WpfUtil.SetVisibility(false, this.finishedStatusItem, this.finishedSeparator);
				}
			}
			else
			{
				this.finishedText.Text = String.Empty;
				this.finishedText.ToolTip = null;
				WpfUtil.SetVisibility(false, this.finishedStatusItem, this.finishedSeparator);
			}

			//Set output counts
			if (this.GetSelectedDataset() != null)
			{
				// Counts are column count from Fields.Length and row count from Length of the
				// output.
				this.SetStatusFragment(this.rowsText, this.rowsIcon, Strings.WpfCatalogEditorWrapper_ResultTooltip, this.GetSelectedDataset().Fields.Length, this.GetSelectedDataset().Length);

                //Set input counts, if possible...
                if (this.GetSelectedDatasetInterface() != null)
				{
					// Input counts are shown only when an input dataset exists; when the output is
					// null, both texts and tooltips are cleared.
					this.SetStatusFragment(this.workflowText, this.workflowIcon, Strings.WpfCatalogEditorWrapper_InputTooltip, this.GetSelectedDatasetInterface().Fields.Length, this.GetSelectedDatasetInterface().Length);
				}
			}
			else
			{
				this.rowsText.Text = string.Empty;
				this.workflowText.Text = string.Empty;
				WpfUtil.SetToolTip(null, this.rowsIcon, this.rowsText, this.workflowIcon, this.workflowText);
			}

			WpfUtil.SetVisibility(this.GetSelectedDataset() != null, this.rowsStatusItem);
			// The input fragment and its separator follow the input alone, even when the output is
			// null.
			WpfUtil.SetVisibility(this.GetSelectedDatasetInterface() != null, this.workflowStatusItem, this.workflowSeparator);
		}

		private void SetStatusFragment(TextBlock text, Image image, string description, int columnCount, int rowCount)
		{
			// Text reads column count, separator, row count, both in CountFormat; the tooltip
			// spells out the same numbers with units.
			text.Text = columnCount.ToString(Strings.WpfCatalogEditorWrapper_CountFormat) + Strings.WpfCatalogEditorWrapper_CountSeparator + rowCount.ToString(Strings.WpfCatalogEditorWrapper_CountFormat);
			WpfUtil.SetToolTip(description + Strings.WpfCatalogEditorWrapper_TooltipSeparator + ContractsUtil.QuantityString(columnCount, Strings.WpfCatalogEditorWrapper_ColumnUnit) +
				Strings.WpfCatalogEditorWrapper_ListSeparator + ContractsUtil.QuantityString(rowCount, Strings.WpfCatalogEditorWrapper_RowUnit), image, text);
		}

		#region Double Panel Methods

		public void SetSidePanelOpen(bool open)
		{
			this.headerBar.SetOpen(open);
			// A 1 pixel bottom border is drawn only while the panel is open.
			this.sidePanel.BorderThickness = new Thickness(0, 0, 0, open ? 1 : 0);
		}

		public bool IsSideOpen()
		{
			return this.sidePanel.IsOpen();
		}

		public void SetSidePanelState(bool open)
		{
			this.sidePanel.SetOpen(open);
		}

		/// <summary>
		/// Expand the left pane and show its adjacent splitter.
		/// </summary>
		public void ShowSidePanel()
		{
			WpfUtil.SetVisibility(true, this.resultsPanel, this.headerBar);

			// The splitter is 2 pixels while shown and 0 while hidden.
			this.splitterColumn.Width = new GridLength(2); //pixels

			if (this.hiddenCatalogWidth.HasValue)
			{
				// Restores the width saved by HidePanel, falling back to 360 pixels when none is
				// saved.
				this.leftColumn.Width = this.hiddenCatalogWidth.Value;
			}
			else
			{
				this.leftColumn.Width = new GridLength(360);	//Starting pixel width default
			}

			// MinWidth goes back to 360 after HidePanel lowered it to 9.
			this.leftColumn.MinWidth = 360;
		}

		/// <summary>
		/// Collapse the left pane and its adjacent splitter.
		/// </summary>
		public void HidePanel()
		{
			// The width is saved before collapsing so ShowSidePanel can restore it.
			this.hiddenCatalogWidth = this.leftColumn.Width;

			WpfUtil.SetVisibility(false, this.resultsPanel, this.headerBar);

			this.splitterColumn.Width = new GridLength(0);
			this.leftColumn.MinWidth = 9;
			// The column collapses to a 9 pixel strip, with MinWidth lowered to match.
			this.leftColumn.Width = new GridLength(9);
		}

		#endregion

		#endregion

		#region Status Bar Methods

		private static string GetFinishedTimestampString(ComputationItem computation)
		{
			IComputationStateWithFinishTime timedComputationState = computation.State as IComputationStateWithFinishTime;
			// Empty text when the computation has no finish timestamp.
			if (timedComputationState != null && timedComputationState.FinishTimestamp.HasValue)
			{
				return GetFinishedTimestampString(timedComputationState.FinishTimestamp.Value);
			}

			return string.Empty;
		}

		private static string GetFinishedTimestampString(DateTime timestamp)
		{
			// Only calendar dates are compared. Example: a timestamp from the previous evening
			// matches todayDate.AddDays(-1) and gives the yesterday prefix plus short time;
			// anything older gets the full short date and time.
			DateTime timestampDate = timestamp.Date;
			DateTime todayDate = DateTime.Now.Date;

			if (timestampDate == todayDate)
			{
				return Strings.WpfCatalogEditorWrapper_RetrievedToday + timestamp.ToShortTimeString();
			}

			if (timestampDate == todayDate.AddDays(-1))
			{
				return Strings.WpfCatalogEditorWrapper_RetrievedYesterday + timestamp.ToShortTimeString();
			}

			return Strings.WpfCatalogEditorWrapper_RetrievedFormat + timestamp.ToShortDateString() + " " +
				   timestamp.ToShortTimeString();
		}

		#endregion

		#region Event Raisers

		private void OnContentChanged(EventArgs e)
		{
			// The null-conditional call makes raising safe with no subscribers; the same applies
			// to EditItemUpdated.
			this.ContentChanged?.Invoke(this, e);
		}

		private void OnContentChanged()
		{
			this.OnContentChanged(EventArgs.Empty);
		}

		private void OnEditItemUpdated(ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
		{
			this.EditItemUpdated?.Invoke(this, e);
		}

		private void OnEditItemUpdated(CatalogItem item, ComputationItem computation)
		{
			// Item and computation are sent together as one Tuple in the event payload.
			this.OnEditItemUpdated(new ObjectEventArgs<Tuple<CatalogItem, ComputationItem>>(new Tuple<CatalogItem, ComputationItem>(item, computation)));
		}

		#endregion

		#endregion
	}
}
