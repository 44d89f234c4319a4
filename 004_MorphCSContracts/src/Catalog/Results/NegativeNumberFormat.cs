namespace Morph.CSContracts
{
    /// <summary>
    /// How a metric shows a negative number: with a minus sign, or in parentheses.
    /// </summary>
    public enum NegativeNumberFormat
    {
        Minus,
        Parenthesis,
        NegativeSymbol = Minus // the name another version of the catalog client reads for Minus
    }
}
