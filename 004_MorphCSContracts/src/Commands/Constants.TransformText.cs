namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// Texts the command descriptions pass to the typified values' ToString: RawParameter is put before a
        /// parameter's name, PreQuoted before a literal text.
        /// </summary>
        public static class TransformTextConstants
        {
            public const string PreQuoted = "";
            public const string RawParameter = "";
        }
    }
}
