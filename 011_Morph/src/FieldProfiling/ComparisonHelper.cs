/*
 * These classes are F# function objects that capture a dataset view, a cancellation token, a field
 * name or a field index, and are passed as predicates, mappers and folders over profile field
 * views and selected-field states. Field states whose names resolve in the original dataset become
 * new field views paired with their state, get their stored cell selection applied, and are folded
 * into the dataset view while tracking whether any were added. Each view can then be handed to a
 * thread-pool task that recomputes its unique counts and raises a counts-updated event on the
 * dataset view. Two static comparers order selection modes by column and then by row.
 */
using Ply;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;

namespace FieldProfiling
{
    internal static partial class ComparisonHelper
    {
        /// <summary>
        /// Predicate that is true when a view's fieldIndex equals the captured index;
        /// FieldIndexEqualityFilter and FieldIndexPredicate below perform the identical test.
        /// </summary>
        [Serializable]
        internal sealed class FieldIndexMatcher : FSharpFunc<ProfileFieldView, bool>
        {
            public int fieldIndex;

            [DebuggerNonUserCode]
            internal FieldIndexMatcher(int fieldIndex)
            {
                this.fieldIndex = fieldIndex;
            }

            public override bool Invoke(ProfileFieldView x)
            {
                return x.fieldIndex == fieldIndex;
            }
        }

        [Serializable]
        internal sealed partial class SortDatasetClosure : FSharpFunc<Unit, Ply<Unit>>
        {
            public ProfileDatasetView @this;

            public FSharpOption<SortInfo> sortInfo;

            public CancellationToken token;

            [DebuggerNonUserCode]
            internal SortDatasetClosure(ProfileDatasetView @this, FSharpOption<SortInfo> sortInfo, CancellationToken token)
            {
                this.@this = @this;
                this.sortInfo = sortInfo;
                this.token = token;
            }
        }

        [Serializable]
        internal sealed partial class ProfileLoadContinuation : FSharpFunc<Unit, Ply<Unit>>
        {
            public ProfileDatasetView @this;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TaskAwaiter<DatasetProfileInfo> profileAwaiter;

            [DebuggerNonUserCode]
            internal ProfileLoadContinuation(ProfileDatasetView @this, TaskAwaiter<DatasetProfileInfo> profileAwaiter)
            {
                this.@this = @this;
                this.profileAwaiter = profileAwaiter;
            }
        }

        [Serializable]
        internal sealed class FieldViewUpdater : FSharpFunc<ProfileFieldView, Unit>
        {
            public ProfileDatasetView @this;

            public CancellationToken token;

            [DebuggerNonUserCode]
            internal FieldViewUpdater(ProfileDatasetView @this, CancellationToken token)
            {
                this.@this = @this;
                this.token = token;
            }

            /// <summary>
            /// Starts the counts update on the thread pool and does not await the task, so Invoke
            /// returns before counts exist and updates for several views may finish in any order.
            /// </summary>
            public override Unit Invoke(ProfileFieldView fieldView)
            {
                Task.Run(new Action(new FieldCountsUpdate(@this, token, fieldView).UpdateFieldCounts));
                // Null is the runtime value of F# unit.
                return null;
            }
        }

        /// <summary>
        /// Bundles the view, token and field view so the update can run as a parameterless Action
        /// inside Task.Run.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        internal sealed class FieldCountsUpdate
        {
            public ProfileDatasetView @this;

            public CancellationToken token;

            public ProfileFieldView fieldView;

            public FieldCountsUpdate(ProfileDatasetView @this, CancellationToken token, ProfileFieldView fieldView)
            {
                this.@this = @this;
                this.token = token;
                this.fieldView = fieldView;
            }

            /// <summary>
            /// Only when updateCount reports true for this field index does it read the refreshed
            /// uniqueCounts, push them into the field view and raise the event; on false nothing is
            /// touched and no event fires.
            /// </summary>
            internal void UpdateFieldCounts()
            {
                if (DatasetProfileInfoModule.updateCount(token, fieldView.fieldIndex, @this.datasetProfileInfo))
                {
                    // Read after updateCount so the entry reflects the recomputation; indexing by
                    // fieldIndex relies on fieldProfileInfos being aligned with the dataset's
                    // field order.
                    FieldProfileInfo fieldProfileInfo = @this.datasetProfileInfo.fieldProfileInfos[fieldView.fieldIndex];
                    int[] counts = fieldProfileInfo.uniqueCounts;
                    fieldView.Update(counts, token);
                    // The dataset view is the event sender, and the args carry the field view
                    // whose counts changed.
                    @this.profileFieldViewCountsUpdated.Trigger(@this, new ProfileFieldViewEventArgs(fieldView));
                }
            }
        }

