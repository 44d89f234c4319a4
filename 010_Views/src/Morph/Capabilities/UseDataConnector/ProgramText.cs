namespace Morph.Capabilities.UseDataConnector
{
    /// <summary>
    /// The names of the two connector lists the use-connector popup offers (a resource class the tree does not hold;
    /// each text is read off its name).
    /// </summary>
    internal static class ProgramText
    {
        public const string Shared = "Shared";
        public const string Local = "Local";
    }
}
