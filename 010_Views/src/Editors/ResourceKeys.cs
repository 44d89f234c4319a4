namespace Editors
{
    /// <summary>
    /// Texts of the editors' password prompt and condition group checks (the resource set holds no entry for them; each text is read off its
    /// name).
    /// </summary>
    internal static class ResourceKeys
    {
        /// <summary>The prompt when a current password is asked for first.</summary>
        public static string PasswordCitePW => "Enter the current password and the new password";

        public static string PasswordCiteNoPW => "Enter the password";

        /// <summary>Added to the prompt when the new password is to be typed twice.</summary>
        public static string PasswordAndPattern => " and repeat it";

        public static string PasswordPasswordDoesNotMatchHash => "The current password is not correct.";

        public static string PasswordEqualPasswords => "The two passwords are not equal.";

        /// <summary>Shown when fewer than two conditions are checked for a group.</summary>
        public static string RuleSelectMoreThan => "Select more than one condition.";

        /// <summary>Shown when every condition is checked; {0} is the group type.</summary>
        public static string RuleNotAllFor => "Not all the conditions can be selected for {0}.";
    }
}
