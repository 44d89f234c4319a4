/*
 * Holds decimal region pairs and a NaN flag, which the thresholds converter receives.
 */
namespace Morph.CSContracts.Facets;

public class SelectedRegions
{
    public System.Collections.Generic.List<(decimal, decimal)> Regions = new System.Collections.Generic.List<(decimal, decimal)>();
    public bool IncludeNaNs;
}
