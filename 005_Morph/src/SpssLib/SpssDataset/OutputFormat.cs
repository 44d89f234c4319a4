using System;

namespace SpssLib.SpssDataset
{
    /// <summary>
    /// Represents a Format type, with width and decimal places
    /// </summary>
    public class OutputFormat
    {
        #region Fields
        /// <summary>
        /// Each value must fit in 0–255, since ToPackedInt keeps only one byte per part.
        /// </summary>
        private readonly int decimalPlaces, fieldWidth;
        private readonly FormatType formatType;
        #endregion

        /// <summary>
        /// Creates a new instance of OutputFormat
        /// </summary>
        /// <param name="formatType">The format type</param>
        /// <param name="fieldWidth">The field width</param>
        /// <param name="decimalPlaces">The decimal places</param>
        public OutputFormat(FormatType formatType, int fieldWidth, int decimalPlaces = 0)
        {
            this.decimalPlaces = decimalPlaces;
            this.fieldWidth = fieldWidth;
            this.formatType = formatType;
        }

        /// <summary>
        /// Creates a new instance of OutputFormat
        /// </summary>
        /// <param name="value">The value containing format information</param>
        internal OutputFormat(int value)
        {
            // The byte order follows the machine's endianness. On little-endian, 0x00050802 gives
            // decimal places 2, width 8 and format type byte 5.
            byte[] bytes = BitConverter.GetBytes(value);
            this.decimalPlaces = bytes[0];
            this.fieldWidth = bytes[1];
            // The fourth byte is ignored here and written as 0 by ToPackedInt.
            this.formatType = (FormatType)bytes[2];
        }

        #region Properties

        /// <summary>
        /// The amount of decimal places (if applicable)
        /// </summary>
        public int DecimalPlaces { get { return this.decimalPlaces; } }

        /// <summary>
        /// The width of the field in number of characters
        /// </summary>
        public int FieldWidth { get { return this.fieldWidth; } }

        /// <summary>
        /// The format type
        /// </summary>
        public FormatType FormatType { get { return this.formatType; } }
        #endregion

        /// <summary>
        /// Converts this instance to an int
        /// </summary>
        /// <returns>The int</returns>
        internal int ToPackedInt()
        {
            // This is the inverse of the int constructor. A width above 255 keeps only its low
            // byte, so 300 comes back as 44.
            return BitConverter.ToInt32(new byte[] { (byte)this.DecimalPlaces, (byte)this.FieldWidth, (byte)this.FormatType, 0 }, 0);
        }
    }
}
