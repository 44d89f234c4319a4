/*
 * Lets the user browse a catalogue or search it, then adds the chosen asset as a table to the
 * selected workspace. A non-blank query goes to Search, which cancels pending work, queries the
 * catalogue and keeps only results of the browser's result types that have path hits, then shows
 * them. The hasResults and hasError flags decide, through UpdateVisibility, which of the browser,
 * results view or error panel is visible. Search and asset adding share one cancellation source,
 * so starting either cancels the other, and unloading cancels both.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Views
{
    internal sealed partial class CatalogSearchPanel : NotifyingUserControl
    {
        private bool hasResults;
        private bool hasError;
        /// <summary>
        /// Replaced on each search or asset add; CancelPending cancels the previous one first.
        /// </summary>
        private CancellationTokenSource searchCancellation;

        public CatalogSearchPanel()
        {
            InitializeComponent();
            // These three types also filter search results in IsIncludedResult.
            this.CatalogBrowser.SetResultTypes(new CatalogResultType[3] { CatalogResultType.Dataset, CatalogResultType.Dashboard, CatalogResultType.DatabaseQuery });
            this.ErrorPanel.AddRowButton(StringTable.ResolveString(548666039), 75.0, 10.0, HorizontalAlignment.Center, OnRetryClick);
        }

        /// <summary>
        /// The add-data dialog calls this when it shows the page: the catalogue is loaded, as leaving the page
        /// (OnUnloaded) stops a load still running.
        /// </summary>
        public override void OnLoaded()
        {
            ReloadCatalogAsync();
        }

        public override void OnUnloaded()
        {
            CancelPending();
        }

        public string GetViewKey()
        {
            return StringTable.ResolveString(548666581);
        }

        /// <summary>
        /// The error flag is cleared before searching again, so the error panel hides while the
        /// same query reruns.
        /// </summary>
        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            hasError = false;
            UpdateVisibility();
            Search();
        }

        private void OnSearchRequested(object sender, StringEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// The content-changed event is raised only when the asset was added.
        /// </summary>
        private async void OnResultItemActivated(object sender, ObjectEventArgs<Guid> e)
        {
            int num = await AddAssetAsync(e.Object) ? 1 : 0;
            if (num != 0)
                OnContentChanged(EventArgs.Empty);
        }

        private async void OnCatalogItemChosen(object sender, ObjectEventArgs<Guid> e)
        {
            int num = await AddAssetAsync(e.Object) ? 1 : 0;
            if (num != 0)
                OnContentChanged(EventArgs.Empty);
        }

        private async void Search()
        {
            // A blank or whitespace-only query, such as "  ", resets the panel to the browser
            // instead of searching.
            if (string.IsNullOrWhiteSpace(GetSearchText()))
            {
                ResetSearch();
                return;
            }
            CatalogBrowser.ClearSelection();
            CancelPending();
            ShowBusy(StringTable.ResolveString(548666696));
            searchCancellation = new CancellationTokenSource();
            try
            {
                // Cancellation is swallowed, so a search superseded by a newer one leaves the
                // flags and views as they are.
                List<CatalogSearchResult> list = await CatalogOperations.SearchRecordsAsync(GetSearchText(), new Guid?(), null, searchCancellation);
                List<CatalogSearchResult> source = new List<CatalogSearchResult>();
                foreach (CatalogSearchResult item in list.Where(IsIncludedResult).ToList())
                {
                    // Only hits matched in the path are kept; a result whose hits are all
                    // elsewhere is dropped.
                    item.SearchHits = item.SearchHits.Where((CatalogSearchHit hit) => hit.MatchedIn == CatalogSearchMatch.Path).ToList();
                    if (item.SearchHits.Count > 0)
                        source.Add(item);
                }
                ResultsView.ShowResults(source);
                hasResults = true;
                UpdateVisibility();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ShowError(ex, StringTable.ResolveString(548666734));
            }
            finally
            {
                // Runs on success, error and cancellation alike, so the overlay never stays up
                // after a search.
                HideBusy();
            }
        }

        private void ShowError(Exception exception, string message)
        {
            Loggers.App.Error(exception, message);
            // The message is lower-cased and placed between two fixed strings for the panel text,
            // while the log keeps the original.
            ErrorPanel.ShowError(exception, null, StringTable.ResolveString(548666658) + message.ToLower() + StringTable.ResolveString(548617795));
            hasError = true;
            UpdateVisibility();
        }

        private string GetSearchText()
        {
            return SearchBox.GetQuery();
        }

        private void SetSearchText(string text)
        {
            SearchBox.SetQuery(text);
        }

        /// <summary>
        /// Error takes priority: the results view needs results and no error, and the browser shows
        /// only when neither flag is set, so exactly one of the three is visible.
        /// </summary>
        private void UpdateVisibility()
        {
            WpfUtil.SetVisibility(hasError, ErrorPanel);
            WpfUtil.SetVisibility(hasResults && !hasError, ResultsView);
            WpfUtil.SetVisibility(!hasResults && !hasError, CatalogBrowser);
        }

        private void ResetSearch()
        {
            // Cancels first so a late search cannot show results after the reset.
            CancelPending();
            SearchBox.ResetSearch();
            CatalogBrowser.ClearSelection();
            hasError = false;
            hasResults = false;
            UpdateVisibility();
        }

        public async void ReloadCatalogAsync()
        {
            await CatalogBrowser.ReloadAsync();
        }

        private void CancelPending()
        {
            searchCancellation?.Cancel();
            CatalogBrowser.CancelLoad();
        }

        public async Task<bool> AddSelectedItemAsync()
        {
            // With nothing selected, an error dialog is shown and false is returned without
            // calling AddAssetAsync.
            if (CatalogBrowser.GetSelectedItem() == null)
            {
                MessageDialogs.ShowError(StringTable.ResolveString(548666631), this);
                return false;
            }
            return await AddAssetAsync(CatalogBrowser.GetSelectedItem().Id);
        }

        private async Task<bool> AddAssetAsync(Guid assetId)
        {
            // An empty id returns false before any pending work is cancelled.
            if (assetId == Guid.Empty)
                return false;
            // Reuses the search cancellation source, so adding an asset stops a running search or
            // catalogue load.
            CancelPending();
            searchCancellation = new CancellationTokenSource();
            // The callbacks show the busy overlay, hide it, or route a failure to ShowError; a
            // null item makes the method return false.
            CatalogItem catalogItem = await CatalogOperations.GetItemWithCallbacksAsync(assetId, delegate
            {
                ShowBusy(StringTable.ResolveString(548666496));
            }, HideBusy, delegate (Exception ex)
            {
                ShowError(ex, StringTable.ResolveString(548666458));
            }, searchCancellation);
            if (catalogItem != null)
            {
                AssetAction item = new AssetAction
                {
                    AssetId = catalogItem.Id,
                    AssetDescription = catalogItem.Description,
                    AssetIconName = catalogItem.IconName,
                    AssetPath = catalogItem.FullPath,
                    AssetName = catalogItem.Name
                };
                // The asset is added as a one-element action list to the currently selected
                // workspace.
                Morph.Global.WorkArea.AddTableToSelectedWorkspace(new List<ActionBase>(1) { item }, null, null);
                return true;
            }
            return false;
        }

        public void ShowBusy(string message)
        {
            // The overlay covers all three views and appears only after the delay of 50.
            BusyOverlay.ShowAfterDelay(message, 50, new UIElement[] { CatalogBrowser, ResultsView, ErrorPanel }, null);
        }

        public void HideBusy()
        {
            BusyOverlay.Hide(false);
        }

        public void ClearBusy()
        {
            BusyOverlay.CancelPending();
        }

        /// <summary>
        /// A result with no type is excluded; otherwise it must be one of the browser's result
        /// types.
        /// </summary>
        private bool IsIncludedResult(CatalogSearchResult result)
        {
            if (result.ResultType.HasValue)
                return CatalogBrowser.GetResultTypes().Contains(result.ResultType.Value);
            return false;
        }
    }
}
