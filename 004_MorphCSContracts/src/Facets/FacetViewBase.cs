/*
 * An abstract base for a facet view that wraps one backing field owned by a dataset facet service.
 * Derived views supply the backing field, the validity test and the reset, revert and restore
 * logic. This class derives field masks, used fields and column length from that backing field. It
 * also keeps an atomically read and written status, a view index and the latest saved state.
 * SerializeFacetState refreshes that saved state while the view is valid. Derived Restore
 * implementations read it back later to reapply the selection on a rebuilt facet.
 */
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Facets
{
    public abstract class FacetViewBase : IDisposable
    {
        protected DatasetFacetService _owner;
        protected string[] _usedFieldNames;
        private readonly bool allowConversion;

        /// <summary>
        /// Filled by SerializeFacetState and returned unchanged once the view is invalid. Derived
        /// Restore methods read it to reapply the last selection.
        /// </summary>
        internal FacetSavedStateBase latestState;

        public abstract bool AffectsFilteredDataset { get; }
        public abstract bool IsInvalid { get; }
        public abstract void Dispose();
        protected abstract void ResetImpl();
        public abstract void Revert();

        internal abstract void Restore(Dataset original, FacetFieldProxies backingFieldRegistry,
                                       DefaultMemoryCache cache,
                                       CancellationToken cancel = default(CancellationToken));

        internal abstract IFacetBackingField internalBackingField();

        protected FacetViewBase()
        {
            allowConversion = false;
        }

        internal ulong internalUsedFieldNamesMask()
        {
            // With no backing field the mask is 0, meaning no field bits are set.
            return internalBackingField()?.NameMask ?? 0;
        }

        public string[] UsedFieldNames => _usedFieldNames;

        public Field[] UsedFields => internalBackingField()?.UsedFieldArray;
        /// <summary>
        /// Any null link in the chain yields 0, not an exception.
        /// </summary>
        public int UnfilteredColumnLength => internalBackingField()?.UsedFields?.ReferencedField?.Length ?? 0;

        public bool ReferencesFieldName(string name)
        {
            // Uses exact ordinal string equality; a null name array gives false rather than
            // throwing.
            return _usedFieldNames?.Any(n => n == name) == true;
        }

        /// <summary>
        /// allowConversion is readonly and only assigned false in the constructor, so this is false
        /// unless a derived view overrides it.
        /// </summary>
        public virtual bool SupportsToActionConversion => allowConversion;

        public virtual FacetToActionsConverter CreateConverter()
        {
            return null;
        }

        private int viewIndex;

        public int ViewIndex => viewIndex;

        internal void internalSetViewIndex(int value)
        {
            viewIndex = value;
        }

        internal virtual Task internalUpdateTask()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Also reports updating while the owning service is unavailable, whatever this view's own
        /// status is.
        /// </summary>
        public bool IsUpdating => _owner.IsUnavailable || State == FacetStatus.Updating;

        /// <summary>
        /// Set new state, return old state.
        /// </summary>
        internal FacetStatus internalSwapState(FacetStatus newState)
        {
            // An invalid view reports Invalid and leaves stateValue untouched, so the requested
            // state is dropped rather than stored.
            return IsInvalid ? FacetStatus.Invalid : (FacetStatus)Interlocked.Exchange(ref stateValue, (int)newState);
        }

        private int stateValue;
        /// <summary>
        /// CompareExchange with equal comparand and value is an atomic read; it never changes
        /// stateValue.
        /// </summary>
        public FacetStatus State => IsInvalid ? FacetStatus.Invalid : (FacetStatus)Interlocked.CompareExchange(ref stateValue, 0, 0);

        internal void WaitUpdate()
        {
        }

        public bool Reset()
        {
            // Captured before ResetImpl so the result says whether the facet was filtering before
            // the reset, not after.
            bool had = AffectsFilteredDataset;
            ResetImpl();
            return had;
        }

        public FacetSavedStateBase SerializeFacetState(bool withData)
        {
            // When invalid the backing field may be gone, so the last successfully saved state is
            // returned instead of calling SaveState.
            if (IsInvalid) {
                return latestState;
            } else {
                latestState = internalBackingField().SaveState(withData);
                return latestState;
            }
        }
    }
}
