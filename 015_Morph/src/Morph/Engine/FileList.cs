/*
 * Builds a table of files from a folder: one column per requested file attribute, one row per file
 * found. Evaluate pairs each requested column kind with an empty ColumnBuilder and hands that
 * array to a per-file filler. It then walks the folder tree, where ScanFolder feeds every file of
 * each visited folder to the filler. Only after the walk does it turn each builder into a field.
 * The builders are shared mutable state, so the walk must finish before ToField reads them.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.IO;
using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
namespace Morph.Engine {
    internal static class FileList {
        /// <summary>
        /// Adds exactly one cell for this file to the builder. The column kind picks the cell type:
        /// path, name and extension become text; size becomes a number of bytes. Creation and
        /// modification times become OLE Automation date numbers, so noon on 31 Dec 1899 gives 1.5.
        /// Read-only becomes a boolean. Any other kind ends in systemfail instead of adding a cell.
        /// </summary>
        internal static void AddCell(System.IO.FileInfo file, Morph.CSContracts.FileColumn column, Morph.FSContracts.ColumnBuilder builder) {
            Morph.FSContracts.ColumnBuilder target = builder;
            Morph.FSContracts.Cell cell = (column == Morph.CSContracts.FileColumn.FileNameWithPath ? Morph.FSContracts.Cell.NewText(file.FullName) : (column == Morph.CSContracts.FileColumn.FileName ? Morph.FSContracts.Cell.NewText(file.Name) : (column == Morph.CSContracts.FileColumn.FileExtension ? Morph.FSContracts.Cell.NewText(file.Extension) : (column == Morph.CSContracts.FileColumn.Size ? Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(file.Length)) : (column == Morph.CSContracts.FileColumn.DateCreated ? Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(file.CreationTime.ToOADate())) : (column == Morph.CSContracts.FileColumn.DateModified ? Morph.FSContracts.Cell.NewNumber(Convert.ToDecimal(file.LastWriteTime.ToOADate())) : (column == Morph.CSContracts.FileColumn.ReadOnly ? Morph.FSContracts.Cell.NewBoolean(file.IsReadOnly) : Morph.FSContracts.Helper.systemfail<Morph.FSContracts.Cell>(fp.cja(-1604463741)))))))));
            target.Add(cell);
        }
        [CompilationArgumentCounts(new int[]{1, 1})]
        internal static Morph.FSContracts.Field[] Evaluate(EvaluationContext context, Morph.CSContracts.Actions.FileListAction action) {
            Morph.CSContracts.Project project = context.Model.Project;
            CancellationToken token = context.CancellationToken;
            // The folder path may come from module parameters or the first input, so it is
            // evaluated per run.
            string folderPath = action.FolderPath.GetPathValue(action.Module.Parameters, action.FirstInput);
            string folderPath2 = (folderPath.Length == 0 ? fp.cja(-1604456587) : folderPath);
            // The project's file path is passed in along with the folder to produce the directory
            // that is walked.
            string directory = Morph.CSContracts.Util.ContractsUtil.GetFullPath(folderPath2, project.FilePath);
            int scanDepth;
            if (action.ScanSubfolders) {
                scanDepth = action.ScanDepth.GetIntValue(action.Module.Parameters, action.FirstInput).Value;
            } else {
                // Depth 0 is what the walk receives when subfolder scanning is off.
                scanDepth = 0;
            }
            Morph.CSContracts.Actions.FileColumnCollection columns = action.Columns;
            // Holds one tuple per requested column, in the action's column order. This order later
            // fixes the order of the returned fields.
            Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>[] columns2 = SeqModule.ToArray(SeqModule.Map<Morph.CSContracts.FileColumn, Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>>((FileList.MakeColumn.Instance), columns));
            // The file columns are filled by FileInfoColumns.FileColumnFiller (Action_RegExp.cs), the copy that knows
            // every column a local file has (Date last accessed too); BuildLine below is the older copy.
            Microsoft.FSharp.Core.FSharpFunc<System.IO.FileInfo,Microsoft.FSharp.Core.Unit> buildLine = new global::FileInfoColumns.FileColumnFiller(token, columns2);
            // Fills the builders in columns2 as a side effect. IgnoreScanErrors is passed through
            // to the walk.
            DirectoryTraversal.WalkDirectoryPath(directory, scanDepth, action.IgnoreScanErrors, (new FileList.ScanFolder(buildLine)));
            // Runs only after the walk returns, so each builder already holds one cell per file
            // found.
            Morph.FSContracts.Field[] fields = new Morph.FSContracts.Field[columns2.Length];
            for (int i = 0; i < fields.Length; i++) {
                fields[i] = columns2[i].Item2.ToField();
            }
            Morph.FSContracts.Field[] result = new Morph.FSContracts.Field[fields.Length];
            for (int i = 0; i < result.Length; i++) {
                Morph.FSContracts.Field field = fields[i];
                string name = field.Name;
                Morph.FSContracts.ColumnBase column = field.Column;
                // Rewraps each built column as a field of this action under the same name; the
                // three trailing arguments are left null.
                result[i] = action.NewField(name, column, null, null, null);
            }
            return result;
        }
        [Serializable]
        internal sealed class ScanFolder : Microsoft.FSharp.Core.FSharpFunc<System.IO.DirectoryInfo,Microsoft.FSharp.Core.Unit> {
            public Microsoft.FSharp.Core.FSharpFunc<System.IO.FileInfo,Microsoft.FSharp.Core.Unit> buildLine;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ScanFolder(Microsoft.FSharp.Core.FSharpFunc<System.IO.FileInfo,Microsoft.FSharp.Core.Unit> buildLine) {
                this.buildLine = buildLine;
            }
            /// <summary>
            /// Handles only the files returned by this folder's EnumerateFiles; any deeper folders
            /// reach this method through the walk.
            /// </summary>
            public override Microsoft.FSharp.Core.Unit Invoke(System.IO.DirectoryInfo folder) {
                SeqModule.Iterate<System.IO.FileInfo>(buildLine, (System.Collections.Generic.IEnumerable<System.IO.FileInfo>)folder.EnumerateFiles());
                // F# unit is represented as null here.
                return null;
            }
        }
        [Serializable]
        internal sealed class BuildLine : Microsoft.FSharp.Core.FSharpFunc<System.IO.FileInfo,Microsoft.FSharp.Core.Unit> {
            public System.Threading.CancellationToken token;
            public Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>[] columns;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal BuildLine(System.Threading.CancellationToken token, Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>[] columns) {
                this.token = token;
                this.columns = columns;
            }
            public override Microsoft.FSharp.Core.Unit Invoke(System.IO.FileInfo file) {
                // Cancellation is checked once per file, before any cell is added, so a cancelled
                // run never leaves a row half-filled.
                token.ThrowIfCancellationRequested();
                if (columns == null) {
                    throw new System.ArgumentNullException(fp.cja(-1604468466));
                }
                // Adding to every builder for each file keeps all columns the same length. Row i
                // of every column therefore describes the same file.
                for (int i = 0; i < columns.Length; i++) {
                    Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder> entry = columns[i];
                    FileList.AddCell(file, entry.Item1, entry.Item2);
                }
                return null;
            }
        }
        [Serializable]
        internal sealed class MakeColumn : Microsoft.FSharp.Core.FSharpFunc<Morph.CSContracts.FileColumn,Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>> {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MakeColumn() {
            }
            internal static readonly FileList.MakeColumn Instance;
            public override Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder> Invoke(Morph.CSContracts.FileColumn column) {
                // The builder's column name is the enum value's description, not its identifier.
                return new Tuple<Morph.CSContracts.FileColumn, Morph.FSContracts.ColumnBuilder>(column, new Morph.FSContracts.ColumnBuilder(Morph.CSContracts.Util.EnumUtil.GetEnumDescription((System.Enum)(object)column)));
            }
            /// <summary>
            /// Creates the single shared instance that Evaluate passes to SeqModule.Map.
            /// </summary>
            static MakeColumn() {
                Instance = new FileList.MakeColumn();
            }
        }
    }
}
