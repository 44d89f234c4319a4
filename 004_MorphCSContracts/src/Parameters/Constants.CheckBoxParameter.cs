namespace Morph.CSContracts
{
    public static partial class Constants
    {
        /// <summary>
        /// The values a check box parameter holds for checked and unchecked, one pair per value type. They are
        /// matched against upper-cased input, so those that are words of their own are upper case.
        /// </summary>
        public const string CheckBoxParameter_True_OnText = "Enabled";
        public const string CheckBoxParameter_False_OnText = "Disabled";
        public const string CheckBoxParameter_True_OnNumber = "1";
        public const string CheckBoxParameter_False_OnNumber = "0";
        public const string CheckBoxParameter_True_OnBoolean = "TRUE";
        public const string CheckBoxParameter_False_OnBoolean = "FALSE";
    }
}
