namespace Morph.CSContracts
{
    /// <summary>
    /// Names of the XML attributes the typified settings are saved with.
    /// </summary>
    public static class ContractsLibrary
    {
        public const string Value_ = "Value";
        public const string Types = "Type";
        public const string Name_ = "Name";
    }
}
