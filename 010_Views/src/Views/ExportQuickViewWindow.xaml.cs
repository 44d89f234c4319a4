/*
 * Exports a dataset in the file format picked in formatSelector and then lets the user open the
 * file or show it in the file explorer. Callers set the dataset, analysis view, export name and
 * directory, then call UpdateOutputState. It clears the last path, sends the selected format to
 * one of five export methods and shows either the empty panel or the export panel depending on
 * whether a file was written. Each export method shows a save dialog seeded with a
 * file-system-safe export name and runs the matching driver synchronously under a wait cursor. The
 * Open and Explore buttons act on the stored path and raise Completed only when the call does not
 * throw.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Excel.Export;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Qvd;
using Morph.DataDrivers.Tableau;
using Morph.DataDrivers.Text;
using Morph.FSContracts;
using Morph.SendSave;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for ExportQuickViewWindow.xaml
    /// </summary>
    internal sealed partial class ExportQuickViewWindow
    {
        /// <summary>
        /// Raised only by the Open and Explore handlers, after their file action returns without
        /// throwing.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// When null, or when it has no fields, UpdateOutputState shows no dialog and reports
        /// failure.
        /// </summary>
        private IDataset _dataset;
        /// <summary>
        /// Used only by the Dataset export; a null value is replaced there by a new AnalysisView.
        /// </summary>
        private AnalysisView _analysisView;
        /// <summary>
        /// Path of the file written by the latest UpdateOutputState; empty means nothing was
        /// exported and nothing is there to open.
        /// </summary>
        private string _exportPath = string.Empty;
        private string _exportDirectory = string.Empty;
        /// <summary>
        /// Base of the suggested file name in every save dialog; the Qvd driver also receives it
        /// directly.
        /// </summary>
        private string _fileName = string.Empty;

        public ExportQuickViewWindow()
        {
            InitializeComponent();
            this.formatSelector.SetEnumOptionsExcept<SaveFileFormat>(null);
        }

        public IDataset GetDataset()
        {
            return this._dataset;
        }

        public void SetDataset(IDataset value)
        {
            this._dataset = value;
        }

        public AnalysisView GetAnalysisView()
        {
            return this._analysisView;
        }

        public void SetAnalysisView(AnalysisView value)
        {
            this._analysisView = value;
        }

        public string GetExportName()
        {
            return this._fileName;
        }

        public void SetExportName(string value)
        {
            this._fileName = value;
        }

        public string GetExportDirectory()
        {
            return this._exportDirectory;
        }

        public void SetExportDirectory(string value)
        {
            this._exportDirectory = value;
        }

        private void OpenButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Morph.CSContracts.Util.FileSystemUtil.Launch(this._exportPath, null);
                // Reached only if Launch did not throw, so Completed means the file was actually
                // handed off.
                this.RaiseCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Failures go to the global handler instead of propagating; Completed is not
                // raised and the window stays as it is.
                Morph.Global.HandleException(ex, null, null);
            }
        }

        private void ExploreButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Morph.CSContracts.Util.FileSystemUtil.ExploreFile(this._exportPath);
                // Reached only if ExploreFile did not throw.
                this.RaiseCompleted(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Morph.Global.HandleException(ex, null, null);
            }
        }

        public bool UpdateOutputState()
        {
            // Cleared first so a cancelled or failing export cannot leave an earlier file
            // reachable through Open or Explore.
            this._exportPath = string.Empty;
            // A dataset with zero fields counts as nothing to export, and no save dialog appears.
            if (this.GetDataset() != null && ArrayHelpers.HasElements<IField>(this.GetDataset().Fields))
            {
                // Any format value not listed below leaves the path empty, which shows the empty
                // panel.
                switch (this.GetSaveFileFormat())
                {
                    case SaveFileFormat.Text:
                        this._exportPath = DelimitedText();
                        break;
                    case SaveFileFormat.Excel:
                        this._exportPath = Excel();
                        break;
                    case SaveFileFormat.Dset:
                        this._exportPath = Dataset();
                        break;
                    case SaveFileFormat.Hyper:
                        this._exportPath = Tableau();
                        break;
                    case SaveFileFormat.Qvd:
                        this._exportPath = Qvd();
                        break;
                }
            }

            // A cancelled save dialog returns an empty string, so cancelling yields false here
            // just as a missing dataset does.
            var success = !string.IsNullOrEmpty(this._exportPath);

            // The two panels are set to opposite visibilities, so exactly one of them shows.
            WpfUtil.SetVisibility(!success, this.emptyPanel);
            WpfUtil.SetVisibility(success, this.exportPanel);
            return success;
        }

        private SaveFileFormat GetSaveFileFormat()
        {
            // The selector index is cast straight to the enum, so the selector's option order must
            // match the enum's numeric values.
            return (SaveFileFormat) this.formatSelector.SelectedIndex;
        }

        private void SetSaveFileFormat(SaveFileFormat value)
        {
            this.formatSelector.SelectedIndex = (int) value;
        }

        private string DelimitedText()
        {
            var fileName = string.Empty;
            try
            {
                // The suggested file name is the export name passed through
                // SanitizeNameForFileSystem with a resource string appended to it.
                var sFileName = FileDialogService.ShowSaveFile(
                    Localizer.Localize("Save Delimited Text File"), 
                    ResourceStrings.ResolveString(548407310),
                    ResourceStrings.ResolveString(548407299), 
                    ContractsUtil.SanitizeNameForFileSystem(this.GetExportName(), ResourceStrings.ResolveString(548407310)) +
                    ResourceStrings.ResolveString(548407310), 
                    true,
                    Window.GetWindow(this));
                // Cancelling returns before the cursor is changed; the finally block still runs.
                if (string.IsNullOrEmpty(sFileName))
                {
                    return string.Empty;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // CancellationToken.None means the export cannot be cancelled once started, and it
                // runs on the calling thread.
                DelimitedTextExportDriver.RunQuickExport(sFileName, this.GetDataset().ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                // Set only after the driver returns, so a throwing export never reports a path.
                fileName = sFileName;
            }
            finally
            {
                // Resetting here as well restores the cursor when the driver throws; that
                // exception is not caught and propagates out of UpdateOutputState.
                Mouse.OverrideCursor = null;
            }
            return fileName;
        }

        private string Excel()
        {
            var fileName = string.Empty;
            try
            {
                // Same flow as DelimitedText, using the Excel export driver.
                var sFileName = FileDialogService.ShowSaveFile(
                    Localizer.Localize("Save Excel File"), 
                    ResourceStrings.ResolveString(548409330), 
                    ResourceStrings.ResolveString(548409318),
                    ContractsUtil.SanitizeNameForFileSystem(this.GetExportName(), ResourceStrings.ResolveString(548409330)) + ResourceStrings.ResolveString(548409330),
                    true,
                    Window.GetWindow(this));

                if (string.IsNullOrEmpty(sFileName))
                {
                    return string.Empty;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                ExcelExportDriver.RunQuickExport(sFileName, this.GetDataset().ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                fileName = sFileName;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return fileName;
        }

        private string Tableau()
        {
            var fileName = string.Empty;
            try
            {
                // Same flow as DelimitedText, using the Tableau export driver.
                var sFileName = FileDialogService.ShowSaveFile(Localizer.Localize("Save Tableau File"),
                    ResourceStrings.ResolveString(548606527),
                    ResourceStrings.ResolveString(548409173), ContractsUtil.SanitizeNameForFileSystem(this.GetExportName(), ResourceStrings.ResolveString(548606540)) + ResourceStrings.ResolveString(548606540),
                    true,
                    Window.GetWindow(this));

                if (string.IsNullOrEmpty(sFileName))
                {
                    return string.Empty;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                TableauExportDriver.RunQuickExport(sFileName, this.GetDataset().ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                fileName = sFileName;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return fileName;
        }

        private string Qvd()
        {
            var fileName = string.Empty;
            try
            {
                var sFileName = FileDialogService.ShowSaveFile(Localizer.Localize("Save Qvd File"),
                    ResourceStrings.ResolveString(548409147),
                    ResourceStrings.ResolveString(548409136), ContractsUtil.SanitizeNameForFileSystem(this.GetExportName(), ResourceStrings.ResolveString(548409147)) + ResourceStrings.ResolveString(548409147),
                    true,
                    Window.GetWindow(this));

                if (string.IsNullOrEmpty(sFileName))
                {
                    return string.Empty;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Unlike the other formats, the Qvd driver also receives the export name and
                // export directory.
                QvdExportDriver.RunQuickExport(sFileName, this.GetDataset().ToFields(CancellationToken.None), this.GetExportName(), this.GetExportDirectory(), CancellationToken.None);
                Mouse.OverrideCursor = null;

                fileName = sFileName;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return fileName;
        }

        private string Dataset()
        {
            var fileName = string.Empty;
            try
            {
                var sFileName = FileDialogService.ShowSaveFile(
                    Localizer.Localize("Save Dataset File"), 
                    ResourceStrings.ResolveString(548609004),
                    ResourceStrings.ResolveString(548618419), 
                    ContractsUtil.SanitizeNameForFileSystem(this.GetExportName(), ResourceStrings.ResolveString(548609004)) + ResourceStrings.ResolveString(548609004),
                    true,
                    Window.GetWindow(this));

                if (string.IsNullOrEmpty(sFileName))
                {
                    return string.Empty;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // The Dataset driver also takes the analysis view, with an empty AnalysisView
                // substituted when none was set.
                DatasetExportDriver.RunQuickExport(sFileName, this.GetDataset().ToFields(CancellationToken.None), this.GetAnalysisView() ?? new AnalysisView(), CancellationToken.None);
                Mouse.OverrideCursor = null;

                fileName = sFileName;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            return fileName;
        }

        protected void RaiseCompleted(EventArgs data)
        {
            // Uses this window as sender; nothing happens when there are no subscribers.
            Completed?.Invoke(this, data);
        }
    }
}
