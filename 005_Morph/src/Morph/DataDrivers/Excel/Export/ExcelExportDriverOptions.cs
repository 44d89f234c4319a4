/*
 * Holds the settings for one Excel export: worksheet name, export mode, what to do when the file
 * exists, and optional named range or table. It is built either from an ExportExcelAction, whose
 * text properties are resolved against that action, or from a fixed quick-export preset.
 */
using Morph.DataDrivers.Excel.Export.Xlsx;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.DataDrivers.Excel.Export
{
    public struct ExcelExportDriverOptions
    {
        public string WorksheetName;
        public ExcelExportMode ExportMode;
        public FileExistsOptionWithRename FileExistsOption;
        public bool CreateNamedRange;
        public string RangeName;
        public bool CreateTable;
        public string TableName;

        public ExcelExportDriverOptions(ExportExcelAction action) {
            this.WorksheetName = action.WorksheetName.GetTextValue(action);
            this.ExportMode = action.ExportMode;
            // The action's file-exists choice is used only in Create mode; every other mode forces
            // Overwrite.
            this.FileExistsOption = this.ExportMode == ExcelExportMode.Create ? action.FileExistsOption : FileExistsOptionWithRename.Overwrite;
            this.CreateNamedRange = action.CreateNamedRange;
            this.RangeName = action.RangeName.GetTextValue(action);
            this.CreateTable = action.CreateTable;
            this.TableName = action.TableName.GetTextValue(action);
        }

        /// <summary>
        /// Preset for quick export: Create mode that overwrites an existing file, with no named
        /// range or table, so their names stay empty.
        /// </summary>
        public static ExcelExportDriverOptions CreateForQuickExport() {
            return new ExcelExportDriverOptions
            {
                WorksheetName = StringResolver.Lookup(-1523383754),
                ExportMode = ExcelExportMode.Create,
                CreateNamedRange = false,
                RangeName = string.Empty,
                CreateTable = false,
                TableName = string.Empty,
                FileExistsOption = FileExistsOptionWithRename.Overwrite
            };
        }
    }
}
