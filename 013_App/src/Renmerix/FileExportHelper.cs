/*
 * Exports an in-memory dataset to a file chosen through a save dialog, in one of several formats:
 * delimited text, Excel, Tableau, QVD or .dataset. Every export method follows the same sequence.
 * It checks the dataset, asks for a target path with a localized title, filter and suggested file
 * name, and stops quietly if no path comes back. It then shows a wait cursor while the format
 * driver writes synchronously and finally shows a completion dialog. On failure it clears the
 * global Mouse.OverrideCursor, passes the exception to the shared static ExceptionCallback if one
 * is set, and shows a localized error message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

using Morph.CSContracts.Analysis;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Shortcut;
using Morph.CSContracts.Util;

using Morph.FSContracts;

using Morph.DataDrivers.Excel.Export;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.Qvd;
using Morph.DataDrivers.Tableau;
using Morph.DataDrivers.Text;




#nullable enable
namespace Renmerix
{
    internal static class FileExportHelper
    {
        /// <summary> Hook used for exception reporting </summary>
        public static Action<Exception>? ExceptionCallback { get; set; }





        #region export the in memory data


        /// <summary>Checks if the reference to the dataset exists. Returns false if it does not. Does not check whether the dataset is empty</summary>
        public static bool CanExportDataset(IDataset? ds, string tableName)
        {
            // Returns false when tableName is null, empty or whitespace, when ds is null, or when
            // ds has no field names. The null check comes before FieldNames is read, so
            // short-circuiting prevents a null dereference. Row count is never looked at, so a
            // dataset with fields but zero rows passes.
            if (string.IsNullOrWhiteSpace(tableName) || ds == null || !ds.FieldNames.Any())
            {
                return false;
            }
            return true;
        }



        /// <summary>
        /// Exports the dataset to text delimited via a file browser
        /// </summary>
        public static void ExportToTextFile(IDataset ds, string tableName, Window owner)
        {
            // A failed guard returns without any message to the user.
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }

            try
            {
                // The suggested file name is the sanitized table name with the extension appended,
                // so a table "Sales" is offered as the sanitized form of "Sales" followed by
                // ".dlm".
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to Text Delimited Format"),
                    $"{Strings.FILE_FILTER_DLM}|{Strings.FILE_FILTER_ALL}",
                    "dlm",
                    ContractsUtil.SanitizeNameForFileSystem(tableName, "dlm") + ".dlm",
                    true,
                    owner);

                // An empty or null path is treated as a cancelled dialog. This happens before the
                // cursor is changed, so nothing needs resetting.
                if (string.IsNullOrEmpty(res)) { return; }

                // The export runs synchronously on the calling thread, so the wait cursor is the
                // only progress feedback. It is cleared before the completion dialog so that the
                // dialog does not show a busy cursor.
                Mouse.OverrideCursor = Cursors.Wait;
                // Both the field conversion and the driver get CancellationToken.None, so this
                // export cannot be cancelled once started.
                DelimitedTextExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
            }
            catch (Exception ex)
            {
                // The cursor is reset first because the exception may come from the driver after
                // the wait cursor was set. Without this reset the application-wide cursor would
                // stay busy.
                Mouse.OverrideCursor = null;
                // Reporting happens before the modal error dialog, and only when a callback has
                // been assigned.
                ExceptionCallback?.Invoke(ex);
                // The exception text fills the {0} slot of the localized template, for example
                // "The file could not be exported. Access denied."
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message), owner);
            }
        }






        /// <summary>
        /// Exports the dataset to an excel file via a file browser
        /// </summary>
        public static void ExportExcelSpreadsheet(IDataset ds, string tableName, Window owner)
        {
            // Same guard, dialog, export and error pattern as the text export, with xlsx as the
            // extension.
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }

            try
            {
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to Excel Format"),
                    $"{Strings.FILE_FILTER_EXCEL}|{Strings.FILE_FILTER_ALL}",
                    "xlsx",
                    ContractsUtil.SanitizeNameForFileSystem(tableName, "xlsx") + ".xlsx",
                    true,
                    owner);

                if (string.IsNullOrEmpty(res)) { return; }

                Mouse.OverrideCursor = Cursors.Wait;
                // The Excel driver receives the same converted fields and uncancellable token as
                // the other formats.
                ExcelExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(ex);
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message), owner);
            }
        }






        /// <summary>
        /// Exports the dataset to a tableau file via a file browser
        /// </summary>
        public static void ExportToTableau(IDataset ds, string tableName, Window owner)
        {
            // Same pattern again, using the tde extension and Tableau filter.
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }

            try
            {
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to Tableau Format"),
                    $"{Strings.FILE_FILTER_TABLEAU}|{Strings.FILE_FILTER_ALL}",
                    "tde",
                    ContractsUtil.SanitizeNameForFileSystem(tableName, "tde") + ".tde",
                    true,
                    owner);

                if (string.IsNullOrEmpty(res)) { return; }

                Mouse.OverrideCursor = Cursors.Wait;
                TableauExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(ex);
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message), owner);
            }
        }






        /// <summary>
        /// Exports the dataset to a qlik file via a file browser
        /// </summary>
        public static void ExportToQlik(IDataset ds, string tableName, string projectPath, Window owner)
        {
            // Besides the usual guard, tableName and projectPath are also passed to the QVD
            // driver.
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }

            try
            {
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to Qlikview Format"),
                    $"{Strings.FILE_FILTER_QLIK}|{Strings.FILE_FILTER_ALL}",
                    "qvd",
                    ContractsUtil.SanitizeNameForFileSystem(tableName, "qvd") + ".qvd",
                    true,
                    owner);

                if (string.IsNullOrEmpty(res)) { return; }

                Mouse.OverrideCursor = Cursors.Wait;
                // Unlike the other drivers, the QVD driver also receives the unsanitized table
                // name and the project path.
                QvdExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), tableName, projectPath, CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(ex);
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message), owner);
            }
        }



        /// <summary>
        /// Exports the dataset to a .dataset file via a file browser
        /// </summary>
        public static void ExportToDatasetFile(IDataset ds, AnalysisView analysisView, string tableName, Window owner)
        {

            // tableName is only used for the guard and the suggested file name; the driver itself
            // does not receive it.
            if (!CanExportDataset(ds, tableName))
            {
                return;
            }

            try
            {
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to W2 Dataset Format"),
                    $"{Strings.FILE_FILTER_DATASET}|{Strings.FILE_FILTER_ALL}",
                    "dataset",
                    ContractsUtil.SanitizeNameForFileSystem(tableName, "dataset") + ".dataset",
                    true,
                    owner);
                if (string.IsNullOrEmpty(res)) { return; }

                Mouse.OverrideCursor = Cursors.Wait;
                // A null analysisView is replaced with a freshly constructed AnalysisView, so the
                // driver always gets an instance.
                DatasetExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), analysisView ?? new AnalysisView(), CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(ex);
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message));
            }
        }



        /// <summary>
        /// Exports the dataset to a .dataset file via a file browser that starts at the given path
        /// </summary>
        /// <returns>The filepath if successful otherwise empty string</returns>
        public static string ExportToDatasetFileWithPath(IDataset ds, AnalysisView? analysisView, string filePath, Window owner, CancellationToken? token = null)
        {

            // Only the dataset is checked here; there is no table name, so CanExportDataset is not
            // used. A missing or field-less dataset yields an empty string.
            if (ds == null || !ds.FieldNames.Any())
            {
                return string.Empty;
            }

            try
            {
                // filePath is passed as the dialog's initial file name exactly as given, without
                // sanitizing or adding an extension.
                string res = CommonDialogHandler.SaveFile(
                    Localizer.Localize("Export to W2 Dataset Format."),
                    $"{Strings.FILE_FILTER_DATASET}|{Strings.FILE_FILTER_ALL}",
                    "dataset",
                    filePath,
                    true,
                    owner);
                if (string.IsNullOrEmpty(res)) { return string.Empty; }

                Mouse.OverrideCursor = Cursors.Wait;
                // The optional caller token reaches only the driver; field conversion still runs
                // with CancellationToken.None.
                DatasetExportDriver.RunQuickExport(res, ds.ToFields(CancellationToken.None), analysisView ?? new AnalysisView(), token ?? CancellationToken.None);
                Mouse.OverrideCursor = null;

                ExportCompleteDialog.ShowExportCompleteDialog(res, string.Empty, string.Empty, owner);
                // The path the user confirmed is returned, which may differ from the filePath that
                // was suggested.
                return res;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                ExceptionCallback?.Invoke(ex);
                TranslatedDialogHandler.HandleExceptionWithMessage(string.Format(Localizer.Localize("The file could not be exported. {0}"), ex.Message));
            }

            // This line is reached only after the catch block. Callers therefore get an empty
            // string for a guard failure, a cancelled dialog and an export error alike.
            return string.Empty;
        }

        #endregion export the in memory data


    }
}
