/*
 * Describes one predefined 10-10 format with four strings: the category it belongs to, its type
 * string, a sample value and the text shown for that sample. The static TenTenDataInfo table is
 * built from these objects, and the category constants supply the category names for that table.
 * ToString returns Type, so formatting an instance as text gives its type string.
 */
using System;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// The definition of a predefined 10-10 data type 
    /// </summary>
    public class TenTenDataFormatInfo
    {
        private string _category = string.Empty;
        private string _type = string.Empty;
        private string _exampleValue = string.Empty;
        private string _displayedValue = string.Empty;

        /// <summary>
        /// These seven names are the values used as Category in the predefined format table.
        /// </summary>
        public const string CategoryText = "Text";
        public const string CategoryNumber = "Number";
        public const string CategoryDate = "Date";
        public const string CategoryMonth = "Month";
        public const string CategoryQuarter = "Quarter";
        public const string CategoryTime = "Time";
        public const string CategoryDateTime = "Date+Time";

        /// <summary>
        /// Constructor.
        /// </summary>
        public TenTenDataFormatInfo()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TenTenDataFormatInfo(string category, string type, string exampleValue, string displayedValue)
        {
            // The values are stored as given through the setters, with no checks, so null is
            // accepted for any of them.
            Category = category;
            Type = type;
            ExampleValue = exampleValue;
            DisplayedValue = displayedValue;
        }


        /// <summary>
        /// Category property.
        /// </summary>
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Type property.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Example value property.
        /// </summary>
        public string ExampleValue
        {
            get { return _exampleValue; }
            set { _exampleValue = value; }
        }

        /// <summary>
        /// Displayed value property.
        /// </summary>
        public string DisplayedValue
        {
            get { return _displayedValue; }
            set { _displayedValue = value; }
        }

        /// <summary>
        /// Returns null if Type was set to null.
        /// </summary>
        public override string ToString()
        {
            return Type;
        }
    }
}
