#nullable enable
using System;
using System.Windows;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// Interaction logic for FileActionDialog.xaml
    /// </summary>
    internal sealed partial class FileActionDialog
    : DialogWindow
    {
        private string FileName = string.Empty;

        public FileActionDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the file path of the file the dialog acts on.
        /// </summary>
        /// <returns>The file path.</returns>
        public string GetFilePath()
        {
            return FileName;
        }

        /// <summary>
        /// Sets the file path of the file the dialog acts on. This must be called
        /// right after construction.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        public void SetFilePath(string filePath)
        {
            FileName = filePath;
        }

        private void dje_qR3CREX2SBE6FVGKUKHBVXK2V6JSYTPVYZJXH72VMGT9AUTLP9QGA_ejd(object sender, RoutedEventArgs e)
        {
            // The dialog closes only when the launch succeeds; on failure the error is reported
            // and the dialog stays open so another action can be tried.
            try
            {
                FileSystemUtil.Launch(GetFilePath(), null);
                Close();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        private void dje_qWYEMZPM89MU83Y8YTW56F38C7JTXHUVYBDAB4MYETL5DYUFLPUMQ_ejd(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the file in its folder; on failure the dialog stays open as with the
                // launch action above.
                FileSystemUtil.ExploreFile(GetFilePath());
                Close();
            }
            catch (Exception ex)
            {
                ReportError(ex, null);
            }
        }

        public static void OpenFor(string filePath)
        {
            var d = new FileActionDialog();
            // The path is set before ShowDialog because that call blocks until the dialog closes.
            d.SetFilePath(filePath);
            d.ShowDialog();
        }
    }
}
