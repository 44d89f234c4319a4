namespace Morph.CSContracts
{
    /// <summary>
    /// The kind of value a typified number is meant to hold.
    /// </summary>
    public enum DataTypeUsage
    {
        IntegerNonNegative
    }
}
