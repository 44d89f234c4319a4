using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FieldProfiling;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux;
using Morph.DataServices.Profiling;
using Morph.FSContracts.Profiling.Domain;
using SelectionMode = Morph.DataServices.Profiling.SelectionMode;
using SortOrder = Morph.FSContracts.Profiling.Domain.SortOrder;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// The values a profiled field holds with the selection applied to the dataset.
    /// </summary>
    internal sealed class AppliedSelectionInfo
    {
        internal readonly BitSet selected;

        internal AppliedSelectionInfo(BitSet selected)
        {
            this.selected = selected;
        }

        internal int SelectedCount => selected.Popcount();
    }

    /// <summary>
    /// The per-column view of a dataset profile: the unique values of one field with their counts
    /// over the rows in view, as lines that can be searched and sorted, and the values the user
    /// selects. The selection becomes the field's filter when the dataset view applies it; until
    /// then it is a pending change that Revert drops.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ProfileFieldView
    {
        internal readonly int fieldIndex;
        internal readonly Field field;
        internal readonly Cell[] vocabulary;
        internal readonly int[] totalCounts;
        internal readonly bool isOriginalUnique;
        /// <summary>Unique values are the vocabulary entries the column uses (all of them when the profile lists none).</summary>
        internal readonly int uniqueValuesCount;
        internal readonly FSharpFunc<int, Cell> getCellByUniqueValueIndex;
        internal readonly FSharpFunc<int, int> getVocabularyIndex;
        internal readonly FSharpFunc<int, int> getUniqueValueIndex;
        /// <summary>Counts over the rows in view, by vocabulary index.</summary>
        internal int[] counts;
        /// <summary>Pending selection, by unique value index.</summary>
        internal BitSet selection;
        internal AppliedSelectionInfo appliedSelectionInfo;
        /// <summary>Unique value indices in the order the sort gives; None when unsorted.</summary>
        internal FSharpOption<int[]> sortVector;
        internal string filter;
        /// <summary>The lines shown: unique value indices that pass the filter, in sort order.</summary>
        internal int[] lines;

        internal ProfileFieldView(int fieldIndex, FieldProfileInfo fieldProfileInfo)
        {
            this.fieldIndex = fieldIndex;
            field = fieldProfileInfo.profiledField;
            vocabulary = fieldProfileInfo.vocabulary;
            totalCounts = fieldProfileInfo.totalCounts;
            counts = fieldProfileInfo.uniqueCounts;
            isOriginalUnique = fieldProfileInfo.isOriginalUnique;
            FSharpOption<int[]> vocabularyVector = fieldProfileInfo.vocabularyVector;
            if (vocabularyVector != null)
            {
                int[] vector = vocabularyVector.Value;
                uniqueValuesCount = vector.Length;
                getCellByUniqueValueIndex = new ProfileFunctions.CellByVectorIndex(this, vector);
                getVocabularyIndex = new ProfileFunctions.VectorLookup(vector);
                getUniqueValueIndex = new ProfileFunctions.VocabularyIndexFinder(vector);
            }
            else
            {
                uniqueValuesCount = vocabulary.Length;
                getCellByUniqueValueIndex = new ProfileFunctions.CellByVocabularyIndex(this);
                getVocabularyIndex = ProfileFunctions.IdentityIndexFunc.Instance;
                getUniqueValueIndex = ProfileFunctions.IdentityIntFunc.Instance;
            }
            // A new view starts with nothing selected: the field filters nothing until a
            // selection is applied.
            BitSet applied = new BitSet(uniqueValuesCount);
            appliedSelectionInfo = new AppliedSelectionInfo(applied);
            selection = new BitSet(uniqueValuesCount);
            applied.CopyTo(selection);
            sortVector = null;
            filter = null;
            lines = Identity(uniqueValuesCount);
        }

        private static int[] Identity(int count)
        {
            int[] result = new int[count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = i;
            }
            return result;
        }

        public Field Field => this.field;

        public int FieldIndex => fieldIndex;

        /// <summary>Number of lines shown.</summary>
        public int Length => lines.Length;

        /// <summary>True when every value of the column occurs once.</summary>
        public bool IsUnique => isOriginalUnique;

        public int AppliedSelectionCount => appliedSelectionInfo.SelectedCount;

        public bool HasAppliedSelection => appliedSelectionInfo.SelectedCount > 0;

        /// <summary>True while the field's applied selection filters the dataset.</summary>
        public bool AffectsFilteredDataset() => HasAppliedSelection;

        /// <summary>True when the selection differs from the applied one.</summary>
        public bool HasChanges() => !selection.Equals(appliedSelectionInfo.selected);

        public ProfileLine GetLine(int row)
        {
            int u = lines[row];
            int v = getVocabularyIndex.Invoke(u);
            return new ProfileLine(getCellByUniqueValueIndex.Invoke(u), counts[v], selection.Get(u), totalCounts[v]);
        }

        public bool IsSelected(int row) => selection.Get(lines[row]);

        public Cell[] GetAppliedSelectedCells()
        {
            var cells = new List<Cell>();
            for (int u = 0; u < uniqueValuesCount; u++)
            {
                if (appliedSelectionInfo.selected.Get(u))
                {
                    cells.Add(getCellByUniqueValueIndex.Invoke(u));
                }
            }
            return cells.ToArray();
        }

        /// <summary>Drops the pending changes: the selection is the applied one again.</summary>
        public void Revert()
        {
            appliedSelectionInfo.selected.CopyTo(selection);
        }

        /// <summary>
        /// Changes the selection of the lines the mode names (row numbers are lines shown).
        /// </summary>
        public void Select(SelectionMode mode, CancellationToken token)
        {
            switch (mode.Tag)
            {
                case 0:
                    // All: every line shown.
                    SetLines(0, lines.Length - 1, true, false, token);
                    break;
                case 1:
                    // Possible: the lines shown whose value occurs in the rows in view.
                    SetLines(0, lines.Length - 1, true, true, token);
                    break;
                case 2:
                    selection.SetAll(false);
                    break;
                case 3:
                    // Excluded: the lines shown whose value does not occur in the rows in view.
                    for (int row = 0; row < lines.Length; row++)
                    {
                        token.ThrowIfCancellationRequested();
                        if (counts[getVocabularyIndex.Invoke(lines[row])] == 0)
                        {
                            selection.Set(lines[row], true);
                        }
                    }
                    break;
                case 4:
                    foreach (int row in ((SelectionMode.Rows)mode).Item)
                    {
                        selection.Set(lines[row], true);
                    }
                    break;
                case 5:
                    {
                        var one = (SelectionMode.Row)mode;
                        selection.Set(lines[one.Item1], one.Item2);
                        break;
                    }
                case 6:
                    {
                        var above = (SelectionMode.PossibleAbove)mode;
                        SetLines(0, above.Item1, above.Item2, true, token);
                        break;
                    }
                case 7:
                    {
                        var below = (SelectionMode.PossibleBelow)mode;
                        SetLines(below.Item1, lines.Length - 1, below.Item2, true, token);
                        break;
                    }
                default:
                    {
                        var metadata = (SelectionMode.TableMetadataSelection)mode;
                        bool direct = metadata.metadataSelectionMode.IsDirect;
                        if (!direct)
                        {
                            selection.SetAll(true);
                        }
                        FieldFiltering.FillSelectionVector(field, selection, metadata.metadataSelection, direct, uniqueValuesCount,
                            u => getCellByUniqueValueIndex.Invoke(u),
                            u => totalCounts[getVocabularyIndex.Invoke(u)]);
                        break;
                    }
            }
        }

        private void SetLines(int first, int last, bool value, bool possibleOnly, CancellationToken token)
        {
            for (int row = Math.Max(0, first); row <= last && row < lines.Length; row++)
            {
                token.ThrowIfCancellationRequested();
                int u = lines[row];
                if (!possibleOnly || counts[getVocabularyIndex.Invoke(u)] > 0)
                {
                    selection.Set(u, value);
                }
            }
        }

        /// <summary>
        /// Shows only the values whose text contains filter, ignoring case; an empty filter shows
        /// them all. The lines keep the sort order.
        /// </summary>
        public void Filter(string filter, CancellationToken token)
        {
            this.filter = filter;
            lines = ComputeLines(token);
        }

        internal int[] ComputeLines(CancellationToken token)
        {
            int[] order = sortVector != null ? sortVector.Value : null;
            if (string.IsNullOrEmpty(filter))
            {
                return order ?? Identity(uniqueValuesCount);
            }
            string filterLowered = filter.ToLowerInvariant();
            int size = order != null ? order.Length : uniqueValuesCount;
            if (size == 0)
            {
                return Array.Empty<int>();
            }
            bool[] isChosen = new bool[size];
            var outputLength = new FSharpRef<long>(0L);
            var partitions = Partitioner.Create(0, size);
            if (order != null)
            {
                var counter = new ProfileFunctions.FilterMatchCounter(this, token, order, filterLowered, isChosen);
                Parallel.ForEach(partitions, ProfileFunctions.ZeroDefaults.Zero, counter.CountMatches, new ProfileFunctions.OutputLengthCounter(outputLength).AddLength);
            }
            else
            {
                var matcher = new ProfileFunctions.FilterLoweredMatcher(this, token, filterLowered, isChosen);
                Parallel.ForEach(partitions, ProfileFunctions.ZeroHelpers.Zero, matcher.CountMatches, new ProfileFunctions.OutputLengthTracker(outputLength).AddLength);
            }
            int[] result = new int[(int)outputLength.Value];
            int k = 0;
            for (int i = 0; i < size; i++)
            {
                if (isChosen[i])
                {
                    result[k++] = order != null ? order[i] : i;
                }
            }
            return result;
        }

        /// <summary>
        /// Orders the values by their cell or by their count in view; the filter stays.
        /// </summary>
        public void Sort(SortSetting sortSetting, CancellationToken token)
        {
            int[] order;
            if (sortSetting.sortField.IsValue)
            {
                // Ascending by cell.
                order = new ProfileFunctions.SortedCellsProvider(this).GetSortedIndices();
                if (sortSetting.sortOrder.IsDesc)
                {
                    Array.Reverse(order);
                }
            }
            else
            {
                // Descending by count.
                order = Microsoft.FSharp.Collections.ArrayModule.SortWith(new ProfileFunctions.CountsComparer(this, token, counts), Identity(uniqueValuesCount));
                if (sortSetting.sortOrder.IsAsc)
                {
                    Array.Reverse(order);
                }
            }
            sortVector = FSharpOption<int[]>.Some(order);
            lines = ComputeLines(token);
        }

        /// <summary>Takes the counts over the rows now in view.</summary>
        public void Update(int[] counts, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            this.counts = counts;
        }

        /// <summary>Selects exactly the values among selectedCells.</summary>
        public void Update(HashSet<Cell> selectedCells)
        {
            for (int u = 0; u < uniqueValuesCount; u++)
            {
                selection.Set(u, selectedCells.Contains(getCellByUniqueValueIndex.Invoke(u)));
            }
        }

        /// <summary>
        /// Makes the pending selection the applied one and gives it as a selection of vocabulary
        /// entries (All when nothing is selected, which filters nothing); None when nothing changed.
        /// </summary>
        public FSharpOption<VocabularySelection> ApplyAndGetUniqueValuesSelection()
        {
            if (!HasChanges())
            {
                return null;
            }
            BitSet applied = new BitSet(uniqueValuesCount);
            selection.CopyTo(applied);
            appliedSelectionInfo = new AppliedSelectionInfo(applied);
            if (!applied.Any())
            {
                return FSharpOption<VocabularySelection>.Some(VocabularySelection.All);
            }
            int length = vocabulary.Length;
            uint[] words = new uint[length > 0 ? ((length - 1) >> 5) + 1 : 0];
            for (int u = 0; u < uniqueValuesCount; u++)
            {
                if (applied.Get(u))
                {
                    int v = getVocabularyIndex.Invoke(u);
                    words[v >> 5] |= 1u << (v & 31);
                }
            }
            return FSharpOption<VocabularySelection>.Some(VocabularySelection.NewPartial(new BitArrayInline(words, length)));
        }
    }
}