        /// <summary>
        /// Keeps every state whose field name differs from updatedFieldName; string.Equals here is
        /// ordinal and case-sensitive, so "Age" and "age" count as different.
        /// </summary>
        [Serializable]
        internal sealed class FieldNameNotEqualFilter : FSharpFunc<FieldSelectedState, bool>
        {
            public string updatedFieldName;

            [DebuggerNonUserCode]
            internal FieldNameNotEqualFilter(string updatedFieldName)
            {
                this.updatedFieldName = updatedFieldName;
            }

            public override bool Invoke(FieldSelectedState fieldState)
            {
                return !string.Equals(fieldState.fieldName, updatedFieldName);
            }
        }

        /// <summary>
        /// Maps a selected-field state to Some(new view, state) when the field name is found in
        /// originalDataset, and to None otherwise, so unknown field names drop out of the result.
        /// </summary>
        [Serializable]
        internal sealed class FieldViewFactory : FSharpFunc<FieldSelectedState, FSharpOption<Tuple<ProfileFieldView, FieldSelectedState>>>
        {
            public ProfileDatasetView @this;

            public CancellationToken token;

            [DebuggerNonUserCode]
            internal FieldViewFactory(ProfileDatasetView @this, CancellationToken token)
            {
                this.@this = @this;
                this.token = token;
            }

            public override FSharpOption<Tuple<ProfileFieldView, FieldSelectedState>> Invoke(FieldSelectedState fieldState)
            {
                FSharpOption<int> index = @this.originalDataset.FindFieldIndex(fieldState.fieldName);
                if (!FSharpOption<int>.get_IsNone(index))
                {
                    FSharpOption<int> foundIndex = index;
                    int fieldIndex = foundIndex.Value;
                    // The original state travels with the new view so its selectedCells can be
                    // applied in a later step.
                    return FSharpOption<Tuple<ProfileFieldView, FieldSelectedState>>.Some(new Tuple<ProfileFieldView, FieldSelectedState>(@this.CreateProfileFieldView(fieldIndex, token), fieldState));
                }
                // Null is how F# represents None.
                return null;
            }
        }

        /// <summary>
        /// Stateless, so the single shared Instance serves every call.
        /// </summary>
        [Serializable]
        internal sealed class FieldViewCountsApplier : FSharpFunc<Tuple<ProfileFieldView, FieldSelectedState>, ProfileFieldView>
        {
            [DebuggerNonUserCode]
            internal FieldViewCountsApplier()
            {
            }

            internal static readonly FieldViewCountsApplier Instance = new FieldViewCountsApplier();

            public override ProfileFieldView Invoke(Tuple<ProfileFieldView, FieldSelectedState> fieldStatePair)
            {
                ProfileFieldView fieldView = fieldStatePair.Item1;
                FieldSelectedState fieldState = fieldStatePair.Item2;
                // Mutates the view with the saved cell selection and returns that same instance,
                // not a copy.
                fieldView.Update(fieldState.selectedCells);
                return fieldView;
            }
        }

        /// <summary>
        /// Folder whose accumulator becomes true once any TryAddProfileFieldView call succeeds and
        /// stays true afterwards; for adds returning false, true, false the flag goes false, true,
        /// true.
        /// </summary>
        [Serializable]
        internal sealed class ProfileFieldAccumulator : OptimizedClosures.FSharpFunc<bool, ProfileFieldView, bool>
        {
            public ProfileDatasetView @this;

            [DebuggerNonUserCode]
            internal ProfileFieldAccumulator(ProfileDatasetView @this)
            {
                this.@this = @this;
            }

