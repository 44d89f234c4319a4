using System.Threading;
using Tableau.HyperAPI;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.DataDrivers.Tableau
{
    /// <summary>
    /// Exports a dataset to a Tableau Hyper file through <see cref="TableauHyperWriter"/>.
    /// </summary>
    public partial class TableauExportDriver
    {
        /// <summary>
        /// The folder the Hyper process writes its logs to; null leaves them beside the Hyper
        /// executable. The desktop sets it at start-up.
        /// </summary>
        public static string LogsFolder { get; set; }

        /// <summary>
        /// Exports the fields to a new Hyper file (an existing one is overwritten), each column
        /// typed as the type detector suggests for the field, as the export action does when it
        /// fills its columns.
        /// </summary>
        public static void RunQuickExport(string fileName, Field[] fields, CancellationToken cancellationToken)
        {
            var dataset = new Dataset(fields);
            var columnTypes = new SqlType[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                columnTypes[i] = ToSqlType(fields[i]);
            }
            FileSystemUtil.ExportThroughTempFile(fileName, FileExistsOptionWithRename.Overwrite, cancellationToken,
                f => TableauHyperWriter.WriteToFile(f, dataset, columnTypes, LogsFolder, cancellationToken));
        }

        /// <summary>
        /// Text and mixed columns are text; whole numbers are Int while every one fits it, numbers
        /// Double; date serials a Date, or a Timestamp when one of them has a time of day.
        /// </summary>
        private static SqlType ToSqlType(Field field)
        {
            switch (TypeDetector.SuggestColumnType(field))
            {
                case ColumnType.Integer:
                    foreach (Cell cell in field.Column.toSeq())
                    {
                        if (cell is Cell.Number n && (n.Item < int.MinValue || n.Item > int.MaxValue))
                            return SqlType.Double();
                    }
                    return SqlType.Int();
                case ColumnType.Number:
                    return SqlType.Double();
                case ColumnType.Date:
                    foreach (Cell cell in field.Column.toSeq())
                    {
                        if (cell is Cell.Number n && decimal.Truncate(n.Item) != n.Item)
                            return SqlType.Timestamp();
                    }
                    return SqlType.Date();
                default:
                    return SqlType.Text();
            }
        }
    }
}
