namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The full stop that ends a sentence of a description.
        /// </summary>
        public const string Dot = ".";

        /// <summary>
        /// The arrow that stands between a source and a destination in a description: "a" → "b".
        /// </summary>
        public static string RightArrow()
        {
            return " → ";
        }
    }
}
