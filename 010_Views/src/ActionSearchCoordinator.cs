/*
 * Runs action search for the app: a background preload builds a search service and a lookup from
 * category to visible action, and then each query runs up to three stages (text, community,
 * vector). Each stage's results arrive on their own awaitable channel. SearchAsync refuses calls
 * until preload has started, waits for the index through DebounceAsync, and then starts the stages
 * on the thread pool without awaiting them. All stages of one query share one set of seen
 * categories, so an action reported by an earlier stage is dropped from later ones. A single
 * shared instance holds the service, the lookup and the open search window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.Ai;
using Morph.Ai.ActionSearch;
using Morph.CSContracts.Logging;
using Views;

internal sealed partial class ActionSearchCoordinator
{
    /// <summary>
    /// Created during preload and null until then, so GetAiServiceClient and the search stages need
    /// preload to have run first.
    /// </summary>
    private ActionSearchService? actionSearchService;
    /// <summary>
    /// Gate checked by SearchAsync; false on construction and false again after a failed preload.
    /// </summary>
    private bool proprietaryIndexAvailable;
    /// <summary>
    /// Maps an action's category to the action, and is looked up by a hit's HelpTopicTag. Preload
    /// builds it once; when two visible actions share a category, the later one overwrites the
    /// earlier.
    /// </summary>
    private Dictionary<string, ActionInfo>? helpLogByTag;
    /// <summary>
    /// The open search window, or null; its Closed handler clears it so the next Show builds a new
    /// window.
    /// </summary>
    private SearchWindow? actionSearchWindow;
    /// <summary>
    /// Completed when the action index is fully built; faulted if preload fails, so DebounceAsync
    /// then throws instead of waiting.
    /// </summary>
    private readonly TaskCompletionSource<bool> helpLogIndexReady = new();
    /// <summary>
    /// Only this instance is preloaded by InitializeInBackground; an instance made with the public
    /// constructor keeps its flag false, so its SearchAsync throws.
    /// </summary>
    private static readonly ActionSearchCoordinator instance = new();

    public ActionSearchCoordinator()
    {
    }

    public static ActionSearchCoordinator GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Assumes preload has at least created the service; before that the field is null and this
    /// call throws.
    /// </summary>
    public MorphAiServiceClient GetAiServiceClient()
    {
        return this.actionSearchService!.AiServiceClient;
    }

    /// <summary>
    /// Starts preload on the thread pool and returns at once without waiting for it. If the token
    /// is already canceled, Task.Run does not run preload, so the flag stays false and
    /// helpLogIndexReady never completes.
    /// </summary>
    public static Task InitializeInBackground(CancellationToken cancellationToken)
    {
        _ = Task.Run(async () => await ActionSearchCoordinator.GetInstance().PreloadInternalAsync(cancellationToken), cancellationToken);

        return Task.CompletedTask;
    }

    private async Task PreloadInternalAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Set before initialization, so SearchAsync accepts calls while initialization runs;
            // those calls then wait on helpLogIndexReady, and the flag is cleared if it throws.
            this.proprietaryIndexAvailable = true;
            this.actionSearchService = new ActionSearchService();
            await this.actionSearchService.Initialize(Morph.Licensing.LicenseManager.GetSignature(), cancellationToken);

            this.helpLogByTag = new Dictionary<string, ActionInfo>();
            foreach (var entry in ActionRegistry.GetVisibleActions())
            {
                // Actions with a blank category are logged and left out of the lookup.
                if (string.IsNullOrWhiteSpace(entry.GetCategory()))
                {
                    Loggers.App.Warning(ResourceStrings.ResolveString(548425268), entry.GetTypeName());
                    continue;
                }

                this.helpLogByTag![entry.GetCategory()] = entry;
            }

            // Completed only after the lookup is filled, so searches released by it see every
            // entry.
            helpLogIndexReady.TrySetResult(true);
        }
        catch (Exception ex)
        {
            Loggers.App.Error(ex, ResourceStrings.ResolveString(548425191));
            // Any failure lands here, including a cancel during Initialize. Searches started later
            // then throw at the flag check, and searches already waiting throw from DebounceAsync.
            this.proprietaryIndexAvailable = false;
            helpLogIndexReady.TrySetException(ex);
        }
    }

    private void OnActionSearchWindowClosed(object? sender, EventArgs e)
    {
        this.actionSearchWindow = null;
    }

    /// <summary>
    /// Reuses the open window if there is one and brings it to the front. In both cases the search
    /// options are reset to defaults and the window is moved to the mouse.
    /// </summary>
    private void Show()
    {
        if (this.actionSearchWindow == null)
        {
            this.actionSearchWindow = new SearchWindow
            {
                Owner = Application.Current.MainWindow
            };

            // Subscribed before the window is shown, so a closed window is never reused.
            this.actionSearchWindow.Closed += this.OnActionSearchWindowClosed;
            this.actionSearchWindow.Show();
            this.actionSearchWindow.ViewModel.ApplySearchOptions(new ActionSearchService.SearchOptions());
            this.actionSearchWindow.PlaceAtMouse();
        }
        else
        {
            this.actionSearchWindow.Activate();
            this.actionSearchWindow.ViewModel.ApplySearchOptions(new ActionSearchService.SearchOptions());
            this.actionSearchWindow.PlaceAtMouse();
        }
    }

    /// <summary>
    /// Turns one stage's hits into result items. A hit is kept only if its HelpTopicTag is in the
    /// lookup and the category of the action found has not been seen in this query. The call adds
    /// to the shared set, so the order of stages decides which stage reports an action. Example:
    /// text search reports category A; vector search then reports A and B, and only B comes back
    /// from the vector call.
    /// </summary>
    private List<SearchResultItem> ConvertSearchHitsToFilteredSuggestions(
        IEnumerable<ActionSearchService.SearchHit> hits,
        HashSet<string> seenHelpLogEntries,
        SearchResultItem.SearchItemKind searchType)
    {
        var searchResults = new List<SearchResultItem>();

        foreach (var hit in hits)
        {
            if (helpLogByTag!.TryGetValue(hit.Action.HelpTopicTag, out var helpLogEntry)
                && seenHelpLogEntries.Add(helpLogEntry.GetCategory()))
            {
                var suggestion = new SearchResultItem();
                suggestion.SetHelpTopic(helpLogEntry);
                suggestion.SetSource(searchType);
                // The score copied is the one that matches the stage; any other kind leaves the
                // score at 0.
                switch (searchType)
                {
                    case SearchResultItem.SearchItemKind.Primary:
                        suggestion.SetScore(hit.ScoreTextMatch);
                        break;
                    case SearchResultItem.SearchItemKind.Secondary:
                        suggestion.SetScore(hit.ScoreCommunityMatch);
                        break;
                    case SearchResultItem.SearchItemKind.External:
                        suggestion.SetScore(hit.ScoreVectorMatch);
                        break;
                }

                searchResults.Add(suggestion);
            }
        }

        return searchResults;
    }

    public sealed partial class SearchResultItem
    {
        /// <summary>
        /// The search stage that found an item, as the result channels name them: text (primary), community
        /// (secondary), vector (external).
        /// </summary>
        public enum SearchItemKind
        {
            Primary,
            Secondary,
            External
        }

        private ActionInfo logEntry = null!;
        private SearchItemKind searchType;
        private float score;

        public SearchResultItem()
        {
        }

        public ActionInfo GetHelpTopic()
        {
            return this.logEntry;
        }

        public void SetHelpTopic(ActionInfo value)
        {
            this.logEntry = value;
        }

        public SearchItemKind GetSource()
        {
            return this.searchType;
        }

        public void SetSource(SearchItemKind value)
        {
            this.searchType = value;
        }

        public float GetScore()
        {
            return this.score;
        }

        public void SetScore(float value)
        {
            this.score = value;
        }
    }

    /// <summary>
    /// Three one-shot result slots for one query, one per stage. Every completion goes through a
    /// Try method, so the first outcome of a slot sticks and later cancel or empty calls leave it
    /// unchanged. Canceling the query's token cancels any slot still pending.
    /// </summary>
    public sealed class SearchResultChannels : IDisposable
    {
        private readonly CancellationTokenRegistration cancellationRegistration;
        private readonly TaskCompletionSource<List<SearchResultItem>> textCompletion = new();
        private readonly TaskCompletionSource<List<SearchResultItem>> communityCompletion = new();
        private readonly TaskCompletionSource<List<SearchResultItem>> vectorCompletion = new();

        public SearchResultChannels(CancellationToken cancellationToken)
        {
            this.cancellationRegistration = cancellationToken.Register(() =>
            {
                this.GetPrimaryResults().TrySetCanceled();
                this.GetExternalResults().TrySetCanceled();
                this.GetSecondaryResults().TrySetCanceled();
            });
        }

        public TaskCompletionSource<List<SearchResultItem>> GetPrimaryResults()
        {
            return this.textCompletion;
        }

        public TaskCompletionSource<List<SearchResultItem>> GetSecondaryResults()
        {
            return this.communityCompletion;
        }

        public TaskCompletionSource<List<SearchResultItem>> GetExternalResults()
        {
            return this.vectorCompletion;
        }

        /// <summary>
        /// Cancels any slot still pending so that awaiting callers return, then unregisters from
        /// the token.
        /// </summary>
        public void Dispose()
        {
            this.GetPrimaryResults().TrySetCanceled();
            this.GetExternalResults().TrySetCanceled();
            this.GetSecondaryResults().TrySetCanceled();
            this.cancellationRegistration.Dispose();
        }

        /// <summary>
        /// Only slots not yet completed get empty lists; used when a query ends early and after the
        /// stages have run.
        /// </summary>
        public void CompleteWithEmpty()
        {
            this.GetPrimaryResults().TrySetResult([]);
            this.GetExternalResults().TrySetResult([]);
            this.GetSecondaryResults().TrySetResult([]);
        }

        public void CancelAll()
        {
            this.GetPrimaryResults().TrySetCanceled();
            this.GetExternalResults().TrySetCanceled();
            this.GetSecondaryResults().TrySetCanceled();
        }
    }

    /// <summary>
    /// Returns before the stages finish; callers await each channel in turn. Throws only if preload
    /// never started or failed.
    /// </summary>
    public async Task<SearchResultChannels> SearchAsync(string text, CancellationToken cancellationToken)
    {
        if (!this.proprietaryIndexAvailable)
        {
            throw new InvalidOperationException(ResourceStrings.ResolveString(548425324));
        }

        var searchSession = new SearchResultChannels(cancellationToken);
        // Shared by every stage of this query, so actions already returned by an earlier stage are
        // dropped.
        var seenHelpLogEntries = new HashSet<string>();
        // Read once, so the whole query runs with the setting as it stood when the query started.
        var useExtendedSearch = Morph.Global.Configuration.UseExtendedSearch;

        async Task PerformSearches()
        {
            //============= Text Search =============
            var textStopwatch = Stopwatch.StartNew();
            // Text search runs synchronously, and its slot is filled before any later stage
            // starts.
            var textHits = this.actionSearchService!.SearchTextHits(text, ActionSearchService.SearchOptions.Default, cancellationToken);
            searchSession.GetPrimaryResults().TrySetResult(ConvertSearchHitsToFilteredSuggestions(textHits, seenHelpLogEntries, SearchResultItem.SearchItemKind.Primary));
            var textEndMs = textStopwatch.ElapsedMilliseconds;

            if (!useExtendedSearch)
            {
                // Without extended search, the other two slots are completed empty so that callers
                // awaiting them return.
                searchSession.CompleteWithEmpty();
                return;
            }

            //============= Community Search =============
            textStopwatch.Restart();
            const int SequencingDelayMs = 30;
            // A cancel during this wait throws, which ends the stage task as canceled.
            await Task.Delay(SequencingDelayMs, cancellationToken);
            searchSession.GetSecondaryResults().TrySetResult(ConvertSearchHitsToFilteredSuggestions(Array.Empty<ActionSearchService.SearchHit>(), seenHelpLogEntries, SearchResultItem.SearchItemKind.Secondary));
            var communityEndMs = textStopwatch.ElapsedMilliseconds;

            //============= Vector Search =============
            textStopwatch.Restart();
            // Vector hits pass the same seen set, so actions already returned by the text stage
            // are left out.
            var vectorHits = await this.actionSearchService!.SearchExternalAiLookup(text, cancellationToken);
            searchSession.GetExternalResults().TrySetResult(ConvertSearchHitsToFilteredSuggestions(vectorHits, seenHelpLogEntries, SearchResultItem.SearchItemKind.External));
            var vectorEndMs = textStopwatch.ElapsedMilliseconds;
        }

        try
        {
            // Returns once the index is ready or the token fires. A failed preload surfaces here
            // as InvalidOperationException; it is not caught below and reaches the caller.
            await this.DebounceAsync(cancellationToken);

            // The stages run unawaited, so SearchAsync returns right away. The continuation then
            // settles any slot the stages left open: canceled if the stage task was canceled,
            // otherwise empty lists, which also covers a stage that threw.
            _ = Task.Run(PerformSearches, cancellationToken).ContinueWith(task =>
            {
                if (task.IsCanceled)
                {
                    searchSession.CancelAll();
                    return;
                }

                searchSession.CompleteWithEmpty();
            }, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            {
                searchSession.CancelAll();
            }

            return searchSession;
        }
        catch (OperationCanceledException)
        {
            // A cancel during the wait still returns the channels, all canceled, instead of
            // throwing.
            searchSession.CancelAll();
            return searchSession;
        }
    }

    /// <summary>
    /// Waits for the preload gate with no timeout. A separate task stands for the token, because
    /// the gate's task cannot be canceled; the registration is disposed on return. A failed preload
    /// throws the same message as the flag check in SearchAsync.
    /// </summary>
    private async Task DebounceAsync(CancellationToken cancellationToken)
    {
        var cancellationWait = new TaskCompletionSource<string>();
        using var registration = cancellationToken.Register(() => cancellationWait.TrySetCanceled());
        var completed = await Task.WhenAny(this.helpLogIndexReady.Task, cancellationWait.Task);
        if (completed == cancellationWait.Task)
        {
            throw new OperationCanceledException(cancellationToken);
        }

        if (completed.IsFaulted)
        {
            throw new InvalidOperationException(ResourceStrings.ResolveString(548425324));
        }
    }
}
