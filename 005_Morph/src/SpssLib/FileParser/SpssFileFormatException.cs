using System;

namespace SpssLib.FileParser
{
    /// <summary>
    /// Exception thrown when incompliancy of spss files is detected
    /// </summary>
    [System.Serializable]
    public class SpssFileFormatException : Exception
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of SpssFileFormatException
        /// </summary>
        public SpssFileFormatException()
        {
        }

        /// <summary>
        /// Creates a new instance of SpssFileFormatException
        /// </summary>
        /// <param name="message">The message</param>
        public SpssFileFormatException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of SpssFileFormatException
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="dictionaryIndex">The dictionary index</param>
        public SpssFileFormatException(string message, int dictionaryIndex)
            : base(message + ". DictionaryIndex: " + dictionaryIndex)
        {
            // The message already carries the index, so this property is only for callers that
            // need it as a number; the other constructors leave it at 0.
            this.DictionaryIndex = dictionaryIndex;
        }

        #endregion

        /// <summary>
        /// The SPSS dictionary index (if applicable)
        /// </summary>
        public int DictionaryIndex { get; set; }
    }
}
