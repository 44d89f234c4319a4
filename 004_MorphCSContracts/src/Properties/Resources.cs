using System.Reflection;

namespace Morph.CSContracts.Properties
{
    /// <summary>
    /// The message texts of the contracts library (the errors' formats), looked up by name. Localizer.Localize
    /// turns a name (nameof one of these) into its text.
    /// </summary>
    public static partial class Resources
    {
        public static string Error => "Error: {0}";
        public static string ErrorLocation => "at {0}";
        public static string Canceled => "The operation was canceled.";
        public static string DuplicateColumn => "Duplicate column {0}";
        public static string FileNotFound => "File {0} was not found";
        public static string CorruptFile => "File {0} is corrupt";
        public static string FileSystemError => "File system error with {0}";
        public static string InvalidColumnName => "Invalid column name {0}";
        public static string InvalidFirstColumnValueOnly => "Invalid first value of column {0}";
        public static string InvalidFirstColumnValue => "Invalid first value of column {0} for {1}";
        public static string InvalidParameterValue => "Invalid value of parameter {0}";
        public static string InvalidParameterValue2 => "Invalid value of parameter {0} for {1}";
        public static string InvalidPropertyValueOnly => "Invalid property value";
        public static string InvalidPropertyValue => "Invalid value of {0}";
        public static string InvokingStage => " when calling {0}";
        public static string UsingParametersOverride => " with the parameters {0}";
        public static string InvalidParentError => "A table cannot take its input from ";
        public static string InvalidParentError2 => ", because that table depends on it.";
        public static string EncryptedType => "The encrypted data of type '";
        public static string CannotBeUsedAsRsaKeyStore => "' cannot be used as an RSA key store.";

        /// <summary>
        /// The text of the given name, or null when there is none.
        /// </summary>
        public static string GetString(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            PropertyInfo property = typeof(Resources).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
            return property?.PropertyType == typeof(string) ? (string)property.GetValue(null) : null;
        }
    }
}
