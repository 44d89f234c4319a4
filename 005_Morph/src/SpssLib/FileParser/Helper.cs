namespace SpssLib.FileParser
{
    /// <summary>
    /// Byte helpers of the parser.
    /// </summary>
    internal static class Helper
    {
        /// <summary>
        /// Copies the source into the target in reverse order (a value of the other byte order).
        /// </summary>
        public static void ReverseArray(byte[] source, byte[] target)
        {
            for (int i = 0; i < source.Length; i++)
                target[source.Length - 1 - i] = source[i];
        }
    }
}
