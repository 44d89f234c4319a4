using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// How names and values of the project model are written in messages and descriptions: a column in square
    /// brackets, a parameter in curly braces, a table or module in double quotes; and lookups of the attributes
    /// that describe model classes.
    /// </summary>
    public static partial class ContractsUtil
    {
        public static string ColumnName(string name)
        {
            return "[" + name + "]";
        }

        public static string ColumnNames(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(ColumnName));
        }

        public static string ParameterName(string name)
        {
            return "{" + name + "}";
        }

        public static string TableName(string name)
        {
            return "\"" + name + "\"";
        }

        public static string ModuleName(string name)
        {
            return "\"" + name + "\"";
        }

        /// <summary>
        /// The count and the item, with "s" added to the item unless the count is 1: 1 column, 3 columns.
        /// </summary>
        public static string QuantityString(this int count, string item)
        {
            return count + " " + item + (count == 1 ? string.Empty : "s");
        }

        /// <summary>
        /// QuantityString for a count shown in a small space: above max, the count reads max+ (99+ warnings).
        /// </summary>
        public static string QuantityWithPlus(int count, int max, string item)
        {
            return count > max ? max + "+ " + item + "s" : QuantityString(count, item);
        }

        /// <summary>
        /// The verb that goes with a count, as in the messages that follow QuantityString: "is" for 1, "are" otherwise.
        /// </summary>
        public static string IsAreString(this int count)
        {
            return count == 1 ? "is" : "are";
        }

        /// <summary>
        /// The verb that goes with one thing or with several: "are" when plural, "is" otherwise.
        /// </summary>
        public static string IsAreString(bool plural)
        {
            return plural ? "are" : "is";
        }

        /// <summary>
        /// A constant as written in a description: a number or a boolean as it is, any other text (a string or a
        /// date) in double quotes.
        /// </summary>
        public static string FormatValue(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _)
                || bool.TryParse(value, out _))
            {
                return value;
            }

            return "\"" + value + "\"";
        }

        public static string BoolToYesNo(bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// The name, marked as missing when it is.
        /// </summary>
        public static string FormatAsMissing(string name, bool isMissing)
        {
            return isMissing ? name + " (missing)" : name;
        }

        /// <summary>
        /// True for a number that is a valid OLE Automation date, which dates are stored as (days from 1899-12-30):
        /// from 0001-01-01 to 9999-12-31.
        /// </summary>
        public static bool IsOADate(decimal number)
        {
            return number >= -657435m && number < 2958466m;
        }

        /// <summary>
        /// The name a model class is shown under: its DisplayName attribute, else the class name.
        /// </summary>
        public static string GetDisplayName(Type type)
        {
            DisplayNameAttribute attribute = type.GetCustomAttribute<DisplayNameAttribute>(false);
            return attribute != null ? attribute.DisplayName : type.Name;
        }

        /// <summary>
        /// The DataConnectorClass attribute of a data connector class; a class without one gives its class name, no
        /// data source type, and editable.
        /// </summary>
        public static DataConnectorClassAttribute GetDataConnectorClass(Type type)
        {
            return type.GetCustomAttribute<DataConnectorClassAttribute>(true) ?? new DataConnectorClassAttribute(type.Name, string.Empty);
        }

        /// <summary>
        /// The full path of a path given relative to the folder of the project file (or to the current folder when
        /// there is no project file). Throws for an invalid path.
        /// </summary>
        public static string GetFullPath(this string path, string projectFilePath)
        {
            if (Path.IsPathRooted(path))
            {
                return Path.GetFullPath(path);
            }

            string folder = string.IsNullOrEmpty(projectFilePath) ? null : Path.GetDirectoryName(projectFilePath);
            return string.IsNullOrEmpty(folder) ? Path.GetFullPath(path) : Path.GetFullPath(Path.Combine(folder, path));
        }

        /// <summary>
        /// As GetFullPath, but an invalid or empty path is returned as it is.
        /// </summary>
        public static string SafeGetFullPath(string path, string projectFilePath)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            try
            {
                return GetFullPath(path, projectFilePath);
            }
            catch (Exception)
            {
                return path;
            }
        }
    }
}
