namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The text helpers of the desktop's WpfUtil as the list controls call them, on the text itself.
    /// </summary>
    internal static class DisplayTextExtensions
    {
        /// <summary>Doubles the underscores, so that a label shows the text as it is (WpfUtil.RemoveMnemonic).</summary>
        public static string RemoveMnemonic(this string text)
        {
            return WpfUtil.RemoveMnemonic(text);
        }
    }
}
