/*
 * Coordinates a set of facet views over one original dataset, keeping its filter state, a shared
 * cache of per-field proxies and a lock-guarded list of views. Operations that change the service
 * take a single busy flag through CountGates, an interlocked compare-exchange on a padded long, so
 * a concurrent caller gets OperationIsInProgressException, or a silent return in
 * SelectInBasicViews. An update ANDs the masks returned by the apply delegates into the dataset's
 * filter mask, waits for pending view tasks, builds the filtered indexes, and hands the states,
 * grouped by field proxy, to an InflightState chained onto the previous one. Cancellation uses
 * per-purpose token sources linked to one main source, which CreateNewSourcesTree cancels and
 * replaces. ResetWithDataset swaps the dataset on a long-running task that keeps the busy flag
 * until it finishes, reusing proxies whose column object is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.FSContracts;


namespace Morph.CSContracts.Facets
{
    //one service corresponds to one main filtering dataset
    //underlying element is the Original Dataset (without filtering) and its descriptors
    //the filtering dataset indexes are indices into the Original Dataset

    /// <summary>
    /// C# API for a dataset facet service
    /// </summary>
    public partial class DatasetFacetService : IDisposable
    {
        #region Static (non-reenrant DBG parameter for synchronization)

        public static bool dbg_ForceSync = false;
        /// <summary>
        /// Shared field-less dataset that stands in for a null argument in the constructor and in
        /// ResetWithDataset; ResetWithDataset compares against this exact instance, by reference,
        /// to choose its synchronous path.
        /// </summary>
        private static Morph.FSContracts.Dataset nullDataset = new Morph.FSContracts.Dataset((IEnumerable<Morph.FSContracts.Field>)Array.Empty<Morph.FSContracts.Field>());

        /// <summary>
        /// Provides a set of methods intended for unit testing
        /// </summary>
        public DebugLayer DebugApi => new(this);
        #endregion

        #region Fields

        /// <summary>
        /// Holds the busy flag: 0 when idle, 1 while an operation owns the service. It is only read
        /// or written through Interlocked calls.
        /// </summary>
        private PaddingFull padding;
        /// <summary>
        /// Filter state over the current original dataset. FacetSetData replaces it wholesale, and
        /// Dispose sets it to null and then uses that null as its already-disposed check.
        /// </summary>
        private DatasetFilterState mainDataset;
        /// <summary>
        /// Cache of field proxies for columns of the original dataset. Views over the same field
        /// share one proxy, so a proxy is freed only when the last view using it is removed.
        /// </summary>
        private Tier2_OriginalDatasetState facetsLayerOneState;

        /// <summary>
        /// Linked to the main token and cancelled whenever view creation must stop; InvokeAddView
        /// captures its current token for each new view.
        /// </summary>
        private CancellationTokenSource? cancelAllFacetsSource;
        /// <summary>
        /// Source behind currentUpdateToken. Each UpdateViewFacets call cancels and replaces it,
        /// which cancels the count work of the previous update.
        /// </summary>
        private CancellationTokenSource? cancelAllCount;
        /// <summary>
        /// Token of the latest cancelAllCount, captured by UpdateViewFacets and handed to
        /// InflightState.ScheduleAll; it is the default token until the first update runs.
        /// </summary>
        private CancellationToken currentUpdateToken;
        private CancellationTokenSource? cancelViewProcessSource;
        /// <summary>
        /// The latest count update. The next update passes this one's HandleInflight task into the
        /// new InflightState, so updates form a chain.
        /// </summary>
        private InflightState? inflightState;
        /// <summary>
        /// Task of the latest background reset; the next ResetWithDataset waits on it before
        /// swapping data.
        /// </summary>
        private Task<ResetWithDatasetResult>? facetsLayerOneHandle;
        /// <summary>
        /// Guards allFacetViews. addingFacets is not guarded by it and is changed in InvokeAddView
        /// and UpdateViewFacets.
        /// </summary>
        private readonly object _lock = new object();
        private List<FacetViewBase> allFacetViews = new List<FacetViewBase>(12);
        private List<Task> addingFacets = new List<Task>();
        /// <summary>
        /// Pool of int arrays shared with the proxies and the restored states; FacetSetData returns
        /// released arrays to it through BatchAddToPool.
        /// </summary>
        private DefaultMemoryCache _memoryCache = new DefaultMemoryCache();
        /// <summary>
        /// Root of the cancellation tree: every other source is linked to its token, so cancelling
        /// it in Dispose cancels every token already handed out.
        /// </summary>
        private CancellationTokenSource cancelAllUpdatesSource = new CancellationTokenSource();

        #endregion

        #region Constructors

        /// <summary>
        /// ctor for Dataset Facet Service
        /// </summary>
        /// <param name="dataset">The Original Dataset for the service</param>
        public DatasetFacetService(Morph.FSContracts.Dataset dataset)
        {
            // Substituting the empty dataset lets later code read Fields and Length without null
            // checks.
            dataset = dataset == null ? nullDataset : dataset;

            facetsLayerOneState = new Tier2_OriginalDatasetState((IFacetMemoryCache)_memoryCache);
            mainDataset = new DatasetFilterState(dataset);

            // The three child sources are created linked, so they already observe the root before
            // the first CreateNewSourcesTree call.
            cancelAllFacetsSource = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
            cancelAllCount = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
            cancelViewProcessSource = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
        }

        #endregion

        #region Facets Service Properties

        /// <summary>
        /// True while any operation holds the busy flag, including a background ResetWithDataset
        /// until its task's finally block runs.
        /// </summary>
        public bool IsUnavailable => Interlocked.Read(ref this.padding.containsSyncState) > 0;

        /// <summary>
        /// Tries to move the flag from 0 to 1 and returns true only for the caller that made that
        /// change. If the flag was already 1 it throws when asked to; otherwise it returns false,
        /// and that caller must not release the flag.
        /// </summary>
        private bool SyncAndLock(bool throwSubscribeResetOnOtherProc)
        {
            bool lockIsNew = Interlocked.CompareExchange(ref this.padding.containsSyncState, 1, 0) == 0;

            if (!lockIsNew & throwSubscribeResetOnOtherProc)
            {
                // CountGates constructed with throwIfBusy false, as in SelectInBasicViews, gets
                // false here instead of this exception.
                throw new OperationIsInProgressException("Service is busy");
            }

            return lockIsNew;
        }

        /// <summary>
        /// Resets the flag to 0 whoever holds it and reports whether it was held.
        /// CountGates.Dispose calls it only when its own acquire succeeded, and the reset task
        /// calls it from its finally.
        /// </summary>
        private bool SyncAndUnlock()
        {
            var old = Interlocked.Exchange(ref this.padding.containsSyncState, 0);

            return old == 1;
        }

        internal CancellationToken GetInflightToken() => currentUpdateToken;

        internal CancellationToken GetMainToken() => cancelAllUpdatesSource.Token;


        /// <summary>
        /// Provides the Original Dataset that this Dataset Facet Service was created with
        /// </summary>
        public Morph.FSContracts.Dataset OriginalDataset => mainDataset.GetOriginal();

        /// <summary>
        /// Provides the Output Filtered Dataset of this Dataset Facet Service
        /// </summary>
        public Morph.FSContracts.IDataset FilteredDataset => mainDataset.GetFiltered();

        public bool HasProjection => mainDataset.HasFilterSelections();

        /// <summary>
        /// The current filtered indexes, or an empty span when there are none
        /// </summary>
        internal Span<int> GetFilteredSelection()
        {
            // The indexes are null when no filter is applied (RemoveAllFacets and
            // RestorePersistentSelectionState set them to null); the default span then has length
            // 0.
            if (mainDataset.GetFilteredIndexes() == null)
                return default;

            return mainDataset.GetFilteredIndexes().AsSpan();
        }

        /// <summary>
        /// Specifies whether the service is running an update operation (i.e. whether any for computations are running in the background as a result of initializing Views for facets)
        /// </summary>
        public bool IsAddingViews => addingFacets.Count(t => !t.IsCompleted) > 0;

        /// <summary>
        /// gets the states of the current facet views
        /// </summary>
        private FacetState[] GetFacetStates()
        {
            lock (_lock)
            {
                // The states are collected under the lock so a concurrent Add or Remove cannot
                // change the list during enumeration.
                return allFacetViews.Select(f => f.GetFacetState()).ToArray();
            }
        }

        /// <summary>
        /// Get shallow copy of the list that contains all the views, rather than direct reference
        /// the resulting collection will not reflect future changes to Service object
        /// </summary>
        public FacetViewBase[] GetViewListCopy()
        {
            lock (_lock)
            {
                // Views in the returned array may still be disposed or removed by another thread
                // after the copy is made.
                return allFacetViews.ToArray();
            }
        }

        /// <summary>
        /// Get a list of Views that are using a field by a given name (Note: thread-sync, but can contain references to removed views)
        /// </summary>
        public FacetViewBase[] FacetsByFieldName(string fieldName)
        {
            lock (_lock) { return allFacetViews.Where(f => f.ReferencesFieldName(fieldName)).ToArray(); }
        }

        /// <summary>
        /// Get a list of Views of specyfic type that are using a field by a given name (Note: thread-sync, but can contain references to removed views)
        /// </summary>
        public T[] FacetsOfTypeByFieldName<T>(string fieldName) where T : FacetViewBase
        {
            lock (_lock) { return allFacetViews.Where(f => f.ReferencesFieldName(fieldName)).OfType<T>().ToArray(); }
        }

        /// <summary>
        /// Order matters: cancelling the root first cancels every linked token, then the child
        /// sources are cancelled, disposed and nulled, then the views are disposed under the lock.
        /// A second call returns at the null check.
        /// </summary>
        public void Dispose()
        {
            if (mainDataset == null)
                return;

            //prepare state
            cancelAllUpdatesSource?.Cancel();
            cancelAllUpdatesSource?.Dispose();
            // From here GetMainToken dereferences null, so any method that needs the main token
            // throws once the service is disposed.
            cancelAllUpdatesSource = null;

            CreateNewSourcesTree(false);

            lock (_lock)
            {
                foreach (var facet in allFacetViews)
                    facet.Dispose();
            }

            mainDataset = null;
            allFacetViews = null;
            facetsLayerOneState = null;
        }

        /// <summary>
        /// Cancels and disposes all three child sources, then links fresh ones to the main token,
        /// or leaves them null when withViewRelated is false, which only Dispose passes. Tasks
        /// holding tokens from the old sources see cancellation, and the main source must still
        /// exist when fresh ones are created.
        /// </summary>
        private void CreateNewSourcesTree(bool withViewRelated)
        {
            cancelAllCount?.Cancel();
            cancelAllCount?.Dispose();
            cancelViewProcessSource?.Cancel();
            cancelViewProcessSource?.Dispose();
            cancelAllFacetsSource?.Cancel();
            cancelAllFacetsSource?.Dispose();

            if (withViewRelated)
            {
                cancelViewProcessSource = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
                cancelAllCount = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
                cancelAllFacetsSource = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
            }
            else
            {
                cancelViewProcessSource = null;
                cancelAllCount = null;
                cancelAllFacetsSource = null;
            }
        }
        #endregion

        #region Method Templates

        /// <summary>
        /// The busy flag is held only while the task is scheduled: the using ends when this method
        /// returns, before or while the Task.Run body runs, so view creation itself runs without
        /// the flag. facetsToken is captured now, so a later RemoveAllFacets or reset cancels this
        /// creation.
        /// </summary>
        Task<TFacetViewType> InvokeAddView<TFacetViewType>(Func<CancellationToken, TFacetViewType> act, CancellationToken userRequestToken) where TFacetViewType : FacetViewBase
        {
            using var syncHandle = new CountGates(this, true);

            var facetsToken = cancelAllFacetsSource.Token;

            var view = Task.Run(() =>
            {
                //the same token will be used for the HT and the linked users token
                userRequestToken.ThrowIfCancellationRequested();

                // Links the facets token with the caller's token, so act sees one token that
                // either RemoveAllFacets, a reset, Dispose or the caller can cancel.
                using var innerTokenSource = CancellationTokenSource.CreateLinkedTokenSource(facetsToken, userRequestToken);
                var innerToken = innerTokenSource.Token;
                var newView = act(innerToken);

                // A view finished after cancellation is not added to allFacetViews; the exception
                // ends the task instead.
                innerToken.ThrowIfCancellationRequested();

                lock (_lock)
                {
                    allFacetViews.Add(newView);
                }
                return newView;
            });

            //trim exited previous in-flight facet registries right after scheduling next one
            addingFacets = addingFacets.Where(t => !t.IsCompleted).ToList();

            addingFacets.Add(view);
            return view;
        }



        /// <summary>
        /// Takes the busy flag and throws if busy. The proxy is read before removal, and it is
        /// freed only if no remaining view uses the same proxy. The view is disposed even when it
        /// was not in the list, in which case the method returns false.
        /// </summary>
        public bool RemoveAndDisposeOfView(FacetViewBase view)
        {
            using var syncHandle = new CountGates(this, true);

            var proxy = view.GetFacetState().GetFieldProxy();
            bool wasRemoved = false;
            lock (_lock)
            {
                wasRemoved = allFacetViews.Remove(view);

                if (wasRemoved && proxy != null)
                {
                    if (!allFacetViews.Any(f => f.GetFacetState().GetFieldProxy() == proxy))
                        facetsLayerOneState.FreeProxy(proxy);
                }
            }
            view?.Dispose();

            return wasRemoved;
        }

        /// <summary>
        /// Unlike the single-view version, the result is true when any non-null argument has
        /// AffectsFilteredDataset, whether or not it was in the list. For example, if A affects the
        /// filter and is listed while B does not and is not listed, the result is true and both are
        /// disposed.
        /// </summary>
        public bool RemoveAndDisposeOfManyViews(IEnumerable<FacetViewBase> views)
        {
            bool wasRemoved = false;

            using var syncHandle = new CountGates(this, true);

            lock (_lock)
            {
                foreach (var view in views)
                {
                    if (view == null)
                        continue;

                    var proxy = view.GetFacetState().GetFieldProxy();
                    // The flag is read before the view is disposed.
                    wasRemoved |= view.AffectsFilteredDataset;

                    if (allFacetViews.Remove(view))
                    {
                        if (proxy != null)
                        {
                            if (!allFacetViews.Any(f => f.GetFacetState().GetFieldProxy() == proxy))
                                facetsLayerOneState.FreeProxy(proxy);
                        }
                    }

                    view?.Dispose();
                }
            }

            return wasRemoved;
        }


        #endregion

        #region Facets Service Action Methods

        /// <summary>
        /// The busy flag covers only the scheduling in UpdateViewFacets; count updates may still
        /// run after return. The filtered indexes are already set when GetFiltered is read.
        /// </summary>
        public Morph.FSContracts.IDataset ApplyAll(FacetApplyDelegates? delegates)
        {
            using (var syncHandle = new CountGates(this, true))
            {
                UpdateViewFacets(new UpdateRequest.ApplyAllRequest { Delegates = delegates });
            }

            return mainDataset.GetFiltered();
        }


        /// <summary>
        /// Same flow as ApplyAll, carrying the facet on an ApplyOneRequest.
        /// </summary>
        public Morph.FSContracts.IDataset ApplyOne(FacetViewBase? facet, FacetApplyDelegates? delegates)
        {
            using (var syncHandle = new CountGates(this, true))
            {
                UpdateViewFacets(new UpdateRequest.ApplyOneRequest { Delegates = delegates, Facet = facet, OnlyFocused = true });
            }

            return mainDataset.GetFiltered();
        }

        #region Special actions
        ///<summary>
        ///Promotes an index selection in all basic views that reference the same field
        ///</summary>
        public void SelectInBasicViews(int col, int filteredRow, bool select)
        {
            VocabularyFacetView[] obsolete = Array.Empty<VocabularyFacetView>();
            int index = -1;

            using (var FullSync = new CountGates(this, false))
            {
                if (!FullSync.IsAccessible())
                    return;

                // FetchOrCreate can add a proxy for col to the cache even when no view uses that
                // field yet.
                var proxy = facetsLayerOneState.FetchOrCreate(mainDataset.GetOriginal(), col);

                if (proxy == null)
                    return;

                int origIndex = mainDataset.GetOriginalIndex(filteredRow);

                index = proxy.GetUsedVocabIndexByFieldRow(origIndex);
                lock (_lock)
                {
                    /*find all basic views for the current field*/
                    obsolete = allFacetViews.Where(f => f is VocabularyFacetView && f.GetFacetState().GetFieldProxy() == proxy).Select(v => v as VocabularyFacetView).ToArray();
                } //enumeration is lazy so we make a copy to allow the write access to go further down
            }

            // A negative vocabulary index selects nothing. The Select calls run after the gate is
            // released, on the array copied under the lock.
            if (index >= 0)
            {
                foreach (VocabularyFacetView view in obsolete)
                    view.Select(new SelectOperation.ByVocabIndex(index, select));
            }
        }
        #endregion

        /// <summary>
        /// Runs every update: it takes the masks from the delegates, combines them into the filter
        /// mask, waits for pending view work, sets the filtered indexes, and schedules the count
        /// update. Apply*, the reset paths and DebugLayer call it; DebugLayer does so without
        /// taking the busy flag.
        /// </summary>
        void UpdateViewFacets(UpdateRequest request)
        {
            FacetViewBase[] views;

            BitSet[] RequestMasks(FacetState[] states) => request.Delegates.InvokeMaskRequestIfExists(states);

            // Finds a view by comparing its state by reference, with a linear scan. It reads
            // views, which is assigned before InflightState is created and can call back.
            void OnStateUpdated(FacetState state)
            {
                foreach (var updatedView in views)
                {
                    if (updatedView.GetFacetState() == state)
                        request?.Delegates?.OnFacetPresentationUpdated?.Invoke(updatedView);
                }
            }

            void NotifyAllFinished(UpdateEndedCode code) => request?.Delegates?.OnAllUpdatesFinished?.Invoke(code);

            // With no rows, the masks are still requested so the delegates see the states, but the
            // result is discarded. Each view is notified, the finish code Ok is reported
            // synchronously, and neither the filter indexes nor the count update are touched.
            if (mainDataset.GetOriginal().Length == 0)
            {
                FacetViewBase[] allViews = GetViewListCopy();
                RequestMasks(allViews.Select(h => h.GetFacetState()).ToArray());
                foreach (var view in allViews)
                    request?.Delegates?.OnFacetPresentationUpdated?.Invoke(view);

                request?.Delegates?.OnAllUpdatesFinished?.Invoke(UpdateEndedCode.Ok);
                return;
            }

            #region UpdateHT
            // Cancelling the previous count token stops the running update before a fresh token is
            // made for this one.
            cancelAllCount.Cancel();
            cancelAllCount.Dispose();
            cancelAllCount = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());
            currentUpdateToken = cancelAllCount.Token;
            #endregion

            #region CreateAll
            var stopWatch = Stopwatch.StartNew();

            // Views whose state is null take no part in the masks, the counts or the status
            // change.
            views = GetViewListCopy().Where(v => v.GetFacetState() != null).ToArray();

            var states = views.Select(h => h.GetFacetState()).ToArray();

            // Null masks are dropped, so a delegate can return null for a state that does not
            // filter.
            var masks = RequestMasks(states).Where(s => s != null).ToArray();

            LogTiming($" if projection time = {stopWatch.Elapsed.TotalMilliseconds}");
            var am = mainDataset.GetFilterMask();

            // Mask indexes visited: with 4 masks, copy 0, And2(1,2), And2(2,3), then And(3); with
            // 3 masks, copy 0, And2(1,2), then And(2); with 2 masks, copy 0, then And(1); with 1
            // mask, only the copy.
            if (masks.Length != 0)
            {
                masks[0].CopyTo(am);

                var maskLengthIndex = 1;
                for (; maskLengthIndex + 1 < masks.Length; maskLengthIndex++)
                    am.And2(masks[maskLengthIndex], masks[maskLengthIndex + 1]);

                for (; maskLengthIndex < masks.Length; maskLengthIndex++)
                    am.And(masks[maskLengthIndex]);
            }
            else
                am.SetAll(true);

            LogTiming($" vocab create facet time = {stopWatch.Elapsed.TotalMilliseconds}");

            // Waits for unfinished view creations and each view's pending task before the indexes
            // are built. Any exception, including cancellation, is swallowed, and addingFacets is
            // cleared only when WaitAll does not throw.
            try
            {
                var srcList = addingFacets.Where(t => !t.IsCompleted).ToList();

                var allows = views.Select(h => h.GetPendingTask()).Where(t => !t.IsCompleted);
                srcList.AddRange(allows);

                Task.WaitAll(srcList.ToArray());

                addingFacets.Clear();
            }
            catch
            {
            }

            // The indexes are built without a cancellation token and stored at once, so
            // FilteredDataset shows the new filter before the counts finish.
            int[] indexes = mainDataset.CreateFilteredIndexes(default(CancellationToken));
            mainDataset.SetFilteredIndexes(indexes);

            LogTiming($" act loops time = {stopWatch.Elapsed.TotalMilliseconds}");

            // Grouping states by proxy lets one counting pass per field serve every state that
            // shares that field.
            var copy0 = states.ToLookup(v => v.GetFieldProxy());
            var copy1 = copy0.ToDictionary(v => v.Key, v => v.ToArray());

            // The previous update's task is handed to the new InflightState, whose constructor
            // passes it to WaitFor.
            Task previousUpdate = inflightState?.HandleInflight();

            inflightState = new InflightState(copy1, am, indexes, OnStateUpdated, NotifyAllFinished, previousUpdate);

            // Small workloads run synchronously: 4 states × 50,000 rows = 200,000 runs
            // synchronously, while 5 states × 50,000 = 250,000 does not.
            var workload = states.Length * OriginalDataset.Length;
            inflightState.SetRunSynchronously(200000 >= workload);

            // Statuses switch to Updating before scheduling, so they are already set when
            // callbacks arrive.
            foreach (var validThread in views)
                validThread.SetFacetStatus(FacetStatus.Updating);

            inflightState.ScheduleAll(currentUpdateToken);

            #endregion
        }

        /// <summary>
        /// Gets the sort order and the sorted column of the dataset
        /// </summary>
        public (SortOrderWithNone sortFlag, int columnIndex) GetSortInfo()
        {
            // A null sort info is reported as (None, -1).
            if (this.mainDataset.GetSortInfo() == null)
                return (SortOrderWithNone.None, -1);
            var res = this.mainDataset.GetSortInfo();
            return (res.sortFlag, res.columnIndex);
        }

        /// <summary>
        /// Replacing the facets source cancels view creations still in flight. The filtered indexes
        /// are dropped, and true returned, only when a filter selection existed; the proxy cache is
        /// left as it is.
        /// </summary>
        public bool RemoveAllFacets()
        {
            using var FullSync = new CountGates(this, true);

            cancelAllFacetsSource?.Cancel();
            cancelAllFacetsSource?.Dispose();
            cancelAllFacetsSource = CancellationTokenSource.CreateLinkedTokenSource(GetMainToken());

            var performRefresh = mainDataset.HasFilterSelections();

            lock (_lock)
            {
                foreach (var f in allFacetViews)
                    f.Dispose();

                allFacetViews.Clear();
            }

            if (performRefresh == false)
                return false;

            mainDataset.SetFilteredIndexes(null);

            return true;
        }

        /// <summary>
        /// Has no body, so timing messages are formatted and discarded.
        /// </summary>
        private static void LogTiming(string message)
        {
        }

        /// <summary>
        /// These overloads ignore the token.
        /// </summary>
        private ProfilerFacetView CreateView(ProfilerFacetState state, CancellationToken token)
        {
            return ProfilerFacetView.Create(this, state);
        }

        private ThresholdsFacetView CreateView(ThresholdsFacetState state, CancellationToken token)
        {
            return ThresholdsFacetView.Create(this, state);
        }

        private TimePeriodsFacetView CreateView(TimePeriodsFacetState state, CancellationToken token)
        {
            return TimePeriodsFacetView.Create(this, state);
        }

        private TextLengthFacetView CreateView(TextLengthFacetState state, CancellationToken token)
        {
            return TextLengthFacetView.Create(this, state);
        }

        /// <summary>
        /// Picks the view type from the runtime state type, taking the first matching arm; a null
        /// or unlisted state yields null.
        /// </summary>
        private FacetViewBase? CreateView(FacetState? v) => v switch
        {
            BasicFacetState basicI => BasicFacetView.Create(this, basicI),
            ProfilerFacetState profilerI => ProfilerFacetView.Create(this, profilerI),
            ThresholdsFacetState thresholdI => ThresholdsFacetView.Create(this, thresholdI),
            TimePeriodsFacetState timePeriodI => TimePeriodsFacetView.Create(this, timePeriodI),
            TextLengthFacetState defaultI => TextLengthFacetView.Create(this, defaultI),
            RegexFacetState regexI => RegexFacetView.Create(this, regexI),
            _ => null,
        };

        /// <summary>
        /// Only single-field saved states are restored; others give null. A field missing from the
        /// dataset is restored against a NullFieldProxy, with no memory cache and no token;
        /// otherwise the column's proxy is fetched or created and the service cache and token are
        /// used. The view is not added to allFacetViews here.
        /// </summary>
        private static FacetViewBase? RestoreView(DatasetFacetService service, Morph.FSContracts.Dataset dataset, Tier2_OriginalDatasetState layerState, FacetSavedStateBase d, bool restoreData, CancellationToken token)
        {
            if (d is not ISingleFieldSavedState s)
                return null;

            var fieldName = s.FieldName;

            var maybeIndex = Morph.DataServices.DatasetModule.FindFieldIndex(fieldName, dataset.Fields);

            if (OptionExt.IsNone(maybeIndex))
            {
                //the referenced field is missing from the dataset: restore the facet without backing data
                var act2 = d.Restore(new RestoreFacetArgs() { BackingField = new NullFieldProxy(fieldName) }, restoreData, (IFacetMemoryCache)NoMemoryCache.Instance, default);
                return service.CreateView(act2);
            }

            var newFieldIndex = maybeIndex.Value;

            var fieldInfo = dataset.Fields[newFieldIndex];

            var proxy = layerState.FetchOrCreate(dataset, newFieldIndex, null);
            var act1 = d.Restore(new RestoreFacetArgs { BackingField = proxy }, restoreData, (IFacetMemoryCache)service._memoryCache, token);
            return service.CreateView(act1);
        }

        public Task<FacetCollectionState> GetPersistentSelectionState(bool saveValues)
        {
            // The view list is copied on the calling thread, and saved states are built on a pool
            // thread, so views removed after this call still appear.
            var views = this.GetViewListCopy();

            return Task.Run(() =>
            {
                return new FacetCollectionState(views.Select(v => v.GetSavedState(saveValues)));
            });
        }

        /// <summary>
        /// The gate ends when this method returns, while the restore runs later on a pool thread.
        /// Token sources are renewed, every view is disposed and the filter cleared before
        /// restoring. The returned views are not added to allFacetViews by this method.
        /// </summary>
        public Task<FacetViewBase[]> RestorePersistentSelectionState(FacetCollectionState savedData, bool restoreData, CancellationToken token = default)
        {
            using var resetAndSync = new CountGates(this, true);

            CreateNewSourcesTree(true);

            lock (_lock)
            {
                foreach (var c in allFacetViews.ToArray())
                    c.Dispose();

                allFacetViews.Clear();
                mainDataset.SetFilteredIndexes(null);
            }

            var ds = this.OriginalDataset.Fields;

            var hafsm = savedData.SavedFacetStates;

            return Task.Run(() =>
            {
                return hafsm.Select(hja => RestoreView(this, mainDataset.GetOriginal(), facetsLayerOneState, hja, restoreData, token)).ToArray();
            });
        }



        public Task<ResetWithDatasetResult> ResetWithDataset(Morph.FSContracts.Dataset? ds, FacetApplyDelegates? delegates)
        {
            ds = ds == null ? nullDataset : ds;

            // The first flag is true for the same object; the second for field arrays that are
            // equal element by element. For example, a null ds becomes the empty dataset, and if
            // the current dataset also has zero fields this is a no-op.
            bool isReferentialChange = object.ReferenceEquals(this.OriginalDataset, ds);
            bool isSelectiveChange = ds.Fields.AsSpan().SequenceEqual(this.OriginalDataset.Fields);

            // No-op path: the finish callback fires before the per-view callbacks, and the result
            // carries false.
            if (isReferentialChange || isSelectiveChange)
            {
                var views = GetViewListCopy();
                delegates?.OnAllUpdatesFinished?.Invoke(UpdateEndedCode.Ok);
                foreach (var hva in views)
                    delegates?.OnFacetPresentationUpdated?.Invoke(hva);

                return Task.FromResult(new ResetWithDatasetResult(OriginalDataset, false));
            }

            // Runs synchronously and without taking the busy flag.
            if (object.ReferenceEquals(ds, nullDataset))
            {
                CreateNewSourcesTree(true);
                FacetSetData(ds);
                UpdateViewFacets(new UpdateRequest.ResetRequest { Delegates = delegates });
                return Task.FromResult(new ResetWithDatasetResult(ds, true));
            }

            //the lock is released by the background reset
            SyncAndLock(true);

            // Renewing the sources cancels view creation and counts tied to the old dataset before
            // the background task starts.
            CreateNewSourcesTree(true);

            var oldStaticTask = facetsLayerOneHandle ?? Task.CompletedTask;
            var oldInflightTask = inflightState?.HandleInflight() ?? Task.CompletedTask;

            var act = new Func<ResetWithDatasetResult>(() =>
            {
                try
                {
                    try
                    {
                        // Waits for the previous reset and the previous count update; their
                        // failures are ignored, so a cancelled earlier run does not stop this one.
                        Task.WaitAll(oldStaticTask, oldInflightTask);
                    }
                    catch (AggregateException)
                    {
                    }

                    FacetSetData(ds);
                    UpdateViewFacets(new UpdateRequest.ResetRequest { Delegates = delegates });
                    return new ResetWithDatasetResult(ds, true);
                }
                finally
                {
                    SyncAndUnlock();
                }
            });

            // Stored so the next reset waits for this one; the finally above releases the flag
            // taken by SyncAndLock.
            facetsLayerOneHandle = Task.Factory.StartNew(act, GetMainToken(), TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return facetsLayerOneHandle;
        }

        /// <summary>
        /// A proxy is kept when the new dataset has a field of the same name whose Column is the
        /// same object. For example, "Age" with the same column is kept; "Age" with a new column
        /// object has its proxy released and the new field queued in passD for a fresh proxy; a
        /// name absent from the new dataset is released with nothing queued.
        /// </summary>
        private void FacetSetData(Morph.FSContracts.Dataset newDataset)
        {
            var stop = Stopwatch.StartNew();

            var token = GetMainToken();

            var knownFields = newDataset.Fields.ToDictionary(h => h.Name, h => h);

            var cachedStates = GetViewListCopy();

            var cachedTokenIds = new HashSet<IFacetFieldProxy>();
            var removedTokenIds = new HashSet<IFacetFieldProxy>();
            var keptFieldNames = new HashSet<string>();

            var passD = new List<Morph.FSContracts.Field>();
            var includedAllocs0 = new List<int[]>();

            //partition the cached proxies into those whose field is unchanged (reused) and the rest (released)
            foreach (var knownHE in facetsLayerOneState.GetProxies())
            {
                var eqivalencyClass = knownHE.ReferencedField.Name;
                var referencedField = knownHE.ReferencedField;

                if (knownFields.TryGetValue(eqivalencyClass, out var discoverdField) && ReferenceEquals(referencedField.Column, discoverdField.Column))
                {
                    cachedTokenIds.Add(knownHE);
                    keptFieldNames.Add(eqivalencyClass);
                }
                else
                {
                    removedTokenIds.Add(knownHE);

                    if (discoverdField is not null)
                    {
                        passD.Add(discoverdField);
                    }
                }
            }

            // mainDataset is replaced before the cancellation checks below, so a cancellation
            // leaves the new dataset in place with the old proxy cache invalidated.
            this.mainDataset = new DatasetFilterState(newDataset);
            this.facetsLayerOneState.Invalidate();

            token.ThrowIfCancellationRequested();

            // Only views that reference none of the kept field names are displaced and reset; a
            // view over any kept field keeps its data.
            var updatedStates = cachedStates.Where(h => !keptFieldNames.Any(name => h.ReferencesFieldName(name))).ToArray();
            if (updatedStates.Length > 0)
            {
                // Views drop their cached values first; then removed proxies and those views'
                // states release their arrays into includedAllocs0, which go back to the pool as
                // one batch.
                updatedStates.AsParallel().ForAll(h => h.DisplaceCurrentCachedValues());

                LogTiming($" Pass 0 T = {stop.Elapsed.TotalMilliseconds}");

                token.ThrowIfCancellationRequested();

                var staticStateGroup0 = updatedStates.Select(h => h.GetFacetState()).ToArray();

                foreach (var c in removedTokenIds)
                    c.ReleaseData(includedAllocs0);

                foreach (var c in staticStateGroup0)
                    c.ReleaseData(includedAllocs0);

                this._memoryCache.BatchAddToPool(includedAllocs0);
            }

            // The new cache starts with the kept proxies, and fresh proxies are then added for
            // fields whose old proxy was released.
            this.facetsLayerOneState = new Tier2_OriginalDatasetState((IFacetMemoryCache)this._memoryCache, cachedTokenIds.ToList());
            this.facetsLayerOneState.AddFields(passD);

            token.ThrowIfCancellationRequested();
            updatedStates.AsParallel().ForAll(h => h.HandleDatasetReset(token));

            token.ThrowIfCancellationRequested();
            // Runs only after every affected view has been reset.
            this._memoryCache.Clear(4);
        }

        /// <summary>
        /// Auto layout with an explicit Size of 64 bytes, even though the struct has only one long
        /// field.
        /// </summary>
        [StructLayout(LayoutKind.Auto, Size = 64)]
        private struct PaddingFull
        {
            public long containsSyncState;
        }

        /// <summary>
        /// Holds the service's busy flag for the lifetime of an operation
        /// </summary>
        internal sealed partial class CountGates : IDisposable
        {
            private DatasetFacetService owner;
            private bool isAccessible;

            internal CountGates(DatasetFacetService owner, bool throwIfBusy = true)
            {
                this.owner = owner;
                SetAccessible(this.owner.SyncAndLock(throwIfBusy));
            }

            public void Dispose()
            {
                if (IsAccessible())
                    owner.SyncAndUnlock();
            }
        }

        /// <summary>
        /// Carries the callbacks for one update; the subclass names the kind of request.
        /// </summary>
        internal abstract class UpdateRequest
        {
            internal FacetApplyDelegates Delegates;

            internal sealed class ApplyAllRequest : UpdateRequest
            {
            }

            internal sealed class ResetRequest : UpdateRequest
            {
            }

            internal sealed class ApplyOneRequest : UpdateRequest
            {
                internal FacetViewBase Facet;
                internal bool OnlyFocused;
            }
        }

        /// <summary>
        /// The running count update for the current set of facet states
        /// </summary>
        private sealed partial class InflightState
        {
            private Dictionary<IFacetFieldProxy, FacetState[]> statesByProxy;
            private int[] filteredIndexes;
            private Action<FacetState> onStateUpdated;
            private Action<UpdateEndedCode> onAllUpdatesFinished;
            private int pendingCount;
            private bool runSynchronously;
            private Task previousUpdate;
            private UpdateEndedCode? endCode;
            private bool isScheduled;
            private Task completion;
            private Stopwatch stopwatch = Stopwatch.StartNew();

            internal InflightState(Dictionary<IFacetFieldProxy, FacetState[]> statesByProxy, BitSet filterMask, int[] filteredIndexes, Action<FacetState> onStateUpdated, Action<UpdateEndedCode> onAllUpdatesFinished, Task previousUpdate)
            {
                this.statesByProxy = statesByProxy;
                this.filteredIndexes = filteredIndexes;
                this.onStateUpdated = onStateUpdated;
                this.onAllUpdatesFinished = onAllUpdatesFinished;
                WaitFor(previousUpdate);
            }
        }

        #endregion

        #region Debug Layer

        /// <summary>
        /// Methods in this class are intended for unit testing and damage control only. 
        /// </summary>
        public class DebugLayer
        {
            private DatasetFacetService owner;

            public DebugLayer(DatasetFacetService owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Synchronously updates all facets and waits for the update to complete
            /// </summary>
            /// <returns>True if service-end all updates event trigger was signalled in the timeout</returns>
            public bool ApplyAllAndWait()
            {
                var maxTimeoutInMillis = 280000;

                using var evt = new ManualResetEvent(false);
                owner.UpdateViewFacets(new UpdateRequest.ApplyAllRequest { Delegates = new FacetApplyDelegates() { OnFacetPresentationUpdated = (_) => { }, OnAllUpdatesFinished = (_) => evt.Set() } });

                var result = evt.WaitOne(maxTimeoutInMillis, false);

                if (result == false)
                    throw new Exception("Maximum update completion time exceeded!");

                return result;
            }

            /// <summary>
            /// Synchronously updates with a given facet and waits for the update to complete
            /// </summary>
            /// <returns>True if service-end all updates event trigger was signalled in the timeout</returns>
            public bool ApplyOneAndWait(FacetViewBase view)
            {
                var maxTimeoutInMillis = 280000;

                using var evt = new ManualResetEvent(false);
                var request = new UpdateRequest.ApplyOneRequest() { Facet = view };
                request.Delegates = new FacetApplyDelegates() { OnFacetPresentationUpdated = (_) => { }, OnAllUpdatesFinished = (_) => evt.Set() };
                owner.UpdateViewFacets(request);

                var result = evt.WaitOne(maxTimeoutInMillis, false);

                if (result == false)
                    throw new Exception("Maximum update completion time exceeded!");

                return result;
            }

            /// <summary>
            /// Sorts the dataset by the given sort info, or removes the sorting when none is given
            /// </summary>
            public Task Sort(FSharpOption<Morph.DataServices.DatasetSortInfo> sort, CancellationToken a)
            {
                if (OptionExt.IsNone(sort))
                    return owner.SortDatasetByField(0, SortOrderWithNone.None, a);

                var realSort = sort.Value;
                return owner.SortDatasetByField(realSort.FieldIndex, realSort.SortOrder.IsAsc ? SortOrderWithNone.Ascending : SortOrderWithNone.Descending, a);
            }

            /// <summary>
            /// Synchronously resets the service with a dataset and waits for the update to complete
            /// </summary>
            /// <returns>True if service-end all updates event trigger was signalled in the timeout</returns>
            public bool ResetWithDatasetAndWait(Morph.FSContracts.Dataset ds)
            {
                var maxTimeoutInMillis = 280000;

                using var evt = new ManualResetEvent(false);
                owner.ResetWithDataset(ds, new FacetApplyDelegates() { OnFacetPresentationUpdated = (_) => { }, OnAllUpdatesFinished = (_) => evt.Set() });

                var result = evt.WaitOne(maxTimeoutInMillis, false);

                if (result == false)
                    throw new Exception("Maximum update completion time exceeded!");

                return result;
            }

            /// <summary>
            /// Checks that the counts of every field proxy and the filtered indexes are consistent with the dataset
            /// </summary>
            public void AssertStateIntegrity()
            {
                foreach (var a in owner.facetsLayerOneState.GetProxies())
                {
                    var v = a.TotalCounts;
                    var b = a.CurrentCounts;

                    if (v.Length != b.Length)
                        throw new Exception("Counts length differ");
                    var expectedArray = FacetUtils.CreateProxyForField(a.ReferencedField, NoMemoryCache.Instance);

                    if (owner.mainDataset.HasFilterSelections())
                        FacetUtils.UpdateVocabCountsWithProjection(expectedArray, owner.GetFilteredSelection(), default);

                    var totalMatch = expectedArray.TotalCounts.SequenceEqual(v);
                    var selectionMatch = owner.mainDataset.HasFilterSelections() ? expectedArray.CurrentCounts.SequenceEqual(b) : true;

                    if (totalMatch == false || selectionMatch == false)
                        throw new Exception("Counts values failed to sync back after inflight");

                    for (int i = 0; i < v.Length; ++i)
                    {
                        if (v[i] < b[i] || v[i] == 0)
                        {
                            throw new Exception($"View {v[i]} < expected lower bound {b[i]}");
                        }
                    }
                }

                var cArray = owner.mainDataset.GetFilteredIndexes();

                var maskArray = owner.mainDataset.GetFilterMask();

                // The filtered indexes must hold no duplicates, and each must be set in the filter
                // mask.
                if (cArray != null)
                {
                    HashSet<int> epHash = new HashSet<int>();

                    for (int i = 0; i < cArray.Length; ++i)
                    {
                        if (epHash.Add(cArray[i]) == false)
                            throw new Exception("Only by-index single bit Set operations can ever reach here sometimes null filtered dataset collection mgnique");
                        if (maskArray.Get(cArray[i]) == false)
                            throw new Exception("Index presence not reflected in bitwise mask");
                    }
                }

                owner.GetViewListCopy().AsParallel().ForAll((h) => { });
            }

            /// <summary>
            /// Runs each facet state's own integrity check on a snapshot taken under the lock.
            /// </summary>
            internal void AssertFacetStates()
            {
                foreach (var state in owner.GetFacetStates())
                {
                    state.AssertIntegrity();
                }
            }
        }
        #endregion
    }
}
