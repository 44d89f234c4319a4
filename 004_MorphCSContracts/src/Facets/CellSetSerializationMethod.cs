namespace Morph.CSContracts.Facets
{
    /// <summary>
    /// How binary cell data is compressed, as a bit of a method mask; LZ4 is the only method.
    /// </summary>
    public enum CellSetSerializationMethod
    {
        LZ4 = 1
    }
}
