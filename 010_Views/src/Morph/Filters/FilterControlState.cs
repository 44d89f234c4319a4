namespace Morph.Filters
{
    /// <summary>
    /// The state of a filter control: nothing set up yet (None, the state of a new control, which shows neither its
    /// editor nor its unavailable notice), its facet being calculated, calculated (its editor shown), or its column
    /// unavailable.
    /// </summary>
    internal enum FilterControlState
    {
        None,
        Calculating,
        Calculated,
        Invalid,

        // The names the filters panel and the facet header read for a calculated filter
        Normal = Calculated,
        Ready = Calculated
    }
}
