namespace Morph.ServerLink
{
    /// <summary>
    /// Texts of the server link panel's space line (it localizes them): the one shown while the link is up but the
    /// selected space grants no access (the work goes on without the server's warehouse), and the one shown otherwise.
    /// </summary>
    internal static class DataDictionaryConstants
    {
        public const string ContinueWithoutWarehouse = "Continue without warehouse";

        public const string RequestingAccessFromWarehouse = "Requesting access from warehouse";
    }
}
