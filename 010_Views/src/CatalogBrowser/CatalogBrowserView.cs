/*
 * A WPF control that shows a catalog either as the view model's listing or as a search results
 * panel, switching between them with the showingResults flag. Three routed commands are matched by
 * their StringTable names in both CommandCanExecute and ExecuteCommand, and they are enabled
 * according to catalogViewModel.tkb() and that flag. View model and results events are forwarded
 * to static CatalogController members, mostly by item Id. Every change of the flag is followed by
 * UpdateControls, which swaps the two panels' visibility and the toolbar's enabled state. Searches
 * run through a prompt dialog, CatalogSearchService.kxu and then resultsView.vrt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Wpf.Common.Utils;

namespace CatalogBrowser
{
  internal sealed partial class CatalogBrowserView : UserControl
  {
    /// <summary>
    /// The command names come from StringTable and are the keys compared in CommandCanExecute and
    /// ExecuteCommand, so the three names must stay distinct.
    /// </summary>
    public static RoutedCommand RefreshCommand = new RoutedCommand(StringTable.ixx(-1869867521),
      typeof(CatalogController));

    public static RoutedCommand ParentDirectoryCommand = new RoutedCommand(StringTable.ixx(-1869868011),
      typeof(CatalogController));

    public static RoutedCommand HomeDirectoryCommand = new RoutedCommand(StringTable.ixx(-1869868002),
      typeof(CatalogController));

    public CatalogBrowserView()
    {
      InitializeComponent();
    }

    public event EventHandler Dismissed;

    private CatalogController controller;

    public CatalogController GetController()
    {
      return controller;
    }

    public void SetController(CatalogController b)
    {
      controller = b;
    }

    /// <summary>
    /// True while resultsView is shown in place of the catalog listing; UpdateControls reads it, so
    /// each setter call here is followed by UpdateControls.
    /// </summary>
    private bool showingResults;

    public bool IsShowingResults()
    {
      return showingResults;
    }

    private void SetShowingResults(bool b)
    {
      showingResults = b;
    }

    /// <summary>
    /// Backspace goes up a level only when the catalog view model reports it can (tke). The handler
    /// is async void, so Handled is set before the await, while preview routing is still in
    /// progress.
    /// </summary>
    protected override async void OnPreviewKeyDown(KeyEventArgs keyArgs)
    {
      if (keyArgs.Key == Key.Back && catalogViewModel.tke())
      {
        keyArgs.Handled = true;
        await catalogViewModel.tkf();
      }

      // Runs after the optional Backspace handling, so the base preview handling still sees the
      // key.
      base.OnPreviewKeyDown(keyArgs);
    }

    private void CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // CanExecute can be queried before InitializeComponent has built catalogViewModel; returning
      // early leaves CanExecute at its default of false.
      if (!IsInitialized)
        return;

      // Commands are told apart by name, not by instance, and any other command routed here is
      // always enabled.
      var commandName = ((RoutedCommand)e.Command).Name;
      // All three commands are disabled while tkb() is true, and the second is also disabled while
      // search results are shown.
      if (commandName == StringTable.ixx(-1869867521))
        e.CanExecute = !catalogViewModel.tkb();
      else if (commandName == StringTable.ixx(-1869868011))
        e.CanExecute = !IsShowingResults() && !catalogViewModel.tkb();
      else if (commandName == StringTable.ixx(-1869868002))
        e.CanExecute = !catalogViewModel.tkb();
      else
        e.CanExecute = true;
    }

    private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ExecuteCommand(((RoutedCommand)e.Command).Name);
    }

    /// <summary>
    /// Public so callers can run a command by name without routing; a name that matches none of the
    /// three does nothing.
    /// </summary>
    public async void ExecuteCommand(string command)
    {
      if (command == StringTable.ixx(-1869867521))
        await LoadRootAsync();
      else if (command == StringTable.ixx(-1869868011))
        PromptSearch();
      else if (command == StringTable.ixx(-1869868002))
        await catalogViewModel.tjs();
    }

    private void ViewModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // ChangeViewModeAsync detaches this handler while it re-initializes the combo box, so its
      // own selection change does not call back in here.
      ChangeViewModeAsync(GetViewMode());
    }

    private void CatalogViewModel_StateChanged(object sender, EventArgs e)
    {
      // update which buttons are enabled
      UpdateControls();

      // WPF re-queries CanExecute only on its own triggers, so forcing a requery makes the command
      // buttons follow the new tkb() state at once.
      CommandManager.InvalidateRequerySuggested();
    }

    private void CatalogViewModel_ItemActivated(object sender, ObjectEventArgs<CatalogItem> e)
    {
      // Item handlers pass only the item Id to the controller; the properties handler passes the
      // whole item, and the run handler adds a null second argument.
      CatalogController.ufs(e.Object.Id);
    }

    private void CatalogViewModel_ItemEditRequested(object sender, ObjectEventArgs<CatalogItem> e)
    {
      CatalogController.ufu(e.Object.Id);
    }

    private void CatalogViewModel_ItemDeleteRequested(object sender, ObjectEventArgs<CatalogItem> e)
    {
      CatalogController.ufv(e.Object.Id);
    }

    private void CatalogViewModel_ItemPropertiesRequested(object sender, ObjectEventArgs<CatalogItem> e)
    {
      CatalogController.ufw(e.Object);
    }

    private void CatalogViewModel_ItemViewRequested(object sender, ObjectEventArgs<CatalogItem> e)
    {
      OpenDatasetItem(e.Object);
    }

    private void CatalogViewModel_ItemRunRequested(object sender, ObjectEventArgs<CatalogItem> e)
    {
      CatalogController.ufr(e.Object.Id, null);
    }

    private void CatalogViewModel_ItemMoved(object sender, ObjectEventArgs<Tuple<CatalogItemBase, CatalogDirectory>> e)
    {
    }

    private void CatalogViewModel_ItemChanged(object sender, ObjectEventArgs<CatalogItemBase> e)
    {
    }

    private void CatalogViewModel_DirectoryChanged(object sender, ObjectEventArgs<CatalogDirectory> e)
    {
    }

    private void CatalogViewModel_Reloaded(object b, EventArgs d)
    {
      // A reload always brings the catalog listing back into view.
      SetShowingResults(false);
      UpdateControls();
    }

    private async void ResultsView_DirectorySelected(object c, ObjectEventArgs<Guid?> args)
    {
      // Picking a directory in the results leaves results mode first, then tjt runs before tjy
      // loads the chosen Guid?, which may be null.
      SetShowingResults(false);
      UpdateControls();

      catalogViewModel.tjt();
      await catalogViewModel.tjy(args.Object);
    }

    private void ResultsView_ItemActivated(object b, ObjectEventArgs<CatalogItem> d)
    {
      CatalogController.ufs(d.Object.Id);
    }

    public void OpenDatasetItem(CatalogItem aCatalogItem)
    {
      try
      {
        // Only items whose Result is a DatasetResult are opened; any other result type is ignored
        // without a message.
        if (aCatalogItem.Result is DatasetResult aDataset)
        {
          dje_zK4K7BHTP22D542Z7N8WEB87HBF84EPR3Z2_ejd.EditServerFile(aDataset.FilePath, Window.GetWindow(this));
        }
      }
      catch (Exception exception)
      {
        // Any failure is reported in a dialog owned by this window, with the exception message
        // appended to a StringTable prefix.
        ErrorDialog.nra(StringTable.ixx(-1869839570) + exception.Message,
          Window.GetWindow(this));
      }
    }

    public async void ReloadCatalog(bool reloadItems)
    {
      // The flag is cleared and controls updated before the awaits, so the listing becomes visible
      // at once.
      SetShowingResults(false); // force the catalog contents back into view
      UpdateControls();

      // With reloadItems true, tjt runs before tjs, the same order used when a directory is picked
      // from the results.
      if (reloadItems)
        catalogViewModel.tjt();

      await catalogViewModel.tjs();
    }

    public async Task LoadRootAsync()
    {
      await catalogViewModel.tkg();
    }

    public void PromptSearch()
    {
      var aQueryAndScope = dje_zX76EUG9NU2MAZDR7W44ZJ57NU3CCM7PWJX_ejd.akmb(Window.GetWindow(this));

      // A null result leaves the view unchanged; otherwise Item1 is the query text and Item2
      // chooses a scoped search.
      if (aQueryAndScope != null)
        RunSearch(aQueryAndScope.Item1, aQueryAndScope.Item2);
    }

    private async void RunSearch(string query, bool useTopLevel)
    {
      // The search is unscoped (null) unless useTopLevel is set; then tkp() is used when it has a
      // value, else SearchOptions.TopLevelDirectory.
      Guid? locationId = null;
      if (useTopLevel)
      {
        locationId = catalogViewModel.tkp().HasValue
          ? catalogViewModel.tkp()
          : ExtendedMorphServerApiClient.SearchOptions.TopLevelDirectory;
      }

      var aCatalogSearchResults = await CatalogSearchService.kxu(query, locationId, Window.GetWindow(this));

      // A null result leaves the current view as is.
      if (aCatalogSearchResults == null)
        return;

      // An empty list reaches the results view as null, so vrt gets null for zero hits and a
      // non-empty list otherwise.
      if (aCatalogSearchResults.Count == 0)
        ShowSearchResults(null);
      else
        ShowSearchResults(aCatalogSearchResults);
    }

    private void ShowSearchResults(List<CatalogSearchResult> aCatalogSearchResults)
    {
      // Results mode is switched on and the controls updated before the results are handed to vrt.
      SetShowingResults(true);
      UpdateControls();

      resultsView.vrt(aCatalogSearchResults);
    }

    private void DismissButton_Click(object sender, RoutedEventArgs e)
    {
      OnDismissed(EventArgs.Empty);
    }

    private async void SyncButton_Click(object c, RoutedEventArgs d)
    {
      await catalogViewModel.tjs();
    }

    private void UpdateControls()
    {
      // update the visibility
      WpfUtil.SetVisibility(IsShowingResults(), new UIElement[] { resultsView });
      // The two panels always have opposite visibility, both driven by the same flag.
      WpfUtil.SetVisibility(!IsShowingResults(), new UIElement[] { catalogViewModel });

      // update which buttons are enabled
      WpfUtil.EnableControls(!catalogViewModel.tkb(), new UIElement[] { toolbar, viewModeComboBox });
    }

    public CatalogViewMode GetViewMode()
    {
      return viewModeComboBox.SelectedEnumValue<CatalogViewMode>();
    }

    public void SetViewMode(CatalogViewMode aCatalogViewMode)
    {
      viewModeComboBox.Initialize<CatalogViewMode>(aCatalogViewMode, null);
    }

    public async void ChangeViewModeAsync(CatalogViewMode viewMode)
    {
      // Initialize changes the selection, which would raise SelectionChanged and call this method
      // again, so the handler is detached around it.
      viewModeComboBox.SelectionChanged -= ViewModeComboBox_SelectionChanged;

      SetViewMode(viewMode);

      viewModeComboBox.SelectionChanged += ViewModeComboBox_SelectionChanged;

      // Both views receive the new mode, but only the visible one is refreshed: tjs reloads the
      // listing, vrs redraws the results.
      catalogViewModel.tkm(viewMode);

      resultsView.vrw(viewMode);

      if (!IsShowingResults())
      {
        await catalogViewModel.tjs();
      }
      else
      {
        resultsView.vrs();
      }
    }

    private void ResultType9MenuItem_Click(object sender, RoutedEventArgs e)
    {
      // Each menu item creates a result of its cast type number in the location from tkp(), which
      // may be null.
      CreateResult((CatalogResultType)9, catalogViewModel.tkp());
    }

    private void ResultType2MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)2, catalogViewModel.tkp());
    }

    private void ResultType0MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)0, catalogViewModel.tkp());
    }

    private void ResultType7MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)7, catalogViewModel.tkp());
    }

    private void ResultType6MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)6, catalogViewModel.tkp());
    }

    private void ResultType5MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)5, catalogViewModel.tkp());
    }

    private void ResultType3MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)3, catalogViewModel.tkp());
    }

    private void ResultType1MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)1, catalogViewModel.tkp());
    }

    private void ResultType8MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)8, catalogViewModel.tkp());
    }

    private void ResultType4MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)4, catalogViewModel.tkp());
    }

    private void ResultType10MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)10, catalogViewModel.tkp());
    }

    private void ResultType11MenuItem_Click(object sender, RoutedEventArgs e)
    {
      CreateResult((CatalogResultType)11, catalogViewModel.tkp());
    }

    private void CreateResult(CatalogResultType aCatalogResultType, Guid? aLocationId)
    {
      CatalogController.uft(aCatalogResultType, aLocationId);
    }

    protected void OnDismissed(EventArgs e)
    {
      // With no subscribers the null-conditional call does nothing.
      Dismissed?.Invoke(this, e);
    }
  }
}