            public override bool Invoke(bool created, ProfileFieldView fieldView)
            {
                // TryAddProfileFieldView runs for every view even after the flag is already true,
                // because it is evaluated before created is consulted.
                return (@this.TryAddProfileFieldView(fieldView) ? true : created);
            }
        }

        /// <summary>
        /// Yields (fieldIndex, recomputed FieldProfileInfo) for views that return a unique-values
        /// selection, and None for the rest.
        /// </summary>
        [Serializable]
        internal sealed class UniqueValuesSelector : FSharpFunc<ProfileFieldView, FSharpOption<ValueTuple<int, FieldProfileInfo>>>
        {
            public ProfileDatasetView @this;

            public CancellationToken token;

            [DebuggerNonUserCode]
            internal UniqueValuesSelector(ProfileDatasetView @this, CancellationToken token)
            {
                this.@this = @this;
                this.token = token;
            }

            public override FSharpOption<ValueTuple<int, FieldProfileInfo>> Invoke(ProfileFieldView fw)
            {
                FSharpOption<VocabularySelection> uniqueValuesSelection = fw.ApplyAndGetUniqueValuesSelection();
                if (!FSharpOption<VocabularySelection>.get_IsNone(uniqueValuesSelection))
                {
                    FSharpOption<VocabularySelection> someSelection = uniqueValuesSelection;
                    VocabularySelection updatedSelection = someSelection.Value;
                    // selectUniqueValues takes the token, the selection and the current info at
                    // the view's index; the new info is returned here, not written back into
                    // datasetProfileInfo.
                    return FSharpOption<ValueTuple<int, FieldProfileInfo>>.Some(new ValueTuple<int, FieldProfileInfo>(fw.fieldIndex, FieldProfileInfoModule.selectUniqueValues(token, updatedSelection, @this.datasetProfileInfo.fieldProfileInfos[fw.fieldIndex])));
                }
                return null;
            }
        }

        /// <summary>
        /// True only for views whose field name is absent from fieldsWithInitialState and that have
        /// at least one selected item; with the set {"A"}, view "A" with 3 selected gives false,
        /// view "B" with 0 gives false, and "B" with 2 gives true.
        /// </summary>
        [Serializable]
        internal sealed class InitialStateFieldFilter : FSharpFunc<ProfileFieldView, bool>
        {
            public FSharpSet<string> fieldsWithInitialState;

            [DebuggerNonUserCode]
            internal InitialStateFieldFilter(FSharpSet<string> fieldsWithInitialState)
            {
                this.fieldsWithInitialState = fieldsWithInitialState;
            }

            public override bool Invoke(ProfileFieldView f)
            {
                if (!fieldsWithInitialState.Contains(f.field.Name))
                {
                    return f.appliedSelectionInfo.SelectedCount > 0;
                }
                return false;
            }
        }

        [Serializable]
        internal sealed class FieldIndexEqualityFilter : FSharpFunc<ProfileFieldView, bool>
        {
            public int fieldIndex;

            [DebuggerNonUserCode]
            internal FieldIndexEqualityFilter(int fieldIndex)
            {
                this.fieldIndex = fieldIndex;
            }

            public override bool Invoke(ProfileFieldView x)
            {
                return x.fieldIndex == fieldIndex;
            }
        }

        [Serializable]
        internal sealed class FieldIndexPredicate : FSharpFunc<ProfileFieldView, bool>
        {
            public int fieldIndex;

            [DebuggerNonUserCode]
            internal FieldIndexPredicate(int fieldIndex)
            {
                this.fieldIndex = fieldIndex;
            }

            public override bool Invoke(ProfileFieldView x)
            {
                return x.fieldIndex == fieldIndex;
            }
        }

