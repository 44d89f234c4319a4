using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Facets.SpecialFacets;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// The views of the built facet model whose values are derived from the field's cells (text lengths, time
    /// periods, thresholds zones): lines of the derived values with their counts, of which the selected ones
    /// are kept. ThresholdsFacetView.cs, TextLengthFacetView.cs and TimePeriodsFacetView.cs are the list views of
    /// another version.
    /// </summary>
    public abstract class DerivedCellFacetView : VocabularyFacetView
    {
        internal abstract DerivedCellSelection Selection { get; }

        public override bool AffectsFilteredDataset => ((IFacetRowFilter)internalBackingField()).AffectsRows;

        private FacetViewLine[] lines;

        public override bool HasChanges => Selection.Changed;

        public bool HasSelection => Selection.Pending.Count > 0;

        public FacetViewLine[] GetLines() => Selection.GetLines();

        public void Select(Cell value, bool selected) => Selection.Select(value, selected);

        public override Cell[] GetAllSelectedCells() => Selection.Pending.ToArray();

        public override Cell[] GetAppliedSelectedCells() => Selection.Applied.ToArray();

        private FacetViewLine[] Lines() => lines ??= Selection.GetLines();

        /// <summary>
        /// The derived values are counted anew when the list is (another mode, other thresholds, a restored facet).
        /// </summary>
        protected override void RefreshValues() => lines = null;

        protected override int ValueCount => Lines().Length;

        protected override FacetViewLine ValueLine(int valueIdx)
        {
            var line = Lines()[valueIdx];
            line.Selected = Selection.Pending.Contains(line.Value);
            return line;
        }

        protected override void SelectValue(int valueIdx, bool selected) => Selection.Select(Lines()[valueIdx].Value, selected);

        /// <summary>
        /// The values changed (another mode, other thresholds, a restored facet): listed anew at the next read.
        /// </summary>
        protected void ValuesChanged()
        {
            lines = null;
            InvalidateList();
        }

        protected override void ResetImpl() => Selection.Reset();

        public override void Revert() => Selection.Revert();
    }

    public class TextLengthFacetView : DerivedCellFacetView
    {
        private TextLengthFacet facet;

        private TextLengthFacetView(DatasetFacetService owner, TextLengthFacet core)
        {
            _owner = owner;
            facet = core;
            _usedFieldNames = new[] { core.ReferencedField.Name };
        }

        internal static TextLengthFacetView Create(DatasetFacetService owner, TextLengthFacet core) => new TextLengthFacetView(owner, core);

        internal override IFacetBackingField internalBackingField() => facet;

        internal override DerivedCellSelection Selection => facet.Selection;

        public override bool IsInvalid => facet == null || facet.IsInvalid;

        public override void Dispose() => facet = null;

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry, DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            ValuesChanged();
            facet = TextLengthFacet.Invalid;
            if (prx == null) return;
            facet = latestState is TextLengthSavedState state
                ? TextLengthFacet.Create(prx.ReferencedField, state, true, cache, cancel)
                : new TextLengthFacet(prx);
        }
    }

    public class TimePeriodsFacetView : DerivedCellFacetView
    {
        private TimePeriodsFacet facet;

        private TimePeriodsFacetView(DatasetFacetService owner, TimePeriodsFacet core)
        {
            _owner = owner;
            facet = core;
            _usedFieldNames = new[] { core.ReferencedField.Name };
        }

        internal static TimePeriodsFacetView Create(DatasetFacetService owner, TimePeriodsFacet core) => new TimePeriodsFacetView(owner, core);

        internal override IFacetBackingField internalBackingField() => facet;

        internal override DerivedCellSelection Selection => facet.Selection;

        public override bool IsInvalid => facet == null || facet.IsInvalid;

        public TimePeriodsMode Mode => facet.Mode;

        /// <summary>
        /// Groups the dates by another period; the selection is dropped.
        /// </summary>
        public void SetMode(TimePeriodsMode mode)
        {
            facet.Mode = mode;
            ValuesChanged();
        }

        public override void Dispose() => facet = null;

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry, DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var mode = facet?.Mode ?? TimePeriodsMode.Year;
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            ValuesChanged();
            facet = TimePeriodsFacet.Invalid;
            if (prx == null) return;
            facet = latestState is TimePeriodsSavedState state
                ? TimePeriodsFacet.Rebuild(prx.ReferencedField, state, true, cache, cancel)
                : new TimePeriodsFacet(prx, mode);
        }
    }

    public class ThresholdsFacetView : DerivedCellFacetView
    {
        private ThresholdsFacet facet;

        private ThresholdsFacetView(DatasetFacetService owner, ThresholdsFacet core)
        {
            _owner = owner;
            facet = core;
            _usedFieldNames = new[] { core.ReferencedField.Name };
        }

        internal static ThresholdsFacetView Create(DatasetFacetService owner, ThresholdsFacet core) => new ThresholdsFacetView(owner, core);

        internal override IFacetBackingField internalBackingField() => facet;

        internal override DerivedCellSelection Selection => facet.Selection;

        public override bool IsInvalid => facet == null || facet.IsInvalid;

        /// <summary>
        /// Returns the thresholds the facet holds after the call (sorted, each once); the selection is dropped.
        /// </summary>
        public decimal[] SetThresholds(ThresholdsMode mode, List<decimal> thresholds)
        {
            facet.SetThresholds(mode, thresholds);
            ValuesChanged();
            return facet.Thresholds;
        }

        public (ThresholdsMode, decimal[]) GetThresholds() => (facet.Mode, facet.Thresholds);

        public override void Dispose() => facet = null;

        internal override void Restore(Dataset original, FacetFieldProxies backingFieldRegistry, DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken))
        {
            var prx = backingFieldRegistry.getFieldProxy(original, _usedFieldNames[0]);
            ValuesChanged();
            facet = ThresholdsFacet.Invalid;
            if (prx == null) return;
            facet = latestState is ThresholdsSavedState state ? ThresholdsFacet.Create(prx, true, state) : new ThresholdsFacet(prx);
        }
    }
}
