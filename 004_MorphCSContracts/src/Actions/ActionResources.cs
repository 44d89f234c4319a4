namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Description and documentation texts of NaturalMergeAction; each member is named after its text.
    /// </summary>
    public static class ActionResources
    {
        public const string Merge_table_with = "Merge table with ";
        public const string Where = ". ";
        public const string Natural_merge_mode__ = "Natural merge mode: ";
    }
}
