using System;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// A size in bytes as people read it: in the largest unit (of 1024) that keeps the number at 1 or more,
        /// with at most one decimal ("512 B", "1.5 KB", "2 GB").
        /// </summary>
        public static string FormatSizeInBytes(long sizeInBytes)
        {
            double size = Math.Abs((double)sizeInBytes);
            int unit = 0;
            while (size >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return (sizeInBytes < 0 ? "-" : string.Empty) + size.ToString("0.#") + " " + SizeUnits[unit];
        }
    }
}
