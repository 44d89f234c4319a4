namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The XML attribute names the replace action reads and writes.
    /// </summary>
    public partial class ReplaceAction
    {
        private const string _columnNameAttributeName = "ColumnName";
        private const string _missingValueOptionAttributeName = "MissingValueOption";
    }
}
