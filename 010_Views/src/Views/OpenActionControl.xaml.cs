/*
 * Searches the catalog as the user types, trims the results to the allowed result types and to
 * hits in a name or description, and opens a chosen item by adding an asset action to the work
 * area. Search, LoadAsync and OpenItem share one cancellation source, and each cancels the
 * previous operation before starting its own, so only the latest request can finish. The
 * hasResults and hasError flags decide, through UpdateVisibility, whether the error label, the
 * results panel or the catalog tabs are shown. While work is in flight a status overlay covers
 * those three elements, and it is hidden again in each search's finally block.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Logging;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.ActionCatalog;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Views
{
    /// <summary>
    /// Interaction logic for OpenActionControl.xaml
    /// </summary>
    internal sealed partial class OpenActionControl : UserControl
    {
        /// <summary>
        /// Result types that searches keep. An empty array turns the filter off and keeps every
        /// type, and a result with no type is always dropped while the array is non-empty.
        /// </summary>
        public CatalogResultType[] ResultTypes = [CatalogResultType.Automation, CatalogResultType.EmbeddedAutomation];

        /// <summary>
        /// Visibility state read by UpdateVisibility. hasError takes precedence, and both flags are
        /// cleared by ResetSearchView.
        /// </summary>
        private bool hasResults;
        private bool hasError;
        /// <summary>
        /// Source for the operation in flight. CancelPending cancels it before a replacement is
        /// created, so a stale search ends in OperationCanceledException and is ignored.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;

        public OpenActionControl()
        {
            InitializeComponent();
            // The error label's retry button, as the catalog search panel adds it.
            ErrorLabel.AddRowButton(ResourceStrings.ResolveString(548666039), 75.0, 10.0, HorizontalAlignment.Center, OnRetryClick);
        }

        /// <summary>
        /// Clears the error first so the retry shows the tabs or results again rather than the old
        /// error, then reruns the search for the current term.
        /// </summary>
        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            hasError = false;
            UpdateVisibility();
            Search();
        }

        /// <summary>
        /// Runs on every term change. Overlapping searches are cut short because each new Search
        /// cancels the previous one.
        /// </summary>
        private void OnSearchTermChanged(object sender, StringEventArgs e)
        {
            Search();
        }
        
        private void OnSearchResultSelected(object sender, ObjectEventArgs<Guid> e)
        {
            OpenItem(e.Object);
        }

        /// <summary>
        /// Searches the catalog for items matching the current value in the search text control.
        /// </summary>
        private async void Search()
        {
            try
            {
                // A blank or whitespace-only term is not sent to the catalog. The view returns to
                // its initial state and any running request is cancelled.
                if (string.IsNullOrWhiteSpace(GetSearchTerm()))
                {
                    ResetSearchView();
                    return;
                }
        
                //show search status message control
                CancelPending();
                ShowStatus(Strings.dje_zMQ2_zSearchingBe0zbe2zSharedCatalogEl ?? "");
                
                // Created after CancelPending has cancelled the old source, so the await below is
                // tied only to this search.
                cancellationTokenSource = new CancellationTokenSource();
                var catalogSearchResults = await CatalogOperations.SearchRecordsAsync(GetSearchTerm(), null, null, cancellationTokenSource);
        
                // For example, a result typed Automation stays, while one of any other type, or
                // with no type, is removed here.
                if (ResultTypes.Length > 0)
                {
                    catalogSearchResults = catalogSearchResults.Where(IsSelectedResultType).ToList(); //keep selected types
                }
        
                var visibleResults = new List<CatalogSearchResult>();
                foreach (var searchResult in catalogSearchResults) //Include results where the Name or Description matched the search term
                {
                    // Replaces SearchHits on the result object itself. A result with three hits,
                    // one in Name and two elsewhere, keeps one hit and stays, while a result left
                    // with zero hits is dropped.
                    searchResult.SearchHits = searchResult.SearchHits.Where(hit => hit.MatchedIn is CatalogSearchMatch.Name or CatalogSearchMatch.Description).ToList();
                    
                    if (searchResult.SearchHits.Count > 0) //results that matched name or description
                    {
                        visibleResults.Add(searchResult);
                    }
                }
                
                SearchResultsPanel.ShowResults(visibleResults);
                // Set even when visibleResults is empty, so the results panel, not the tabs, is
                // shown for a search that matched nothing.
                hasResults = true;
                UpdateVisibility();
            }
            catch (OperationCanceledException)
            {
                //ignore - search was cancelled because user modified the search term
                //without waiting for the prior result to return
            }
            catch (Exception e)
            {
                ReportError(e, Strings.dje_zMQ2_zProblemWhileLo39s3fzbe1zask5zSh);
            }
            finally
            {
                //hide search status message control
                HideStatus();
            }
        }

        /// <summary>
        /// Resets search UI.
        /// </summary>
        private void ResetSearchView()
        {
            // Cancels outstanding work before clearing the flags, so a late result cannot bring
            // the results panel back after the reset.
            CancelPending();
                
            SearchBox.ResetSearch(); //show search help text panel

            hasError = false;
            hasResults = false;

            UpdateVisibility();
        }

        /// <summary>
        /// Opens the selected catalog item
        /// </summary>
        private async void OpenItem(Guid itemId)
        {
            // Also cancels any running search, so its results cannot replace the view while the
            // item is being fetched.
            CancelPending();

            //get selected CatalogItem
            cancellationTokenSource = new CancellationTokenSource();
            // The status, hide and error callbacks are passed in, so this call reports failures
            // through ReportError itself.
            var selectedCatalogItem = await CatalogOperations.GetItemWithCallbacksAsync(
                itemId,
                () => ShowStatus(Strings.dje_zMQ2_zSearchingBe0zbe2zSharedCatalogEl ?? ""), //show search message control
                HideStatus,
                exception => ReportError(exception, Strings.dje_zMQ2_zProblemWhileOp3m23zinAssetMayR),
                cancellationTokenSource); //get item from server

            // A null item means nothing was fetched, so no action is added.
            if (selectedCatalogItem != null)
            {
                //perform open operation
                AddActionButtonsControl.AddAction(
                    new AssetAction
                    {
                        AssetId = selectedCatalogItem.Id,
                        AssetDescription = selectedCatalogItem.Description,
                        AssetIconName = selectedCatalogItem.IconName,
                        AssetPath = selectedCatalogItem.FullPath,
                        AssetName = selectedCatalogItem.Name,
                    },
                    Morph.Global.WorkArea,
                    Window.GetWindow(this)
                );
            }
        }

        /// <summary>
        /// Updates the visibilities of the tabs.
        /// </summary>
        private void UpdateVisibility()
        {
            // Exactly one of the three is visible. With an error only the label shows, and
            // otherwise the flag hasResults picks the results panel when true or the catalog tabs
            // when false.
            WpfUtil.SetVisibility(hasError, ErrorLabel);
            WpfUtil.SetVisibility(hasResults && !hasError, SearchResultsPanel);
            WpfUtil.SetVisibility(!hasResults && !hasError, CatalogTabs);
        }

        private void ReportError(Exception exception, string message)
        {
            Loggers.App.Error(exception, message);
            // The message is lowercased and placed between Strings.Trying and Strings.Again to
            // form the retry text shown under the error.
            ErrorLabel.ShowError(exception, null, Strings.Trying + message.ToLower() + Strings.Again);
            hasError = true;
            UpdateVisibility();
        }

        private string GetSearchTerm()
        {
            return SearchBox.GetQuery();
        }

        private void SetSearchTerm(string searchTerm)
        {
            SearchBox.SetQuery(searchTerm);
        }

        public void ClearQuery()
        {
            SearchBox.FocusInput();
        }
        
        public void FocusSelectedTab()
        {
            // Each of the four tabs maps to its own browser. If none of them is selected, nothing
            // is faded.
            if (CatalogTabs.SelectedItem == FirstTab)
            {
                WindowHelper.FadeBackground(FirstCatalogBrowser);
            }
            else if (CatalogTabs.SelectedItem == SecondTab)
            {
                WindowHelper.FadeBackground(SecondCatalogBrowser);
            }
            else if (CatalogTabs.SelectedItem == ThirdTab)
            {
                WindowHelper.FadeBackground(ThirdCatalogBrowser);
            }
            else if (CatalogTabs.SelectedItem == FourthTab)
            {
                WindowHelper.FadeBackground(FourthCatalogBrowser);
            }
        }
        
        /// <summary>
        /// Runs the same search and filtering as Search, but hands the results to
        /// FirstCatalogBrowser. It does not set hasResults or call UpdateVisibility unless an error
        /// is reported.
        /// </summary>
        public async void LoadAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(GetSearchTerm()))
                {
                    ResetSearchView();
                    return;
                }
        
                //show search status message control
                CancelPending();
                ShowStatus(Strings.dje_zMQ2_zSearchingBe0zbe2zMyCatalogElement ?? "");
                
                cancellationTokenSource = new CancellationTokenSource();
                var catalogSearchResults = await CatalogOperations.SearchRecordsAsync(GetSearchTerm(), null, null, cancellationTokenSource);
        
                if (ResultTypes.Length > 0)
                {
                    catalogSearchResults = catalogSearchResults.Where(IsSelectedResultType).ToList(); //keep selected types
                }
        
                var visibleResults = new List<CatalogSearchResult>();
                foreach (var searchResult in catalogSearchResults) //Include results where the Name or Description matched the search term
                {
                    searchResult.SearchHits = searchResult.SearchHits.Where(hit => hit.MatchedIn is CatalogSearchMatch.Name or CatalogSearchMatch.Description).ToList();
                    
                    if (searchResult.SearchHits.Count > 0) //results that matched name or description
                    {
                        visibleResults.Add(searchResult);
                    }
                }

                FirstCatalogBrowser.ShowSearchResults(visibleResults);
            }
            catch (OperationCanceledException)
            {
                //ignore - search was cancelled because user modified the search term
                //without waiting for the prior result to return
            }
            catch (Exception e)
            {
                ReportError(e, Strings.dje_zMQ2_zProblemWhileSe6tzbusinessWorkfl7m2);
            }
            finally
            {
                //hide search status message control
                HideStatus();
            }            
        }
        
        /// <summary>
        /// Stops both this control's own request and any loading in all four browsers.
        /// </summary>
        public void CancelPending()
        {
            cancellationTokenSource?.Cancel(); //cancel stale search, if any

            FirstCatalogBrowser.CancelLoading();
            SecondCatalogBrowser.CancelLoading();
            ThirdCatalogBrowser.CancelLoading();
            FourthCatalogBrowser.CancelLoading();
        }

        public bool IsFirstPanelSelected()
        {
            // Returns the first browser's enabled state.
            return FirstCatalogBrowser.GetIsEnabled();
        }

        public void SetPanelsEnabled(bool isEnabled)
        {
            FirstCatalogBrowser.SetIsEnabled(isEnabled);
            SecondCatalogBrowser.SetIsEnabled(isEnabled);
            ThirdCatalogBrowser.SetIsEnabled(isEnabled);
            FourthCatalogBrowser.SetIsEnabled(isEnabled);
        }
         
        public void ShowStatus(string message)
        {
            // Shows the message over the tabs, results panel and error label only after a delay of
            // 50, so a short operation may finish before anything is displayed.
            StatusOverlay.ShowAfterDelay(message,
                50,
                [CatalogTabs, SearchResultsPanel, ErrorLabel],
                null
            );
        }

        public void HideStatus()
        {
            StatusOverlay.Hide(false);
        }

        /// <summary>
        /// Hides messaging control.
        /// </summary>
        public void ResetStatus()
        {
            // Unlike HideStatus, this cancels a pending overlay, so a message still waiting out
            // its delay is never shown.
            StatusOverlay.CancelPending();
        }

        private bool IsSelectedResultType(CatalogSearchResult searchResult)
        {
            // A result without a type never passes this check.
            if (searchResult.ResultType != null)
            {
                return ResultTypes.Contains(searchResult.ResultType.Value);
            }
            return false;
        }
    }
}
