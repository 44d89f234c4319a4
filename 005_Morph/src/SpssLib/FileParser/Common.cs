namespace SpssLib.FileParser
{
    /// <summary>
    /// Arithmetic shared by the record readers and writers.
    /// </summary>
    internal static class Common
    {
        /// <summary>
        /// The smallest multiple of <paramref name="multiple"/> not below <paramref name="value"/>: RoundUp(14, 8) is 16.
        /// </summary>
        public static int RoundUp(int value, int multiple)
        {
            return (value + multiple - 1) / multiple * multiple;
        }
    }
}
