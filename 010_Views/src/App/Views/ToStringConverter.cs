/*
 * Turns any bound value into its ToString text, with null becoming an empty string. Going back,
 * null or blank text gives null; otherwise the text is first matched against enum descriptions
 * through EnumUtil, then parsed as an enum member name with Enum.Parse, which throws
 * ArgumentException when nothing matches.
 */
namespace App.Views {
    using System;
    using System.Windows.Data;
    using Morph.CSContracts.Util;
    
    
    /// <summary>
    /// DescriptiveEnumConverter
    /// </summary>
    internal sealed class ToStringConverter : IValueConverter {
        
        public ToStringConverter() {
        }
        
        public object ConvertToText(object from) {
            if ((from != null)) {
                return from.ToString();
            }
            else {
                return string.Empty;
            }
        }
        
        public object Convert(object from, System.Type __gen1, object __gen2, System.Globalization.CultureInfo __gen3) {
            return this.ConvertToText(from);
        }
        
        public object ConvertBack(object from, System.Type toType, object __gen1, System.Globalization.CultureInfo __gen2) {
            if ((from == null)) {
                return null;
            }
            string fromString = from.ToString();
            // Whitespace-only input such as "  " counts as empty and returns null rather than
            // reaching Enum.Parse.
            if ((fromString.Trim() == string.Empty)) {
                return null;
            }
            object convertedEnum = EnumUtil.GetEnumFromDescription(fromString, toType);
            if ((convertedEnum != null)) {
                return convertedEnum;
            }
            else {
                return Enum.Parse(toType, fromString);
            }
        }
    }
}
