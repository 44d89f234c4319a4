namespace Morph.CSContracts
{
    /// <summary>
    /// What an import does with a float or double that has no decimal value (NaN, infinity, out of range): an error cell, or the value as text.
    /// </summary>
    public enum FloatingPointConversionErrorOption
    {
        ProduceError,
        ConvertToText
    }
}
