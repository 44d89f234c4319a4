/*
 * Exports an IDataset to a user-chosen file in one of several formats. Each export method follows
 * the same path: it checks the dataset can be exported, asks for a save path, and shows a wait
 * cursor while the format driver runs synchronously on the calling thread. It then resets the
 * cursor and shows a completion dialog. Any failure resets the cursor, goes to the optional
 * ExceptionCallback and is shown as a localized error.
 */
using System;
using System.Linq;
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
using FileDialogs = Morph.Wpf.Common.Services.FileDialog;

namespace Morph
{
    internal static class FileExportHelper
    {
        /// <summary>
        /// The localized text is used as a composite format string, with the exception message as
        /// argument 0.
        /// </summary>
        private const string ExportErrorMessage = "ExportErrorMessage";

        /// <summary>
        /// Only the dialog-title keys go through Localizer. The extension and filter constants are
        /// passed to the dialog, and appended to the suggested name, as they stand.
        /// </summary>
        private const string TextFileDialogTitle = "TextFileDialogTitle";
        private const string TextFileExtension = "TextFileExtension";
        private const string TextFileFilter = "TextFileFilter";

        private const string ExcelFileDialogTitle = "ExcelFileDialogTitle";
        private const string ExcelFileExtension = "ExcelFileExtension";
        private const string ExcelFileFilter = "ExcelFileFilter";

        private const string TableauFileDialogTitle = "TableauFileDialogTitle";
        private const string TableauDialogExtension = "TableauDialogExtension";
        private const string TableauFileFilter = "TableauFileFilter";
        private const string TableauFileExtension = "TableauFileExtension";

        private const string QlikFileDialogTitle = "QlikFileDialogTitle";
        private const string QlikFileExtension = "QlikFileExtension";
        private const string QlikFileFilter = "QlikFileFilter";

        private const string DatasetFileDialogTitle = "DatasetFileDialogTitle";
        private const string DatasetFileWithPathDialogTitle = "DatasetFileWithPathDialogTitle";
        private const string DatasetFileExtension = "DatasetFileExtension";
        private const string DatasetFileFilter = "DatasetFileFilter";

        /// <summary>
        /// Static and shared by every caller. When null, failures are only shown to the user;
        /// otherwise it runs before the error dialog.
        /// </summary>
        public static Action<Exception> ExceptionCallback { get; set; }

        /// <summary>
        /// True only for a non-blank table name, a non-null dataset and at least one field; a name
        /// of "   " gives false. The null check on ds must stay before FieldNames to avoid a
        /// NullReferenceException.
        /// </summary>
        public static bool CanExportDataset(IDataset ds, string tableName)
        {
            return !string.IsNullOrWhiteSpace(tableName) && ds != null && ds.FieldNames.Any();
        }

        public static void ExportToTextFile(IDataset ds, string tableName, Window owner)
        {
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }
            try
            {
                // The suggested file name is the table name made safe for the file system, with
                // the extension appended.
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(TextFileDialogTitle), TextFileExtension, TextFileFilter, ContractsUtil.SanitizeNameForFileSystem(tableName, TextFileExtension) + TextFileExtension, true, owner);
                // A cancelled dialog gives a null or empty path, and the method then returns
                // without touching the cursor or exporting anything.
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                // The wait cursor is set only after the dialog closes. The export runs with
                // CancellationToken.None, so it cannot be interrupted.
                Mouse.OverrideCursor = Cursors.Wait;
                DelimitedTextExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), CancellationToken.None);
                // The cursor is cleared before the completion dialog; if the driver throws, the
                // catch clears it instead.
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                // The callback runs before the error dialog, and the error dialog is owned by the
                // same window as the save dialog.
                ExceptionCallback?.Invoke(e);
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message), owner);
            }
        }

        /// <summary>
        /// Follows the same flow as the text export; only the resource keys and the driver differ.
        /// </summary>
        public static void ExportExcelSpreadsheet(IDataset ds, string tableName, Window owner)
        {
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }
            try
            {
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(ExcelFileDialogTitle), ExcelFileExtension, ExcelFileFilter, ContractsUtil.SanitizeNameForFileSystem(tableName, ExcelFileExtension) + ExcelFileExtension, true, owner);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                ExcelExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(e);
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message), owner);
            }
        }

        public static void ExportToTableau(IDataset ds, string tableName, Window owner)
        {
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }
            try
            {
                // The dialog's default extension comes from TableauDialogExtension, while the
                // suggested file name uses TableauFileExtension.
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(TableauFileDialogTitle), TableauDialogExtension, TableauFileFilter, ContractsUtil.SanitizeNameForFileSystem(tableName, TableauFileExtension) + TableauFileExtension, true, owner);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                TableauExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(e);
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message), owner);
            }
        }

        public static void ExportToQlik(IDataset ds, string tableName, string projectPath, Window owner)
        {
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }
            try
            {
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(QlikFileDialogTitle), QlikFileExtension, QlikFileFilter, ContractsUtil.SanitizeNameForFileSystem(tableName, QlikFileExtension) + QlikFileExtension, true, owner);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // Unlike the other drivers, the QVD driver also receives the table name and the
                // project path.
                QvdExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), tableName, projectPath, CancellationToken.None);
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(e);
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message), owner);
            }
        }

        public static void ExportToDatasetFile(IDataset ds, AnalysisView analysisView, string tableName, Window owner)
        {
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }
            try
            {
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(DatasetFileDialogTitle), DatasetFileExtension, DatasetFileFilter, ContractsUtil.SanitizeNameForFileSystem(tableName, DatasetFileExtension) + DatasetFileExtension, true, owner);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // A null analysis view is replaced by a new default AnalysisView, so the driver
                // always gets one.
                DatasetExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), analysisView ?? new AnalysisView(), CancellationToken.None);
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(e);
                // Here the error dialog is shown without an owner window, unlike the other export
                // methods.
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message));
            }
        }

        /// <summary>
        /// Returns the saved path on success, and an empty string when there are no fields, the
        /// dialog is cancelled or the export fails. No table name is required, and filePath is
        /// offered to the dialog as the suggested name without sanitizing.
        /// </summary>
        public static string ExportToDatasetFileWithPath(IDataset ds, AnalysisView analysisView, string filePath, Window owner, CancellationToken? token = default)
        {
            if (ds == null || !ds.FieldNames.Any())
            {
                return string.Empty;
            }
            try
            {
                string path = FileDialogHelper.ShowSaveFileDialog(Localizer.Localize(DatasetFileWithPathDialogTitle), DatasetFileExtension, DatasetFileFilter, filePath, true, owner);
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                // The optional token reaches only the driver, and ToFields still gets
                // CancellationToken.None. If cancellation surfaces as an exception, it is reported
                // like any other failure and the method returns an empty string.
                DatasetExportDriver.RunQuickExport(path, ds.ToFields(CancellationToken.None), analysisView ?? new AnalysisView(), token ?? CancellationToken.None);
                Mouse.OverrideCursor = null;
                ExportCompleteDialog.ShowExportCompleteDialog(path, string.Empty, string.Empty, owner);
                return path;
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(e);
                MessageDialogs.ShowError(string.Format(Localizer.Localize(ExportErrorMessage), e.Message));
                return string.Empty;
            }
        }
    }
}
