using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FieldProfiling;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Morph.DataServices;
using Morph.FSContracts.Profiling.Domain;
using DatasetSorting = Morph.FSContracts.Profiling.Domain.DatasetSorting;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// The profile of a dataset as the profiling panels show it: one ProfileFieldView per profiled
    /// column, the rows that pass the selections applied in them (in the sort chosen for the
    /// dataset), and an event for each field view whose counts were taken again after a change.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ProfileDatasetView
    {
        internal readonly Dataset originalDataset;
        internal DatasetProfileInfo datasetProfileInfo;
        internal FSharpList<ProfileFieldView> profileFieldViews;
        internal readonly FSharpEvent<ProfileFieldViewCountsUpdatedEventHandler, ProfileFieldViewEventArgs> profileFieldViewCountsUpdated;

        public ProfileDatasetView(Dataset dataset)
        {
            originalDataset = dataset;
            datasetProfileInfo = new DatasetProfileInfo(
                dataset.Fields,
                new ConcurrentDictionary<int, FieldProfileInfo>(),
                MapModule.Empty<int, FieldProfileInfo>(),
                null,
                null,
                null,
                MapModule.Empty<int, DatasetSorting>());
            profileFieldViews = FSharpList<ProfileFieldView>.Empty;
            profileFieldViewCountsUpdated = new FSharpEvent<ProfileFieldViewCountsUpdatedEventHandler, ProfileFieldViewEventArgs>();
        }

        /// <summary>
        /// Raised on a thread-pool thread for each field view whose counts were updated after the
        /// rows in view changed.
        /// </summary>
        public event ProfileFieldViewCountsUpdatedEventHandler ProfileFieldViewCountsUpdated
        {
            add => profileFieldViewCountsUpdated.Publish.AddHandler(value);
            remove => profileFieldViewCountsUpdated.Publish.RemoveHandler(value);
        }

        /// <summary>Rows of the whole dataset.</summary>
        public int TotalCount => originalDataset.Length;

        /// <summary>
        /// The dataset with only the rows that pass the applied selections, in the sort in force;
        /// the dataset itself when neither filters nor sorts.
        /// </summary>
        public IDataset FilteredDataset
        {
            get
            {
                FSharpOption<int[]> viewVector = datasetProfileInfo.viewVector;
                if (viewVector != null)
                {
                    return new DatasetProjection(viewVector.Value, originalDataset);
                }
                return originalDataset;
            }
        }

        public ProfileFieldView[] GetProfileFieldViews() => ListModule.ToArray(profileFieldViews);

        /// <summary>
        /// The view of the field at fieldIndex: the one listed already, else a new one over the
        /// field's profile, which is listed.
        /// </summary>
        public ProfileFieldView CreateProfileFieldView(int fieldIndex, CancellationToken token)
        {
            FSharpOption<ProfileFieldView> existing = ListModule.TryFind(new ComparisonHelper.FieldIndexMatcher(fieldIndex), profileFieldViews);
            if (existing != null)
            {
                return existing.Value;
            }
            datasetProfileInfo = DatasetProfileInfoModule.createFieldInfo(token, fieldIndex, datasetProfileInfo);
            var fieldView = new ProfileFieldView(fieldIndex, datasetProfileInfo.fieldProfileInfos[fieldIndex]);
            TryAddProfileFieldView(fieldView);
            return fieldView;
        }

        /// <summary>Lists the view unless a view of its field is listed; true when listed now.</summary>
        internal bool TryAddProfileFieldView(ProfileFieldView fieldView)
        {
            if (ListModule.Exists(new ComparisonHelper.FieldIndexEqualityFilter(fieldView.fieldIndex), profileFieldViews))
            {
                return false;
            }
            profileFieldViews = ListModule.Append(profileFieldViews, FSharpList<ProfileFieldView>.Cons(fieldView, FSharpList<ProfileFieldView>.Empty));
            return true;
        }

        public bool Apply(ProfileFieldView fieldView, CancellationToken token) =>
            Apply(new[] { fieldView }, token);

        /// <summary>
        /// Applies the pending selections of the field views: the rows in view become those that
        /// pass every field's selection, and the counts of all field views are taken again.
        /// False when no selection changed.
        /// </summary>
        public bool Apply(IEnumerable<ProfileFieldView> fieldViews, CancellationToken token)
        {
            ProfileFieldView[] views = SeqModule.ToArray(fieldViews);
            foreach (ProfileFieldView fieldView in views)
            {
                TryAddProfileFieldView(fieldView);
            }
            ValueTuple<int, FieldProfileInfo>[] selections = ArrayModule.Choose(new ComparisonHelper.UniqueValuesSelector(this, token), views);
            if (selections.Length == 0)
            {
                return false;
            }
            foreach (ValueTuple<int, FieldProfileInfo> selection in selections)
            {
                datasetProfileInfo.fieldProfileInfos[selection.Item1] = selection.Item2;
            }
            datasetProfileInfo = DatasetProfileInfoModule.applyFilters(token, datasetProfileInfo);
            UpdateCounts(token);
            return true;
        }

        /// <summary>
        /// Takes the counts of every field view again over the rows in view, each on its own
        /// thread-pool task.
        /// </summary>
        internal void UpdateCounts(CancellationToken token)
        {
            ListModule.Iterate(new ComparisonHelper.FieldViewUpdater(this, token), profileFieldViews);
        }

        /// <summary>
        /// Takes the field view out; when its selection filtered the dataset, the rows in view and
        /// the counts of the other views follow. True in that case.
        /// </summary>
        public bool RemoveProfileFieldView(ProfileFieldView fieldView, CancellationToken token)
        {
            int fieldIndex = fieldView.fieldIndex;
            profileFieldViews = ListModule.Filter(new NotFieldIndex(fieldIndex), profileFieldViews);
            bool filtered = DatasetProfileInfoModule.hasSelectedFilterValues(fieldIndex, datasetProfileInfo);
            datasetProfileInfo = DatasetProfileInfoModule.removeFieldInfo(fieldIndex, datasetProfileInfo);
            if (filtered)
            {
                datasetProfileInfo = DatasetProfileInfoModule.applyFilters(token, datasetProfileInfo);
                UpdateCounts(token);
            }
            return filtered;
        }

        /// <summary>Takes every field view out; true when any of them filtered the dataset.</summary>
        public bool RemoveAllProfileFieldViews(CancellationToken token)
        {
            bool filtered = false;
            foreach (ProfileFieldView fieldView in ListModule.ToArray(profileFieldViews))
            {
                filtered |= DatasetProfileInfoModule.hasSelectedFilterValues(fieldView.fieldIndex, datasetProfileInfo);
                datasetProfileInfo = DatasetProfileInfoModule.removeFieldInfo(fieldView.fieldIndex, datasetProfileInfo);
            }
            profileFieldViews = FSharpList<ProfileFieldView>.Empty;
            if (filtered)
            {
                datasetProfileInfo = DatasetProfileInfoModule.applyFilters(token, datasetProfileInfo);
            }
            return filtered;
        }

        /// <summary>
        /// Selects (or unselects) in the view of the cell's column the value of the cell; the row
        /// is a row of the filtered dataset. The column gets a view if it has none.
        /// </summary>
        public void Select(DatasetSelectionMode mode)
        {
            int columnIndex;
            int rowIndex;
            bool select = mode is DatasetSelectionMode.Select;
            if (select)
            {
                var cell = (DatasetSelectionMode.Select)mode;
                columnIndex = cell.columnIndex;
                rowIndex = cell.rowIndex;
            }
            else
            {
                var cell = (DatasetSelectionMode.Unselect)mode;
                columnIndex = cell.columnIndex;
                rowIndex = cell.rowIndex;
            }
            FSharpOption<ProfileFieldView> found = ListModule.TryFind(new ComparisonHelper.FieldIndexPredicate(columnIndex), profileFieldViews);
            ProfileFieldView fieldView = found != null ? found.Value : CreateProfileFieldView(columnIndex, CancellationToken.None);
            int vocabularyIndex = DatasetProfileInfoModule.getUniqueValueIndex(rowIndex, columnIndex, datasetProfileInfo);
            fieldView.selection.Set(fieldView.getUniqueValueIndex.Invoke(vocabularyIndex), select);
        }

        /// <summary>
        /// Sorts the rows in view by the field and order of sortInfo; None keeps them in the
        /// dataset's order.
        /// </summary>
        public Task Sort(FSharpOption<SortInfo> sortInfo, CancellationToken token) =>
            Ply.TplPrimitives.runAsTask(new ComparisonHelper.SortDatasetClosure(this, sortInfo, token));

        [Serializable]
        internal sealed class NotFieldIndex : FSharpFunc<ProfileFieldView, bool>
        {
            public int fieldIndex;

            internal NotFieldIndex(int fieldIndex)
            {
                this.fieldIndex = fieldIndex;
            }

            public override bool Invoke(ProfileFieldView x) => x.fieldIndex != fieldIndex;
        }
    }
}
