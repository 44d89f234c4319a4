/*
 * Maps a facet to its FilterFacetType through one of two nested providers: one returns a type
 * fixed at construction, and the other derives it from the runtime class of a facet view. Both
 * share the base's presentation info. That is a plain stored value, independent of the facet type,
 * and it stays null until SetPresentationInfo is called.
 */
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;

/// <summary>
/// Supplies the filter facet type of a facet.
/// </summary>
internal abstract class FacetTypeProvider
{
    private FacetPresentationInfo presentationInfo;

    internal abstract FilterFacetType GetFacetType();

    protected FacetTypeProvider()
    {
    }

    internal FacetPresentationInfo GetPresentationInfo()
    {
        return presentationInfo;
    }

    internal void SetPresentationInfo(FacetPresentationInfo value)
    {
        presentationInfo = value;
    }

    internal sealed class FixedFacetTypeProvider : FacetTypeProvider
    {
        private readonly FilterFacetType facetType;

        internal FixedFacetTypeProvider(FilterFacetType facetType)
        {
            this.facetType = facetType;
        }

        internal override FilterFacetType GetFacetType()
        {
            return facetType;
        }
    }

    internal sealed class ViewFacetTypeProvider : FacetTypeProvider
    {
        private FacetViewBase facetView;

        internal ViewFacetTypeProvider(FacetViewBase facetView)
        {
            SetFacetView(facetView);
        }

        internal FacetViewBase GetFacetView()
        {
            return facetView;
        }

        private void SetFacetView(FacetViewBase value)
        {
            facetView = value;
        }

        internal override FilterFacetType GetFacetType()
        {
            // The first matching case wins, so if one listed view class derived from another, the
            // earlier case would take it. A null view matches no type pattern, so it falls to the
            // default and yields Basic, the same as any unlisted view class.
            switch (GetFacetView())
            {
                case BasicFacetView _:
                    return FilterFacetType.Basic;
                case ProfilerFacetView _:
                    return FilterFacetType.Profiler;
                case TimePeriodsFacetView _:
                    return FilterFacetType.TimePeriods;
                case ThresholdsFacetView _:
                    return FilterFacetType.Thresholds;
                case TextLengthFacetView _:
                    return FilterFacetType.TextLength;
                case RegexFacetView _:
                    return FilterFacetType.Regex;
                default:
                    return FilterFacetType.Basic;
            }
        }
    }
}
