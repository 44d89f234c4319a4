namespace Morph.DataDrivers
{
    /// <summary>
    /// Messages of the argument checks in the drivers' dictionary helpers. Error_DictionaryContainsKey
    /// is followed by the key.
    /// </summary>
    internal static class DataDriversConstants
    {
        public const string Argument_DictIsNull = "The dictionary is null.";
        public const string Argument_KeyCannotBeNullOrBlank = "The key cannot be null or blank.";
        public const string Error_DictionaryContainsKey = "The dictionary already contains the key: ";
        public const string Error_ValueCannotBeNullOrBlank = "The value cannot be null or blank.";
    }
}
