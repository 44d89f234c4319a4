namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Property names that validation messages of several actions share.
    /// </summary>
    public static class CommonErrorStrings
    {
        /// <summary>The connector setting of the Google import actions.</summary>
        public const string ConnectionProperties = "Connection properties";
    }
}
