namespace Morph.CSContracts.StringVariables
{
    /// <summary>
    /// Property names of the Azure Blob Storage command action's validation messages.
    /// </summary>
    public static class StringVariables
    {
        /// <summary>The data connector setting.</summary>
        public const string VarOtherAction = "Data connector";
    }
}
