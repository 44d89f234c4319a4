namespace Morph.CSContracts.Actions
{
    public partial class RepeatRowsAction
    {
        /// <summary>
        /// XML attribute of the counts column's name: Save writes and ReadOverride reads it under this name.
        /// </summary>
        private const string _columnNameAttributeName = "CountsColumnName";
    }
}
