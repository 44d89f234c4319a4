namespace Morph.Capabilities.UseDataConnector
{
    /// <summary>
    /// The names of the two connector lists the use-connector popup offers and the hint of its filter box (a
    /// resource class the tree does not hold; each text is read off its name).
    /// </summary>
    internal static class ProgramText
    {
        public const string Shared = "Shared";
        public const string Local = "Local";
        // The hint of the popup's filter box.
        public const string FilterWatermarkText_DataConnectors = "Filter data connectors";
    }
}
