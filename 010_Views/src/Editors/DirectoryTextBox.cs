using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Input;
using Morph.FileBrowser;
namespace Editors
{
    /// <summary>
    /// Presents a browser in which the user can select a directory on a remote server, or create a new one.
    /// </summary>
    internal sealed class DirectoryTextBox : NameTextBox
    {
        /// <summary>
        /// Kept in step with Text by SetDirectory; null until a directory is chosen or set.
        /// </summary>
        private Morph.CSContracts.Catalog.CatalogDirectory directory;
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryTextBox"/> class.
        /// </summary>
        public DirectoryTextBox()
        {
            this.SetHasButton(true);
            // BrowseForDirectory fits the Func<string, string> callback: it takes the current text
            // and returns the selected path, or null when nothing was chosen.
            this.SetButton(ImageResources.GetImage("Dialog_DirectoryPath_Title"), "Dialog_DirectoryPath_Tooltip", new Func<string, string>(this.BrowseForDirectory));

            // Read-only, so the text changes only through the browser, TryResolve or SetDirectory.
            this.IsReadOnly = true;
        }

        /// <summary>
        /// Presents the browser for this object.
        /// </summary>
        private string BrowseForDirectory(string defaultDirectory)
        {
            System.Tuple<string, object> result = ShowDirectoryDialog(defaultDirectory, Window.GetWindow(this));
            // Both the path and the directory object must be present; a cancelled browse or a
            // browser exception returns null and keeps the cached directory.
            if (result != null && result.Item1 != null && result.Item2 != null)
            {
                // If Item2 is not a CatalogDirectory, 'as' yields null and SetDirectory clears the
                // selection and the text.
                SetDirectory(result.Item2 as Morph.CSContracts.Catalog.CatalogDirectory);
                return result.Item1;
            }
            return null;
        }
        /// <summary>
        /// Presents the browser for this object, caches the selected directory and sets the text to its path.
        /// </summary>
        public bool TryResolve()
        {
            var path = BrowseForDirectory(this.Text);

            if (path != null)
            {
                // Overwrites the text SetDirectory just set with the path the browser returned.
                this.Text = path;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the directory selected on the server via a file browser, or null if no selection has been made.
        /// </summary>
        public Morph.CSContracts.Catalog.CatalogDirectory GetDirectory()
        {
            return this.directory;
        }
        /// <summary>
        /// Sets the directory selected on the server via a file browser.
        /// </summary>
        public void SetDirectory(Morph.CSContracts.Catalog.CatalogDirectory directory)
        {
            this.directory = directory;
            // Example: a FullPath of /reports/daily/ is shown as /reports/daily; a null directory
            // clears the text.
            this.Text = this.directory == null ? string.Empty : StringUtil.RemoveIfEndsWith(this.directory.FullPath, "/");
        }
        /// <summary>
        /// Gets the Id of the CatalogDirectory selected, or null if no selection has been made.
        /// </summary>
        public System.Nullable<System.Guid> GetDirectoryId()
        {
            return this.directory?.Id;
        }
        /// <summary>
        /// Presents the directory browser; if the user selects/creates a directory, returns <see cref="T:Morph.CSContracts.Catalog.CatalogDirectory" /> and the directory path.
        /// </summary>
        /// <param name="defaultDirectory">The default directory for the browser (can be empty or null).</param>
        /// <param name="owner">The window that owns the dialog, or null if this has no owner.</param>
        /// <returns>Null if the browser had an exception; otherwise, the tuple contains the item path and a CatalogDirectory object.</returns>
        public static System.Tuple<string, object> ShowDirectoryDialog(string defaultDirectory, System.Windows.Window owner)
        {
            try
            {
                // The wait cursor is reset on both the success path and the exception path.
                Mouse.OverrideCursor = Cursors.Wait;

                object selectedDirectory;
                var path = FileBrowserDialog.ShowDialog(new FileBrowserView(false, owner), out selectedDirectory, defaultDirectory, "DirectoryBrowser_DialogPrompt", "DirectoryBrowser_DialogPrompt", null, false, false, true, string.Empty, "Dialog_DirectoryPath_Title", "DirectoryBrowser_AdditionalOption", owner);

                Mouse.OverrideCursor = null;
                return new System.Tuple<string, object>(path, selectedDirectory);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Errors are reported here, so callers only see a null result.
                DialogHelper.ShowException(ex, "FileBrowser_NavigationUnknown", owner);
                return null;
            }
        }
    }
}
