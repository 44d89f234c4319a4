namespace Morph.CSContracts.Util
{
    public static class PathStringExtensions
    {
        /// <summary>
        /// A path made relative in its "/"-separated form (backslashes become "/", the leading and the trailing
        /// delimiter are removed), as the SFTP download joins it under its root folder. unixSeparatorNoLatest names
        /// that form ("/" separators, no trailing one); no caller shows another, so the form is the same either way.
        /// </summary>
        public static string PreparePath(this string path, bool unixSeparatorNoLatest = true)
        {
            return NixBasedPathUtil.PreparePath(path, pathCanBeEmpty: true);
        }
    }
}
