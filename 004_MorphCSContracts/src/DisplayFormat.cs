namespace Morph.CSContracts
{
    /// <summary>
    /// How a typified number is written in a sentence that already leads in to it (TypifiedNumber.ToString):
    /// WithColumnName writes a first-value number as its column name alone.
    /// </summary>
    public enum DisplayFormat
    {
        WithColumnName
    }

    public partial class TypifiedNumber
    {
        /// <summary>
        /// The number as ToString writes it, with no lead-in before the column of a first value ("first value in
        /// [Sales]" is written by the caller as "first value in " + ToString(DisplayFormat.WithColumnName)).
        /// </summary>
        public string ToString(DisplayFormat format)
        {
            return ToString(string.Empty);
        }
    }
}
