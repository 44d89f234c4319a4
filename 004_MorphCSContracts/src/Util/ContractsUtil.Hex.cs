using System;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// Upper-case hex digits of the bytes, two per byte, no separator: the form the server API
        /// client sends for its login password challenge, which the server compares ordinally.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }
    }
}
