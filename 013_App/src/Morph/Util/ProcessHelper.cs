/*
 * Opens a file or URL through the shell. Null or empty input is ignored, and any failure shows an
 * error message box instead of throwing.
 */
using System;
using System.Diagnostics;

namespace Morph.Util
{
    internal static class ProcessHelper
    {
        public static void Start(string fileNameOrUrl)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileNameOrUrl))
                    Process.Start(fileNameOrUrl);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ErrorMessageBox("An error has occured:\r\n" + ex.Message + "\r\nPlease contact support.");
            }
        }
    }
}
