namespace Morph.CSContracts.Properties
{
    public static partial class Resources
    {
        /// <summary>
        /// LookupReplaceAction: replacing in chosen columns with none chosen.
        /// </summary>
        public static string ValidationErrorNoColumns => "No columns are specified.";
    }
}
