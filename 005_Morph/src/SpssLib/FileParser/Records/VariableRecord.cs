using System.Collections.Generic;
using SpssLib.SpssDataset;

namespace SpssLib.FileParser.Records
{
    /// <summary>
    /// A variable (type 2) record of the dictionary: one per 8-byte slot of a case, a string wider
    /// than 8 bytes being followed by continuation records of type -1.
    /// </summary>
    public class VariableRecord
    {
        /// <summary>
        /// Every segment of a very long string but the last holds 252 bytes of text.
        /// </summary>
        private const int VeryLongStringSegmentWidth = 252;

        /// <summary>0 for a numeric variable, the width in bytes for a string one, -1 for a continuation.</summary>
        public int Type { get; set; }

        /// <summary>The short (8-byte) name, without its padding.</summary>
        public string Name { get; set; }

        public string Label { get; set; }

        public OutputFormat PrintFormat { get; set; }

        public OutputFormat WriteFormat { get; set; }

        /// <summary>Value labels by value: a double for a numeric variable, the text without its trailing spaces for a string one.</summary>
        public IDictionary<object, string> ValueLabels { get; } = new Dictionary<object, string>();

        /// <summary>
        /// The number of string variables a very long string of the given width is stored in.
        /// </summary>
        public static int GetSegmentCount(int width)
        {
            return (width + VeryLongStringSegmentWidth - 1) / VeryLongStringSegmentWidth;
        }

        /// <summary>
        /// The bytes a string of the given width takes in a case: its 8-byte slots, a very long
        /// string taking 256 bytes for every segment but the last.
        /// </summary>
        public static int RoundUpLongStringWidth(int width)
        {
            var segments = width > 255 ? GetSegmentCount(width) : 1;
            var lastWidth = width - (segments - 1) * VeryLongStringSegmentWidth;
            return (segments - 1) * 256 + (lastWidth + 7) / 8 * 8;
        }

        public static int GetLongStringEntries(int width) => GetSegmentCount(width);

        public static int getNumberOfSegments(int width) => GetSegmentCount(width);

        public static int GetVeryLongStringSegmentCount(int width) => GetSegmentCount(width);

        public static int GetLongStringSegmentCount(int width) => GetSegmentCount(width);
    }
}
