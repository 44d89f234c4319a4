/*
 * Saves a catalog item or a computed result to a local file at a path the user picks. The path box
 * starts at the configured working directory, or at My Documents when that setting is null or
 * empty. On save, the computation item is used if it is set; otherwise the catalog item is used. A
 * download that returns a non-empty string closes the panel, shows a completion message and stores
 * the path as the new working directory.
 */
using Morph;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Computations;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class ActionsPanel : UserControl
    {
        CatalogItem _CatalogItem = null;
        ComputationItem _ComputationItem = null;

        public ActionsPanel()
        {
            InitializeComponent();

            var directory = String.IsNullOrEmpty(Morph.Global.Configuration.WorkingDirectory) ? System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : Morph.Global.Configuration.WorkingDirectory;
            SetSavePath(directory);
        }

        #region Setters

        public CatalogItem GetCatalogItem()
        {
            return _CatalogItem;
        }

        public void SetCatalogItem(CatalogItem value)
        {
            _CatalogItem = value;
        }

        public ComputationItem GetComputationItem()
        {
            return _ComputationItem;
        }

        public void SetComputation(ComputationItem value)
        {
            _ComputationItem = value;
        }

        private string GetSavePath()
        {
            return ExportExcelLocationDropBoxFile.GetPathText();
        }

        private void SetSavePath(string value)
        {
            ExportExcelLocationDropBoxFile.SetPathText(value);
        }

        #endregion

        #region Event Handlers

        public event EventHandler Closing;

        protected void OnClosing(EventArgs e)
        {
            Closing?.Invoke(this, e);
        }

        private async void ExportSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // If the path fails validation, the click ends here and nothing is downloaded.
            if (!ExportExcelLocationDropBoxFile.ValidatePath(true, null)) return;

            string r;
            // When both items are set, the computation wins and the catalog item is ignored.
            if (GetComputationItem() != null)
            {
                var result = CatalogOperations.DownloadComputedFileAsync(GetComputationItem(), GetSavePath(), Window.GetWindow(this));
                r = await result;
            }
            else
            {
                var result = CatalogOperations.DownloadStaticFileAsync(GetCatalogItem(), GetSavePath(), Window.GetWindow(this));
                r = await result;
            }
            // A null or empty result skips all three steps, so the panel stays open and the
            // working directory keeps its old value.
            if (!String.IsNullOrEmpty(r))
            {
                // Closing is raised first, then the completion dialog is shown, then the working
                // directory is updated.
                OnClosing(EventArgs.Empty);
                ExportCompleteDialog.ShowExportCompleteDialog(r, LocalizableResources.CommandSaveComplete, LocalizableResources.CommandSaveComplete, null);
                // The next panel built reads this value in its constructor, so it opens at the
                // same path.
                Morph.Global.Configuration.WorkingDirectory = GetSavePath();
            }
        }

        #endregion
    }
}
