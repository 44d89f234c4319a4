namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// The literal marker of the facet files: __("name") stands for the text as written. Its uses are XML
    /// attribute and element names of the saved format ("nulls", "selection"), a field name and a message
    /// code, all of which must read back exactly as written.
    /// </summary>
    internal static class FacetLiterals
    {
        internal static string __(string text) => text;
    }
}
