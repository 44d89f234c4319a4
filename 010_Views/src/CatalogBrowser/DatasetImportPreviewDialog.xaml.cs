/*
 * Gives access to the editor's state through plain getters and setters and provides three static
 * entry points. Each entry point configures a dialog for one source: a local path, a server path
 * with the server flag set, or a dataset given in memory with a title. Each one shows the dialog
 * modally and returns the committed dataset only when the dialog ends with OK. It also swaps the
 * window between its working and normal display areas while an import or transfer runs.
 */
using System.Windows;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;


namespace CatalogBrowser
{
    internal partial class DatasetEditorDialog
    {
        public Dataset GetResultDataset() => m_Dataset;
        public void SetResultDataset( Dataset dataset ) => m_Dataset = dataset;

        public AnalysisView GetAnalysisView() => m_AnalysisView;
        public void SetAnalysisView( AnalysisView analysisView ) => m_AnalysisView = analysisView;

        public string GetWindowTitle() => m_WindowTitle;
        public void SetWindowTitle( string title ) => m_WindowTitle = title;

        public bool IsCellBarExpanded() => WidgetCellEditBar.IsExpanded;
        /// <summary>
        /// Setting the state also refreshes the layout, because the row height and splitter
        /// visibility depend on it.
        /// </summary>
        public void SetCellBarExpanded( bool b )
        {
            WidgetCellEditBar.IsExpanded = b;
            UpdateControls();
        }

        public string GetFilePath() => m_FilePath;
        public void SetFilePath( string filePath ) => m_FilePath = filePath;

        public bool IsServerSourced() => m_IsServerSourced;
        public void SetServerSourced( bool isServerSourced ) => m_IsServerSourced = isServerSourced;

        public static Dataset EditFile( string filePath, Window owner )
        {
            var dialog = new DatasetEditorDialog();
            dialog.SetFilePath(filePath);
            dialog.Owner = owner;
            DatasetEditorDialog colDialog = dialog;
            // ShowDialog returns a nullable bool, and a null result counts as cancelled here. The
            // dataset is read and then cleared, so the dialog keeps no reference to it after
            // returning.
            if (colDialog.ShowDialog().GetValueOrDefault())
            {
                var tsetReturn = colDialog.GetResultDataset();
                colDialog.SetResultDataset(null);
                return tsetReturn;
            }

            return null;
        }
        
        public static Dataset EditServerFile( string filePath, Window owner )
        {
            var dialog = new DatasetEditorDialog();
            dialog.SetFilePath(filePath);
            dialog.SetServerSourced(true);
            dialog.Owner = owner;
            DatasetEditorDialog colDialog = dialog;
            if (colDialog.ShowDialog().GetValueOrDefault())
            {
                var tsetReturn = colDialog.GetResultDataset();
                colDialog.SetResultDataset(null);
                return tsetReturn;
            }

            return null;
        }


        public static Dataset EditDataset( Dataset dataset, string title, Window owner )
        {
            var dialog = new DatasetEditorDialog();
            dialog.SetWindowTitle( title );
            // The given dataset becomes the editing source; with no file path and no server flag,
            // the dialog treats it as in-memory.
            dialog.SetResultDataset( dataset );
            dialog.Owner = owner;

            DatasetEditorDialog colDialog = dialog;
            if (colDialog.ShowDialog().GetValueOrDefault())
            {
                var tsetReturn = colDialog.GetResultDataset();
                colDialog.SetResultDataset(null);
                return tsetReturn;
            }

            return null;
        }



        private void DisplayOperationInProgress( string message )
        {
            TBStatusMessage.Text = message;

            WpfUtil.SetVisibility( false, DisplayAreaWhenNotWorking );
            WpfUtil.SetVisibility( true, DisplayAreaWhenWorking );

            // A local file operation shows the path indicator; a server operation shows the
            // progress bar instead.
            WpfUtil.SetVisibility( IsLocalFile(), pathIndicator );
            WpfUtil.SetVisibility( !IsLocalFile(), SIOperationInProgress );
        }

        private void DisplayOperationComplete()
        {
            WpfUtil.SetVisibility(true, DisplayAreaWhenNotWorking);
            WpfUtil.SetVisibility(false, DisplayAreaWhenWorking);
        }

    }
}
