/*
 * Presents a TextLengthFacet as a vocabulary view whose non-text cell is labelled "Not text". It
 * forwards lengths and counts from the backing facet's profile, builds an action converter from
 * the profile's data cells, and rebuilds the backing facet from saved state during restore. Sync
 * mode is on when the full vocabulary has at most 100000 entries. The constructor sets sync mode,
 * and the saved-state restore path sets it again.
 */
using System;
using System.Linq;
using System.Threading;
using Morph.DataServices.Profiling;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public class TextLengthFacetView : VocabularyFacetView
{
    public const string NotText = "Not text";

    TextLengthFacet _backingFacet;

    internal TextLengthFacetView(DatasetFacetService owner, TextLengthFacet backingFacet)
        : base(NotTextCell)
    {
        this._owner = owner;
        this._backingFacet = backingFacet;
        // The single field name is kept so that RestoreFacetAsync can find the field again after
        // the facet has been dropped.
        this._usedFieldNames = new string[] { backingFacet.Profile.ReferencedField.Name };
        this._syncMode = this._backingFacet.Profile.FullVocabulary.Length <= 100000;
    }

    public static Cell NotTextCell = Cell.NewText(NotText);

    /// <summary>
    /// The view counts as invalid after DisposeOfFacet clears the facet, when the facet reports
    /// itself invalid, or when the profile is missing or invalid.
    /// </summary>
    public override bool IsInvalid =>
        this._backingFacet == null
        || this._backingFacet.IsInvalid
        || (this._backingFacet.Profile?.IsInvalid ?? true);

    public override int Length => this._backingFacet.Profile.FullVocabulary.Length;

    /// <summary>
    /// Returns 0 when the facet or its profile is missing, whereas Length dereferences both.
    /// </summary>
    public override int UnfilteredLength => this._backingFacet?.Profile?.UsedVocabularySize ?? 0;

    internal override IBasicFacet BackingFacet => this._backingFacet;

    internal override VocabularyProfile Profile => this._backingFacet.Profile;

    public override bool SupportsToActionConversion => true;

    /// <summary>
    /// Unlike the two counts arrays below, this runs no EnsureValid check first.
    /// </summary>
    public ReadOnlySpan<int> UnsortedLengthsArray => this._backingFacet.Lengths;

    public ReadOnlySpan<int> UnsortedCurrentCountsArray
    {
        get
        {
            this.EnsureValid();
            return this._backingFacet.Profile.CurrentCounts;
        }
    }

    public ReadOnlySpan<int> UnsortedTotalCountsArray
    {
        get
        {
            this.EnsureValid();
            return this._backingFacet.Profile.TotalCounts;
        }
    }

    public override FacetToActionsConverter CreateConverter()
    {
        // Cell.Nothing is swapped for a "Not text" cell so that the converter sees the label, e.g.
        // {Nothing, 3, 5} becomes {3, 5, "Not text"}.
        CellSet notText = this._backingFacet.Profile.DataCells;
        var hasNothing = notText.Contains(Cell.Nothing);
        if (hasNothing)
        {
            notText.Remove(Cell.Nothing);
            notText.Add(Cell.NewText(NotText));
        }

        return new FacetToActionsConverter.TextLength(
            this._backingFacet.ReferencedField.FutureOrCurrentName,
            this._owner.OriginalDataset.FieldNames,
            notText);
    }

    internal static TextLengthFacetView CreateTextLengthFacetView(DatasetFacetService owner, TextLengthFacet backingFacet)
    {
        return new TextLengthFacetView(owner, backingFacet);
    }

    protected override void DisposeOfFacet()
    {
        this._backingFacet = null;
    }

    internal override void RestoreFacetAsync(
        Dataset dataset,
        FacetFieldProxyCollection proxies,
        DefaultMemoryCache cache,
        CancellationToken cancellationToken = default)
    {
        // Looks the field up by the name captured at construction and takes the first match.
        var field = dataset.Fields.FirstOrDefault(x => x.Name == this._usedFieldNames[0]);
        var savedState = this._savedState as TextLengthSavedState;

        // A name-only placeholder is installed first, so a missing field still leaves a backing
        // facet in place.
        this._backingFacet = new TextLengthFacet(this._usedFieldNames[0]);
        if (field == null)
        {
            return;
        }

        // Without saved state a fresh facet is built from the field, and this early return leaves
        // _syncMode as it was.
        if (this._savedState == null)
        {
            this._backingFacet = new TextLengthFacet(field);
            return;
        }

        // The third argument fills the restore-selection slot that
        // TextLengthSavedState.SpecificRestore also uses, so the saved selection is applied.
        var backingFacet = TextLengthFacet.Create(field, savedState, true, cache, cancellationToken);
        this._backingFacet = backingFacet;
        // A vocabulary of exactly 100000 entries keeps sync mode on, while 100001 entries turns it
        // off.
        this._syncMode = this._backingFacet.Profile.FullVocabulary.Length <= 100000;
    }
}
