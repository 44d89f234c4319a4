namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// Opens the tutorials on parameters that the parameters dialog's tutorial link shows: no page of its own is
        /// named, so the user guide (as OpenDescribeExpressionsHelpPage).
        /// </summary>
        public static void OpenParameterTutorials()
        {
            OpenHelp();
        }
    }
}
