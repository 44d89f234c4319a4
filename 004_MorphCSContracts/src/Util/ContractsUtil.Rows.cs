namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        private static readonly string[] OrdinalWords =
            { "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth", "tenth" };

        /// <summary>
        /// A row number as messages write it after the word "Row" (1 for the first row).
        /// </summary>
        public static string RowNumber(int number)
        {
            return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The row number of a row index (0 for the first row).
        /// </summary>
        public static string RowNumberFromIndex(int index)
        {
            return RowNumber(index + 1);
        }

        /// <summary>
        /// <see cref="RowNumberFromIndex"/> in lower case, as a message that names the row within its sentence
        /// writes it.
        /// </summary>
        public static string RowNumberFromIndexLower(int index)
        {
            return RowNumberFromIndex(index).ToLower();
        }

        /// <summary>
        /// The ordinal of a number (1 for first): a word up to the tenth, then the number with its suffix (11th,
        /// 21st, 22nd, 23rd).
        /// </summary>
        public static string ToOrdinal(int number)
        {
            if (number >= 1 && number <= OrdinalWords.Length)
            {
                return OrdinalWords[number - 1];
            }

            int lastTwo = System.Math.Abs(number) % 100;
            if (lastTwo >= 11 && lastTwo <= 13)
            {
                return number + "th";
            }

            switch (lastTwo % 10)
            {
                case 1: return number + "st";
                case 2: return number + "nd";
                case 3: return number + "rd";
                default: return number + "th";
            }
        }
    }
}
