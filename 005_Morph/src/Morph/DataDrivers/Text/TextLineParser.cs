namespace Morph.DataDrivers.Text
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Morph.CSContracts;

    /// <summary>
    /// CSV parser.  Not 100% accurate, especially with newlines embedded within surrounding quotes except
    /// in the simplest of cases.
    /// </summary>
    public class TextLineParser
    {
        /// <summary>
        /// Value separator, which might be string of multiple chars, e.g. \t\n\r.
        /// </summary>
        private char[] separator;

        /// <summary>
        /// The character to use as decimal separator.
        /// </summary>
        private char decimalSeparator;

        /// <summary>
        /// Error message, set if we have an error.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// The values parsed so far.
        /// </summary>
        private List<string> values;

        /// <summary>
        /// Culture info for parsing numerical values.
        /// </summary>
        public CultureInfo Culture;
        
        /// <summary>
        /// This StringBuilder holds the value currently being parsed.
        /// </summary>
        private StringBuilder sb = new StringBuilder(TextImportDriver.MaxValueLength);

        /// <summary>
        /// Initializes a new instance of the <see cref="TextLineParser" /> class.
        /// </summary>
        /// <param name="separator">Column separator string, and possibly empty.</param>
        /// <param name="decimalSeparator">Nominates the decimal separator, default value is '.'.</param>
        public TextLineParser(char[] separator, char decimalSeparator = '.')
        {
            // The separator array is used as is; an empty array makes each whole line a single
            // value.
            this.Separator = separator;
            this.DecimalSeparator = decimalSeparator;
            // Culture is derived from the decimal separator so numeric cells parse with that
            // character.
            this.Culture = DataDriversUtil.CreateCultureInfo(decimalSeparator);
            this.Values = new List<string>();
        }

        /// <summary>
        /// Gets or sets the value separator, which might be string of multiple chars, e.g. \t\n\r.
        /// </summary>
        private char[] Separator
        {
            get { return this.separator; }
            set { this.separator = value; }
        }

        /// <summary>
        /// Gets the character to use as decimal separator.
        /// </summary>
        public char DecimalSeparator
        {
            get { return this.decimalSeparator; }

            private set { this.decimalSeparator = value; }
        }

        /// <summary>
        /// Gets the error details, when parsing a line.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            private set { this.errorMessage = value; }
        }

        /// <summary>
        /// Gets the values parsed so far.
        /// </summary>
        public List<string> Values
        {
            get { return this.values; }
            private set { this.values = value; }
        }

        /// <summary>
        /// Parses the specified delimited text line.
        /// </summary>
        /// 
        /// 
        /// <param name="line">Actual text of the line.</param>
        public void ParseLine(string line)
        {
            // State is reset on every call, so Values and ErrorMessage describe only the most
            // recent line.
            this.ErrorMessage = string.Empty;
            this.Values.Clear();
            sb.Clear();          

            // If we have nothing to parse, tough luck, no values from this one.
            if (string.IsNullOrEmpty(line))
            {
                // An empty line yields zero values, not one empty value.
                return;
            }

            // If there is no separator, simply grab the whole line for this column.
            if (this.Separator.Length == 0)
            {
                sb.Append(line);
                this.GrabValue(false);
                return;
            }

            // Is the quote character itself the separator?
            bool isWrapped = this.Separator.Length >= 1 && this.Separator[0] == '\"';

            // If the separator is a space, spaces outside the wrapped area are not eaten.
            bool wantsToPreserveSpaces = this.Separator.Length >= 1 && this.Separator[0] == ' ';

            bool isInside = false;
            bool aboutToExit = false;        
            bool aboutToAddQuote = false;
            bool isFirstCharOutside = true;
            bool startEatingSpaces = false;

            int spaceCounter = 0;
            int charPos = 0;
            do
            {
                // The loop runs at least once, which is safe because empty lines returned above.
                char currentChar = line[charPos];

                // Handle the wrapping quote...
                if (currentChar == '\"' && !isWrapped)
                {
                    // If this is the first time inside the quoted value...
                    if (isFirstCharOutside && !isInside)
                    {
                        // Opening quote counts only at the start of a value, ignoring leading
                        // spaces; a quote later in an unquoted value is kept literally.
                        isInside = true;
                        aboutToExit = false;
                        aboutToAddQuote = false;
                    }

                    // If the our we are inside the quoted value and we have never exited the quote...
                    else if (isInside)
                    {
                        // Strip two quotes (""...""), to make it one (")...(").
                        if (aboutToExit)
                        {
                            // A second quote right after a closing one is an escaped quote, so
                            // "a""b" yields a"b.
                            this.sb.Append('\"');
                            aboutToExit = false;
                            aboutToAddQuote = false;
                        }

                        // If we are exiting the quote...
                        else
                        {
                            if (spaceCounter > 0)
                            {
                                this.SkipSpaces(spaceCounter); 
                                spaceCounter = 0;
                            }

                            // A closing quote is provisional: the next character decides whether
                            // it was an escape or the real end of the value.
                            aboutToExit = true;
                            aboutToAddQuote = true;
                        }
                    }

                    // If we are outside the quotes and never were inside...
                    else
                    {
                        if (spaceCounter > 0)
                        {
                            this.SkipSpaces(spaceCounter); 
                            spaceCounter = 0;
                        }

                        this.sb.Append(currentChar);
                        isInside = false;
                    }

                    isFirstCharOutside = false;
                    startEatingSpaces = false;
                    charPos++;
                }

                // Handle the normal spaces when they are outside the wrapped text and we're not told to
                // preserve them.
                else if (currentChar == ' ' && !wantsToPreserveSpaces)
                {
                    // If we are inside, take the character...
                    if (isInside)
                    {
                        this.sb.Append(currentChar);
                        isFirstCharOutside = false;
                    }

                    // If we are outside, let's keep count of how many spaces we have skipped, to 
                    // include them when we have guilty characters...
                    else if (!isFirstCharOutside)
                    {
                        // Spaces after the value starts are held back and only kept if more
                        // content follows, so trailing spaces before a separator are dropped.
                        spaceCounter++;
                    }

                    aboutToExit = false;
                    startEatingSpaces = false;
                    charPos++;
                }

                // Check for the separator, starting with its first character.
                else if (currentChar == this.Separator[0] && !startEatingSpaces)
                {
                    // Check if it's a complete match.  We do this by matching to see if the 
                    // incoming string is longer than the separator.
                    bool found = true;
                    // Multi-character separators must match in full; a partial match near the line
                    // end does not count.
                    for (int i = 1; i <= this.Separator.Length - 1; i++)
                    {
                        if (charPos + i > line.Length - 1)
                        {
                            found = false;
                            break;
                        }

                        if (line[charPos + i] != this.Separator[i])
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        // If we are currently outside the quote mark, the separator ends a value,
                        // as does hitting it inside an inner quote as well.
                        if (!isInside || aboutToAddQuote)
                        {
                            // A separator ends the value when outside quotes or straight after a
                            // closing quote.
                            this.GrabValue(false);

                            // If this line is hosing up the parser that would mean trouble for further actions, bail out.
                            if (!string.IsNullOrEmpty(this.ErrorMessage))
                            {
                                // Parsing stops at the first truncated value, so the line yields
                                // fewer values than it holds.
                                break;
                            }

                            isInside = false;
                            isFirstCharOutside = true;
                            aboutToExit = false;
                            aboutToAddQuote = false;
                            spaceCounter = 0;
                        }

                        // If we are inside the quote, we just append the character to the value and continue.
                        else
                        {
                            if (spaceCounter > 0)
                            {
                                this.SkipSpaces(spaceCounter); 
                                spaceCounter = 0;
                            }

                            this.sb.Append(this.Separator);
                            isFirstCharOutside = false;                           
                        }

                        aboutToExit = false;
                        charPos += this.Separator.Length;
                        startEatingSpaces = false;
                    }
                    else
                    {
                        // On a partial separator match the same character is read again and, with
                        // this flag set, taken as ordinary text.
                        startEatingSpaces = true;
                    }
                }

                // We have a plain Jane character..
                else
                {
                    if (spaceCounter > 0)
                    {
                        this.SkipSpaces(spaceCounter); 
                        spaceCounter = 0;
                    }

                    this.sb.Append(currentChar);
                    isFirstCharOutside = false;
                    aboutToExit = false;
                    aboutToAddQuote = false;
                    charPos++;
                    startEatingSpaces = false;
                }
            }
            while (charPos <= line.Length - 1);

            // The line ends, so we have the last value...
            this.GrabValue(true);
        }

        /// <summary>
        /// Finalizes the current value, with a specific test for excessively large values.
        /// </summary>
        /// 
        /// <param name="isEnd">If true, then this value is the last value in the line.</param>
        private void GrabValue(bool isEnd)
        {
            // Truncate values that are too big
            if (this.sb.Length > TextImportDriver.MaxValueLength)
            {
                // Values over MaxValueLength are cut to that many characters and the line is
                // flagged with an error.
                this.sb.Remove(TextImportDriver.MaxValueLength, this.sb.Length - TextImportDriver.MaxValueLength);
                this.ErrorMessage = "Value length exceeded maximum of 32K, and was truncated to first 32K.";
            }
            
            // Add the finished builder value to the list, and clear the builder.
            this.Values.Add(this.sb.ToString());
            this.sb.Clear();
        }

        /// <summary>
        /// Appends to the current value the spaces that were held back.
        /// </summary>
        /// <param name="spaceCounter">The number of spaces to preserve.</param>
        private void SkipSpaces(int spaceCounter)
        {
            for (int i = 0; i <= spaceCounter - 1; i++)
            {
                this.sb.Append(' ');
            }
        }
    }
}
