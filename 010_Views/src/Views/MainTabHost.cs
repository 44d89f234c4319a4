/*
 * Hosts the explorer side of the main window: a start screen tab and an editor tab whose workflow
 * host shows workflows, analyses, catalog items and computations. The constructor wires the
 * presenter, child controls and app-wide events (connection, catalog, recent activity and
 * computation reloads) so that the start screen refreshes itself. Switching tabs through
 * viewSelector drives OnViewSelectionChanged, which swaps the grid rows and visibility and
 * activates or deactivates the presenter. Open methods resolve shortcuts, check the file extension
 * and route to the workflow host, the project opener or the workflow editor mode of MainWindow.
 * The static catalog helpers load an item by id and choose an opener from its computed flag or
 * result type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Computations;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
namespace Views
{
		internal sealed partial class MainTabHost : UserControl, IHostView
		{
				/// <summary>
				/// Must be set before any handler that reads MainWindow runs, for example
				/// OnComputationsReloaded or OnViewSelectionChanged.
				/// </summary>
				private Morph.MainWindow mainWindow;
				private HostPresenter presenter;
				/// <summary>
				/// True only while a workflow opened through OpenWorkflowShortcutAsync is shown;
				/// OnWorkflowClosed then returns to the workflow editor instead of the start tab.
				/// </summary>
				private bool openedFromEditor;
				public Morph.MainWindow MainWindow
				{
						get
						{
								return mainWindow;
						}

						set
						{
								mainWindow = value;
						}
				}

				public MainTabHost()
				{
						InitializeComponent();
						// The presenter is created before the child controls are wired, so
						// GetPresenter is already valid in any callback they raise.
						SetPresenter(new HostPresenter(this));
						startScreen.AppControl = this;
						workflowHost.SetHostControl(this);
						appBar.SetWorkflowHost(workflowHost);
						// Paths offered to the filter registry are accepted only when the workflow
						// host reports that it can open them.
						FilterRegistry.SetPathHandler(CanHandlePath);
						// The WPF weak event manager subscribes without the service holding a
						// strong reference to this control; the handler itself does nothing.
						PropertyChangedEventManager.AddHandler(ComputationsService.GetInstance(), OnComputationsPropertyChanged, ResourceStrings.Get(-1197687123));
						ComputationsService.GetInstance().ComputationsReloaded += OnComputationsReloaded;
						AppEvents.AddConnectionChangedHandler(delegate
						{
								startScreen.SetAvailabilityOfControls();
								startScreen.Refresh(false);
						});
						AppEvents.AddCatalogChangedHandler(OnCatalogChanged);
						// Any change to recent activity, including the entries added in
						// OpenPathOrBrowseAsync, rebuilds the recent list on the start screen.
						AppContext.GetRecentActivity().AddChangedHandler(OnRecentItemsChanged);
				}

				public HostPresenter GetPresenter()
				{
						return presenter;
				}

				private void SetPresenter(HostPresenter value)
				{
						presenter = value;
				}

				public Guid? GetCurrentCatalogId()
				{
						return startScreen.CatalogControl.Selection.GetSelectedId();
				}

				private void OnLoaded(object sender, RoutedEventArgs e)
				{
						LayoutHelper.Collapse(workflowTab);
						LayoutHelper.Collapse(appBar);
						startScreen.Initialize();
						startScreen.RefreshRecent();
						// Removing the handler before adding it keeps a single subscription,
						// although the constructor already subscribed and OnUnloaded may have
						// removed it before the control is loaded again.
						ComputationsService.GetInstance().ComputationsReloaded -= OnComputationsReloaded;
						ComputationsService.GetInstance().ComputationsReloaded += OnComputationsReloaded;
				}

				private void OnUnloaded(object sender, RoutedEventArgs e)
				{
						ComputationsService.GetInstance().ComputationsReloaded -= OnComputationsReloaded;
				}

				private void OnRecentItemsChanged(object sender, EventArgs e)
				{
						startScreen.RefreshRecent();
				}

				private void OnCatalogChanged(object sender, EventArgs e)
				{
						startScreen.Refresh(true);
				}

				private void OnComputationsPropertyChanged(object sender, PropertyChangedEventArgs e)
				{
				}

				/// <summary>
				/// Reloads are ignored unless the main window is in Explorer mode. The refresh is
				/// queued on this control's dispatcher at Background priority, so it runs on the UI
				/// thread after more urgent pending work.
				/// </summary>
				private void OnComputationsReloaded()
				{
						if (MainWindow.AppMode != AppMode.Explorer)
						{
								return;
						}
						Dispatcher.BeginInvoke((Action)delegate
						{
								startScreen.RefreshComputations();
						}, DispatcherPriority.Background);
				}

				/// <summary>
				/// Selecting the start tab also raises OnViewSelectionChanged, which restores the
				/// start screen layout and deactivates the presenter.
				/// </summary>
				public void Show()
				{
						statusBar.Panel.SetVisible(true);
						appBar.Panel.SetVisible(true);
						SelectStartTab();
				}

				public void Hide()
				{
						statusBar.Panel.SetVisible(false);
						appBar.Panel.SetVisible(false);
						GetPresenter().Deactivate();
				}

				public void OpenHelp()
				{
						Global.OpenHelp();
				}

				private void SelectStartTab()
				{
						viewSelector.SelectedItem = startTab;
				}

				/// <summary>
				/// Each Show/Open method below switches to the editor tab first, so the workflow
				/// host is visible before it receives the content.
				/// </summary>
				public void ShowExploreDatasetWorkspace(CatalogItem item, Dataset dataset, AnalysisView analysisView)
				{
						viewSelector.SelectedItem = editorTab;
						appBar.Focus();
						workflowHost.ShowCatalogItem(item, dataset, analysisView);
				}

				public void ShowExploreDatasetWorkspace(ComputationItem computation, string path)
				{
						viewSelector.SelectedItem = editorTab;
						appBar.Focus();
						workflowHost.ShowComputation(computation, path);
				}

				public async Task OpenWorkflowPathAsync(string path)
				{
						viewSelector.SelectedItem = editorTab;
						appBar.Focus();
						await workflowHost.OpenWorkflowAsync(path);
				}

				public async Task OpenAnalysisAsync(string path, Dataset dataset, AnalysisView analysisView)
				{
						viewSelector.SelectedItem = editorTab;
						appBar.Focus();
						await workflowHost.OpenAnalysisAsync(path, dataset, analysisView);
				}

				public void OpenLocalProject(string path)
				{
						ProjectOpener.OpenProject(path, null, false, string.Empty, null, null, Window.GetWindow(this));
				}

				/// <summary>
				/// With no path given, the user picks a file in a dialog. A cancelled dialog leaves
				/// the path empty and ends the method. Only the two matched extensions do anything:
				/// each adds a recent activity entry and then opens the file. Any other extension
				/// is silently ignored.
				/// </summary>
				public async Task OpenPathOrBrowseAsync(string path)
				{
						if (string.IsNullOrEmpty(path))
						{
								path = FileDialogs.ShowOpenDialog(ResourceStrings.Get(-1197482917), ResourceStrings.Get(-1197612189), ResourceStrings.Get(-1197482936), null, true, Window.GetWindow(this));
						}
						if (string.IsNullOrEmpty(path))
						{
								return;
						}
						path = ShortcutHelper.ResolveShortcut(path);
						string extension = FileSystemUtil.SafeGetExtension(path);
						if (StringUtil.AreStringsEqualCaseInsensitive(extension, ResourceStrings.Get(-1197612189)))
						{
								AppContext.GetRecentActivity().Add(new ActivityItem(ItemSource.LocalFile, path));
								await OpenWorkflowPathAsync(path);
								return;
						}
						if (StringUtil.AreStringsEqualCaseInsensitive(extension, ResourceStrings.Get(-1197669745)))
						{
								AppContext.GetRecentActivity().Add(new ActivityItem(ItemSource.LocalProject, path));
								OpenLocalProject(path);
						}
				}

				/// <summary>
				/// Opens the file only when the resolved path has the project extension. It then
				/// switches the main window to workflow editor mode and loads the project there.
				/// Exceptions go to Global.HandleException instead of reaching the caller.
				/// </summary>
				public void OpenProjectFile(string path)
				{
						if (string.IsNullOrEmpty(path))
						{
								return;
						}
						try
						{
								path = ShortcutHelper.ResolveShortcut(path);
								if (!string.IsNullOrEmpty(path) && StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(path), ResourceStrings.Get(-1197669745)))
								{
										MainWindow.AppMode = AppMode.WorkflowEditor;
										MainWindow.WorkflowAppControl.HideStartScreen(true);
										MainWindow.WorkflowAppControl.LoadProject(path, true);
								}
						}
						catch (Exception e)
						{
								Global.HandleException(e, null, null);
						}
				}

				public void HandleDroppedFile(string path)
				{
						try
						{
								path = ShortcutHelper.ResolveShortcut(path);
								// The workflow editor's drop handler takes an array, so the single
								// path is wrapped in one.
								string[] array = new string[1] { path };
								if (StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(path), ResourceStrings.Get(-1197612189)))
								{
										MainWindow.AppMode = AppMode.WorkflowEditor;
										MainWindow.WorkflowAppControl.HideStartScreen(true);
										MainWindow.WorkflowAppControl.HandleFilesDrop(array, null);
								}
						}
						catch (Exception e)
						{
								Global.HandleException(e, null, null);
						}
				}

				/// <summary>
				/// async void, so callers cannot await it. An empty path opens a file browser
				/// first, and the chosen file opens as an analysis with no dataset or view.
				/// </summary>
				public async void OpenDroppedItemAsync(string path)
				{
						if (string.IsNullOrEmpty(path))
						{
								path = await BrowseDialogs.SelectFileAsync(string.Empty, null);
						}
						if (!string.IsNullOrEmpty(path))
						{
								await OpenAnalysisAsync(path, null, null);
						}
				}

				private void OnComputationsChanged(object sender, EventArgs e)
				{
						startScreen.RefreshComputations();
				}

				/// <summary>
				/// The closed computation, if any, is discarded from the start screen first. The
				/// start tab is selected only when nothing is left open, so closing one of several
				/// workflows keeps the editor tab.
				/// </summary>
				private void OnWorkflowClosed(object sender, ObjectEventArgs<Tuple<CatalogItem, ComputationItem>> e)
				{
						if (e.Object.Item2 != null)
						{
								startScreen.DiscardComputation(e.Object.Item2.ComputationId);
						}
						if (openedFromEditor)
						{
								ReturnToEditor();
						}
						else if (!workflowHost.HasOpenWorkflows())
						{
								SelectStartTab();
						}
				}

				private void OnViewSelectionChanged(object sender, SelectionChangedEventArgs e)
				{
						// Start tab: the explorer row collapses to 0 and the start row takes all
						// the space. Any other non-null tab gives the start row a fixed 100 units
						// and the explorer row the rest. A null selection changes nothing.
						if (viewSelector.SelectedItem == startTab)
						{
								MainWindow.ShowAppBar();
								viewSelector.Collapse();
								explorerRow.Height = new GridLength(0.0);
								startRow.Height = new GridLength(1.0, GridUnitType.Star);
								WpfUtil.SetVisibility(true, startScreen);
								WpfUtil.SetVisibility(false, workflowHost);
								GetPresenter().Deactivate();
						}
						else if (viewSelector.SelectedItem != null)
						{
								appBar.Activate();
								MainWindow.HideAppBar();
								viewSelector.Expand();
								startRow.Height = new GridLength(100.0);
								explorerRow.Height = new GridLength(1.0, GridUnitType.Star);
								WpfUtil.SetVisibility(false, startScreen);
								WpfUtil.SetVisibility(true, workflowHost);
								GetPresenter().Activate();
						}
				}

				/// <summary>
				/// Shortcut mode is entered before the workflow opens. The start tab is hidden and
				/// openedFromEditor is set only afterwards, so closing this workflow later calls
				/// ReturnToEditor. Paths with other extensions do nothing.
				/// </summary>
				public async void OpenWorkflowShortcutAsync(string path)
				{
						if (string.IsNullOrEmpty(path))
						{
								return;
						}
						path = ShortcutHelper.ResolveShortcut(path);
						if (StringUtil.AreStringsEqualCaseInsensitive(FileSystemUtil.SafeGetExtension(path), ResourceStrings.Get(-1197612189)))
						{
								workflowHost.EnterShortcutMode();
								await OpenWorkflowPathAsync(path);
								WpfUtil.SetVisibility(false, startTab);
								appBar.EnterShortcutMode();
								openedFromEditor = true;
						}
				}

				/// <summary>
				/// Undoes OpenWorkflowShortcutAsync: closes the workflow, leaves shortcut mode on
				/// both controls, shows the start tab again and selects the main command tab of the
				/// workflow editor. It then clears the flag so the next close behaves normally.
				/// </summary>
				public void ReturnToEditor()
				{
						workflowHost.CloseWorkflow();
						appBar.ExitShortcutMode();
						workflowHost.ExitShortcutMode();
						WpfUtil.SetVisibility(true, startTab);
						workflowHost.GetHostControl().MainWindow.AppMode = AppMode.WorkflowEditor;
						workflowHost.GetHostControl().MainWindow.WorkflowAppControl.tabCommands.SelectedItem = workflowHost.GetHostControl().MainWindow.WorkflowAppControl.tbiMain;
						openedFromEditor = false;
				}

				/// <summary>
				/// LoadViewMode and SaveViewMode mirror each other: one copies the stored setting
				/// into the start screen and the workflow host, the other writes their current
				/// modes back.
				/// </summary>
				public void LoadViewMode()
				{
						startScreen.ViewMode = AppContext.GetSettings().ViewMode;
						workflowHost.ApplyViewMode();
				}

				public void SaveViewMode()
				{
						AppContext.GetSettings().ViewMode = startScreen.ViewMode;
						workflowHost.StoreViewMode();
				}

				/// <summary>
				/// Computed items are checked before result type, so a computed item never reaches
				/// the type branches. The filters are passed only to the computed and asset-filter
				/// openers. Result types with no matching branch do nothing.
				/// </summary>
				public static async void OpenCatalogItemWithFiltersAsync(Guid catalogId, KeyValuePair<string, string>[] filters)
				{
						CatalogItem projectItem = await CatalogService.LoadItemAsync(catalogId, true, true, true, false, AppContext.GetMainWindow());
						if (projectItem == null)
						{
								return;
						}
						if (projectItem.IsComputed)
						{
								ComputedItemOpener.Open(projectItem, null, true, string.Empty, filters, null, AppContext.GetMainWindow());
						}
						else if (HelperUtil.IsOneOf(projectItem.ResultType, (CatalogResultType)10, (CatalogResultType)11))
						{
								AssetFilterOpener.Open(projectItem, true, filters, AppContext.GetMainWindow());
						}
						else if (projectItem.ResultType == (CatalogResultType)2)
						{
								AppContext.GetMainWindow().ExplorerAppControl.ShowExploreDatasetWorkspace(projectItem, null, null);
						}
						else if (projectItem.ResultType == (CatalogResultType)3)
						{
								CatalogItemWindow.ShowItemWindow(projectItem, true, AppContext.GetMainWindow());
						}
						else if (projectItem.ResultType == (CatalogResultType)6)
						{
								await CatalogService.TryOpenItemAsync(projectItem, AppContext.GetMainWindow());
						}
						else if (projectItem.ResultType == (CatalogResultType)4)
						{
								// The app mode is switched before the item opens, so the file
								// manager control is the active view when it receives the item.
								AppContext.GetMainWindow().AppMode = AppMode.FileManager;
								await AppContext.GetMainWindow().FileManagerAppControl.OpenItemAsync(projectItem);
						}
				}

				public static async void OpenCatalogItemByIdAsync(Guid catalogId)
				{
						CatalogItem obj = await CatalogService.LoadItemAsync(catalogId, true, true, false, false, AppContext.GetMainWindow());
						if (obj == null)
						{
								return;
						}
						if (obj.IsComputed)
						{
								ComputedItemOpener.Open(obj, null, false, string.Empty, null, null, AppContext.GetMainWindow());
						}
						else if ((object)obj is IHasAssetFilters)
						{
								AssetFilterOpener.Open(obj, false, null, AppContext.GetMainWindow());
						}
						else
						{
								CatalogItemWindow.ShowItemWindow(obj, false, AppContext.GetMainWindow());
						}
				}

				public static void OpenCatalogItem(CatalogResultType resultType, Guid? parentId)
				{
						// Result types 10 and 11 need the server repository. Without it a warning
						// is shown and no item is created.
						if (HelperUtil.IsOneOf(resultType, (CatalogResultType)10, (CatalogResultType)11) && !DataConnectorRepositoryManager.UseServerRepository)
						{
								MessageDisplay.ShowWarning(ResourceStrings.Get(-1197482787), AppContext.GetMainWindow());
								return;
						}
						// A new, unsaved item is created under the given parent, initialized by
						// the catalog service and then edited in the item dialog.
						CatalogItem catalogItem = new CatalogItem(resultType)
						{
								ParentId = parentId
						};
						CatalogService.InitializeNewItem(catalogItem);
						CatalogItemDialog.ShowItemDialog(catalogItem, false, null, null, AppContext.GetMainWindow());
				}

				public static void OpenCatalogItem(CatalogItem item)
				{
						CatalogItemDialog.ShowItemDialog(item, false, null, null, AppContext.GetMainWindow());
				}

				public static async void OpenDefaultCatalogItemAsync(Guid catalogId)
				{
						CatalogItem projectItem = await CatalogService.LoadItemAsync(catalogId, true, true, true, false, AppContext.GetMainWindow());
						if (projectItem != null)
						{
								// Only result type 10 is checked against the server repository
								// here, unlike the two-type check in OpenCatalogItem.
								if (projectItem.ResultType == (CatalogResultType)10 && !DataConnectorRepositoryManager.UseServerRepository)
								{
										MessageDisplay.ShowWarning(ResourceStrings.Get(-1197482622), AppContext.GetMainWindow());
								}
								else
								{
										CatalogItemDialog.ShowItemDialog(projectItem, false, null, null, AppContext.GetMainWindow());
								}
						}
				}

				public static async void OpenCatalogItemDetailsAsync(Guid catalogId)
				{
						CatalogItem obj = await CatalogService.LoadItemAsync(catalogId, true, false, true, true, AppContext.GetMainWindow());
						if (obj != null)
						{
								ItemDetailsOpener.Open(obj, AppContext.GetMainWindow());
						}
				}

				public static void OpenComputedProject(CatalogItem item)
				{
						// Items whose result is not a ComputedResultBase are ignored.
						if (item.Result is ComputedResultBase)
						{
								AppContext.GetMainWindow().WorkflowAppControl.OpenProjectFromServer(((ComputedResultBase)item.Result).ProjectPath);
						}
				}

				/// <summary>
				/// Only a single dropped path gets a description. Null, empty or multiple paths
				/// leave an empty string and a null image. For example, two project files give no
				/// description. The extension is lower-cased and compared exactly, and both matched
				/// extensions use the same image resource.
				/// </summary>
				public static void GetDropDescription(string[] paths, out string description, out ImageSource image)
				{
						description = string.Empty;
						image = null;
						if (paths == null || paths.Length != 1)
						{
								return;
						}
						string extension = FileSystemUtil.SafeGetExtension(ShortcutHelper.ResolveShortcut(paths[0])).ToLower();
						if (extension == ResourceStrings.Get(-1197669745))
						{
								description = Localizer.Localize(ResourceStrings.Get(-1197482859));
								image = ImageLoader.Load(ResourceStrings.Get(-1197483151));
						}
						else if (extension == ResourceStrings.Get(-1197612189))
						{
								description = Localizer.Localize(ResourceStrings.Get(-1197482917));
								image = ImageLoader.Load(ResourceStrings.Get(-1197483151));
						}
				}

				private bool CanHandlePath(string path)
				{
						return workflowHost.CanOpen(path);
				}
		}
}
