namespace Morph.CSContracts
{
    /// <summary>
    /// How a connector's schema list filters the schemas: Blacklist hides those in the list, Whitelist shows only those.
    /// </summary>
    public enum FilterSchemasMode
    {
        Blacklist,
        Whitelist
    }
}