        /// <summary>
        /// Orders two selections of the same case by column, then by row, and ignores unitVar; if
        /// left is Select, right is cast to Select and throws InvalidCastException when it is an
        /// Unselect. Example: (column 2, row 9) against (column 3, row 0) gives -1, and (2, 5)
        /// against (2, 1) gives 1.
        /// </summary>
        internal static int CompareSelections(DatasetSelectionMode left, DatasetSelectionMode right, Unit unitVar)
        {
            if (left is DatasetSelectionMode.Select)
            {
                DatasetSelectionMode.Select leftSelect = (DatasetSelectionMode.Select)left;
                DatasetSelectionMode.Select rightSelect = (DatasetSelectionMode.Select)right;
                int leftColumn = leftSelect.columnIndex;
                int rightColumn = rightSelect.columnIndex;
                // An explicit three-way test yields only -1, 0 or 1.
                int columnComparison = ((leftColumn > rightColumn) ? 1 : ((leftColumn < rightColumn) ? (-1) : 0));
                if (columnComparison < 0 || columnComparison > 0)
                {
                    return columnComparison;
                }
                int leftRow = leftSelect.rowIndex;
                int rightRow = rightSelect.rowIndex;
                return (leftRow > rightRow) ? 1 : ((leftRow < rightRow) ? (-1) : 0);
            }
            // Any left value that is not a Select is taken to be an Unselect, whose fields are
            // named _columnIndex and _rowIndex.
            DatasetSelectionMode.Unselect leftUnselect = (DatasetSelectionMode.Unselect)left;
            DatasetSelectionMode.Unselect rightUnselect = (DatasetSelectionMode.Unselect)right;
            int leftUnselectColumn = leftUnselect._columnIndex;
            int rightUnselectColumn = rightUnselect._columnIndex;
            int unselectColumnComparison = ((leftUnselectColumn > rightUnselectColumn) ? 1 : ((leftUnselectColumn < rightUnselectColumn) ? (-1) : 0));
            if (unselectColumnComparison < 0 || unselectColumnComparison > 0)
            {
                return unselectColumnComparison;
            }
            int leftUnselectRow = leftUnselect._rowIndex;
            int rightUnselectRow = rightUnselect._rowIndex;
            return (leftUnselectRow > rightUnselectRow) ? 1 : ((leftUnselectRow < rightUnselectRow) ? (-1) : 0);
        }

        /// <summary>
        /// Sorts all Select values before all Unselect values, then compares column and row within
        /// the same case; for Select(5, 5) against Unselect(0, 0) the tags 0 and 1 give -1 before
        /// any cast is made.
        /// </summary>
        internal static int CompareSelectionModes(DatasetSelectionMode left, DatasetSelectionMode right, Unit unitVar)
        {
            int leftTag = ((left is DatasetSelectionMode.Unselect) ? 1 : 0);
            int rightTag = ((right is DatasetSelectionMode.Unselect) ? 1 : 0);
            // With mixed cases, the tag difference is returned and the casts below are never
            // reached, so mixed input cannot throw here.
            if (leftTag != rightTag)
            {
                return leftTag - rightTag;
            }
            if (left is DatasetSelectionMode.Select)
            {
                DatasetSelectionMode.Select leftSelect = (DatasetSelectionMode.Select)left;
                DatasetSelectionMode.Select rightSelect = (DatasetSelectionMode.Select)right;
                int leftColumn = leftSelect.columnIndex;
                int rightColumn = rightSelect.columnIndex;
                int columnComparison = ((leftColumn > rightColumn) ? 1 : ((leftColumn < rightColumn) ? (-1) : 0));
                if (columnComparison < 0 || columnComparison > 0)
                {
                    return columnComparison;
                }
                int leftRow = leftSelect.rowIndex;
                int rightRow = rightSelect.rowIndex;
                return (leftRow > rightRow) ? 1 : ((leftRow < rightRow) ? (-1) : 0);
            }
            DatasetSelectionMode.Unselect leftUnselect = (DatasetSelectionMode.Unselect)left;
            DatasetSelectionMode.Unselect rightUnselect = (DatasetSelectionMode.Unselect)right;
            int leftUnselectColumn = leftUnselect._columnIndex;
            int rightUnselectColumn = rightUnselect._columnIndex;
            int unselectColumnComparison = ((leftUnselectColumn > rightUnselectColumn) ? 1 : ((leftUnselectColumn < rightUnselectColumn) ? (-1) : 0));
            if (unselectColumnComparison < 0 || unselectColumnComparison > 0)
            {
                return unselectColumnComparison;
            }
            int leftUnselectRow = leftUnselect._rowIndex;
            int rightUnselectRow = rightUnselect._rowIndex;
            return (leftUnselectRow > rightUnselectRow) ? 1 : ((leftUnselectRow < rightUnselectRow) ? (-1) : 0);
        }
    }
}
