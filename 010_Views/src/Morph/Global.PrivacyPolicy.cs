namespace Morph
{
    internal static partial class Global
    {
        /// <summary>
        /// Opens the privacy policy that the privacy policy dialog's link shows: no page of its own is named, so the
        /// user guide (as OpenParameterTutorials).
        /// </summary>
        public static void OpenPrivacyPolicy()
        {
            OpenHelp();
        }
    }
}
