using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// The facet service of one dataset for the views of the built facet model (FacetViewBase: basic, profiler,
    /// pattern, thresholds, text length and time periods views over their cores): it makes the views, combines their applied selections into the filtered
    /// rows and keeps the field counts in step with them. DatasetFacetService.cs is the service of another version
    /// (views made from FacetState objects).
    /// </summary>
    public class DatasetFacetService : IDisposable
    {
        private static readonly Dataset nullDataset = new Dataset(Array.Empty<Field>());

        private readonly object _lock = new object();
        private readonly DefaultMemoryCache _memoryCache = new DefaultMemoryCache();
        private CancellationTokenSource cancelAllUpdatesSource = new CancellationTokenSource();
        private FacetFieldProxies proxies;
        private List<FacetViewBase> allFacetViews = new List<FacetViewBase>();
        private Dataset original;
        private int[] filteredIndexes;
        private (SortOrderWithNone sortFlag, int columnIndex) sortInfo = (SortOrderWithNone.None, -1);
        private int resetting;

        public DatasetFacetService(Dataset dataset)
        {
            original = dataset ?? nullDataset;
            proxies = new FacetFieldProxies(_memoryCache);
        }

        public Dataset OriginalDataset => original;

        /// <summary>
        /// The rows the applied facets keep, in the sort order; the original dataset when nothing filters or sorts.
        /// </summary>
        public IDataset FilteredDataset => filteredIndexes == null ? original : new DatasetProjection(filteredIndexes, original);

        public bool HasProjection => filteredIndexes != null;

        /// <summary>
        /// True while a dataset reset runs.
        /// </summary>
        public bool IsUnavailable => Volatile.Read(ref resetting) > 0;

        internal CancellationTokenSource ComposeLinkedToken(CancellationToken outer) =>
            CancellationTokenSource.CreateLinkedTokenSource(cancelAllUpdatesSource.Token, outer);

        public FacetViewBase[] GetViewListCopy()
        {
            lock (_lock) return allFacetViews.ToArray();
        }

        public (SortOrderWithNone sortFlag, int columnIndex) GetSortInfo() => sortInfo;

        public Task<BasicFacetView> CreateFilterFacetViewAsync(int fieldIndex, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => BasicFacetView.Create(this, BasicFacetCore.Create(p, null, _memoryCache, SortOrderWithNone.None, default, token)));

        public Task<ProfilerFacetView> CreateProfilerFacetViewAsync(int fieldIndex, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => ProfilerFacetView.Create(this, new ProfileFacet(p)));

        public Task<RegexFacetView> CreateRegexFacetViewAsync(int fieldIndex, string pattern, bool caseInsensitive, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => RegexFacetView.Create(this, RegExFacet.Create(p, new RegexSavedState { Pattern = pattern, CaseInsensitive = caseInsensitive }, false, token)));

        public Task<ThresholdsFacetView> CreateThresholdsFacetViewAsync(int fieldIndex, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => ThresholdsFacetView.Create(this, new ThresholdsFacet(p)));

        public Task<TextLengthFacetView> CreateTextLengthFacetViewAsync(int fieldIndex, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => TextLengthFacetView.Create(this, new TextLengthFacet(p)));

        public Task<TimePeriodsFacetView> CreateTimePeriodsFacetViewAsync(int fieldIndex, CancellationToken token = default) =>
            AddView(fieldIndex, token, p => TimePeriodsFacetView.Create(this, new SpecialFacets.TimePeriodsFacet(p, TimePeriodsMode.Year)));

        private Task<TView> AddView<TView>(int fieldIndex, CancellationToken token, Func<IFacetFieldProxy, TView> create) where TView : FacetViewBase
        {
            var dataset = original;
            return Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                var view = create(proxies.getFieldProxy(dataset, dataset.Fields[fieldIndex].Name));
                lock (_lock) allFacetViews.Add(view);
                return view;
            }, token);
        }

        public IDataset ApplyAll(FacetApplyDelegates delegates) => Apply(GetViewListCopy(), delegates);

        /// <summary>
        /// Applies the pending selection of one view; the others keep what they had applied.
        /// </summary>
        public IDataset ApplyOne(FacetViewBase facet, FacetApplyDelegates delegates) =>
            Apply(facet == null ? Array.Empty<FacetViewBase>() : new[] { facet }, delegates);

        private IDataset Apply(FacetViewBase[] toCommit, FacetApplyDelegates delegates)
        {
            foreach (var view in toCommit)
            {
                (view.internalBackingField() as IFacetRowFilter)?.Commit();
            }
            UpdateFilter();
            foreach (var view in GetViewListCopy())
            {
                delegates?.OnFacetPresentationUpdated?.Invoke(view);
            }
            delegates?.OnAllUpdatesFinished?.Invoke(UpdateEndedCode.Ok);
            return FilteredDataset;
        }

        /// <summary>
        /// The kept rows are those every filtering view keeps; then the rows are sorted, and the current counts of
        /// every field proxy are counted over them.
        /// </summary>
        private void UpdateFilter()
        {
            var views = GetViewListCopy().Where(v => !v.IsInvalid && v.AffectsFilteredDataset).ToArray();
            int[] rows = null;
            if (views.Length > 0)
            {
                var mask = new BitSet(original.Length, true);
                var viewMask = new BitSet(original.Length);
                foreach (var view in views)
                {
                    var core = view.internalBackingField();
                    core.UsedFields.CalculateRowBitset(((IFacetRowFilter)core).AppliedVocabSelection(), viewMask);
                    mask.And(viewMask);
                }
                rows = mask.ToIntArray();
            }
            if (sortInfo.sortFlag != SortOrderWithNone.None)
            {
                var field = original.Fields[sortInfo.columnIndex];
                var order = rows ?? Enumerable.Range(0, original.Length).ToArray();
                var sorted = sortInfo.sortFlag == SortOrderWithNone.Descending
                    ? order.OrderByDescending(r => field[r])
                    : order.OrderBy(r => field[r]);
                rows = sorted.ToArray();
            }
            filteredIndexes = rows;
            // the text length and time periods cores count over proxies of their own
            foreach (var proxy in proxies.GetProxies().Union(GetViewListCopy().Select(v => v.internalBackingField()?.UsedFields).Where(p => p != null)))
            {
                if (rows == null)
                    FacetUtils.ResetFieldVocabCounts(proxy);
                else
                    FacetUtils.UpdateVocabCountsWithProjection(proxy, rows, default);
            }
        }

        /// <summary>
        /// Sorts the filtered rows by a field; None keeps the original order.
        /// </summary>
        public Task SortDatasetByField(int fieldIndex, SortOrderWithNone sortOrder, CancellationToken token)
        {
            return Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                sortInfo = (sortOrder, sortOrder == SortOrderWithNone.None ? -1 : fieldIndex);
                UpdateFilter();
            }, token);
        }

        /// <summary>
        /// Selects (or unselects) the value of a cell of the filtered dataset in the basic views of its field.
        /// </summary>
        public void SelectInBasicViews(int col, int filteredRow, bool select)
        {
            var proxy = proxies.getFieldProxy(original, original.Fields[col].Name);
            var originalRow = filteredIndexes == null ? filteredRow : filteredIndexes[filteredRow];
            var index = proxy.GetUsedVocabIndexByFieldRow(originalRow);
            if (index < 0) return;
            foreach (var view in GetViewListCopy().OfType<BasicFacetView>().Where(v => v.internalBackingField()?.UsedFields == proxy))
            {
                view.Select(index, select);
            }
        }

        public bool RemoveAndDisposeOfView(FacetViewBase view)
        {
            bool removed;
            lock (_lock) removed = allFacetViews.Remove(view);
            view?.Dispose();
            return removed;
        }

        /// <summary>
        /// True when any of the views filtered the dataset.
        /// </summary>
        public bool RemoveAndDisposeOfManyViews(IEnumerable<FacetViewBase> views)
        {
            bool affected = false;
            foreach (var view in views.Where(v => v != null))
            {
                affected |= view.AffectsFilteredDataset;
                RemoveAndDisposeOfView(view);
            }
            return affected;
        }

        /// <summary>
        /// True when the dataset was filtered before.
        /// </summary>
        public bool RemoveAllFacets()
        {
            foreach (var view in GetViewListCopy())
            {
                RemoveAndDisposeOfView(view);
            }
            var wasFiltered = HasProjection;
            UpdateFilter();
            return wasFiltered;
        }

        public Task<FacetCollectionState> GetPersistentSelectionState(bool saveValues)
        {
            var views = GetViewListCopy();
            return Task.Run(() => new FacetCollectionState(views.Select(v => v.SerializeFacetState(saveValues)).ToList()));
        }

        /// <summary>
        /// Replaces the views by those of the saved states, in their order.
        /// </summary>
        public Task<FacetViewBase[]> RestorePersistentSelectionState(FacetCollectionState savedData, bool restoreData = true, CancellationToken token = default)
        {
            foreach (var view in GetViewListCopy())
            {
                RemoveAndDisposeOfView(view);
            }
            var dataset = original;
            return Task.Run(() => savedData.SavedFacetStates.Select(state =>
            {
                if (state is not ISingleFieldSavedState s) return null;
                var proxy = proxies.getFieldProxy(dataset, s.FieldName);
                var args = new RestoreFacetArgs { BackingField = proxy ?? new NullFieldProxy(s.FieldName) };
                FacetViewBase view = state.SpecificRestore(args, restoreData, _memoryCache, token) switch
                {
                    BasicFacetCore basic => BasicFacetView.Create(this, basic),
                    ProfileFacet profile => ProfilerFacetView.Create(this, profile),
                    RegExFacet regex => RegexFacetView.Create(this, regex),
                    ThresholdsFacet thresholds => ThresholdsFacetView.Create(this, thresholds),
                    TextLengthFacet textLength => TextLengthFacetView.Create(this, textLength),
                    SpecialFacets.TimePeriodsFacet periods => TimePeriodsFacetView.Create(this, periods),
                    _ => null,
                };
                if (view != null)
                {
                    view.latestState = state;
                    if (proxy == null)
                    {
                        // the field is missing: the view stays, invalid, until a dataset has the field again
                        view.Restore(dataset, proxies, _memoryCache, token);
                    }
                    lock (_lock) allFacetViews.Add(view);
                }
                return view;
            }).ToArray(), token);
        }

        /// <summary>
        /// Moves the views to a new dataset: each is rebuilt over the field of its name from its saved state, and
        /// the filter is applied again. The same dataset (or the same fields) changes nothing.
        /// </summary>
        public Task<ResetWithDatasetResult> ResetWithDataset(Dataset ds, FacetApplyDelegates delegates)
        {
            ds = ds ?? nullDataset;
            if (ReferenceEquals(original, ds) || ds.Fields.AsSpan().SequenceEqual(original.Fields))
            {
                return Task.FromResult(new ResetWithDatasetResult(FilteredDataset, true));
            }
            Interlocked.Increment(ref resetting);
            var token = cancelAllUpdatesSource.Token;
            return Task.Run(() =>
            {
                try
                {
                    var views = GetViewListCopy();
                    foreach (var view in views)
                    {
                        view.SerializeFacetState(true);
                    }
                    original = ds;
                    filteredIndexes = null;
                    sortInfo = (SortOrderWithNone.None, -1);
                    proxies = new FacetFieldProxies(_memoryCache);
                    foreach (var view in views)
                    {
                        view.Restore(ds, proxies, _memoryCache, token);
                    }
                    return new ResetWithDatasetResult(Apply(views, delegates), false);
                }
                finally
                {
                    Interlocked.Decrement(ref resetting);
                }
            }, token);
        }

        public void Dispose()
        {
            if (cancelAllUpdatesSource == null) return;
            cancelAllUpdatesSource.Cancel();
            cancelAllUpdatesSource.Dispose();
            cancelAllUpdatesSource = null;
            foreach (var view in GetViewListCopy())
            {
                view.Dispose();
            }
            lock (_lock) allFacetViews.Clear();
        }
    }
}
