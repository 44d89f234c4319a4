/*
 * Describes one entry of the format table: its category, its type name, a sample input value and
 * how that value is displayed. The constants give the category names that the table uses, so
 * entries can be grouped or matched by category.
 */
using System;

namespace Morph.CSContracts.Actions
{
    public class TenTenDataFormatInfo
    {
        #region Constants

        public const string CategoryText = "Text";
        public const string CategoryNumber = "Number";
        public const string CategoryDate = "Date";
        public const string CategoryMonth = "Month";
        public const string CategoryQuarter = "Quarter";
        public const string CategoryTime = "Time";
        public const string CategoryDateTime = "Date+Time";

        #endregion
        #region Private Fields

        private string _category = string.Empty;
        private string _type = string.Empty;
        private string _exampleValue = string.Empty;
        private string _displayedValue = string.Empty;

        #endregion
        #region Constructors

        public TenTenDataFormatInfo()
        {
        }

        /// <summary>
        /// Assigns all four texts at once; the parameterless constructor leaves each as an empty
        /// string instead.
        /// </summary>
        public TenTenDataFormatInfo(string category, string type, string exampleValue, string displayedValue)
        {
            Category = category;
            Type = type;
            ExampleValue = exampleValue;
            DisplayedValue = displayedValue;
        }
                
        #endregion
        #region Public Properties
        
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string ExampleValue
        {
            get { return _exampleValue; }
            set { _exampleValue = value; }
        }

        public string DisplayedValue
        {
            get { return _displayedValue; }
            set { _displayedValue = value; }
        }

        #endregion
        #region Overrides

        /// <summary>
        /// The text form is the type alone, so an entry of type ISO shows as ISO.
        /// </summary>
        public override string ToString()
        {
            return Type;
        }

        #endregion
    }
}
