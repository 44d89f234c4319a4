/*
 * Builds the table for a folder list action and the result of a to-do action. Run resolves the
 * folder path and scan depth, creates one ColumnBuilder per requested column, and gives
 * DirectoryTraversal.WalkDirectoryPath a SubfolderVisitor that wraps a FolderColumnWriter. The
 * visitor enumerates a folder's direct subfolders, and the writer adds one cell to every builder
 * for each of them. The builders therefore grow in step, and a shared index across them forms one
 * row. The to-do part collects messages about a past due date and empty text, then chooses its
 * output fields from the action's properties and generated dummy fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.FSContracts;

internal static class FolderTableBuilder
{
    internal sealed class FolderColumnWriter : FSharpFunc<DirectoryInfo, Unit>
    {
        public CancellationToken CancellationToken;
        public Tuple<FolderColumn, ColumnBuilder>[] FolderColumns;

        internal FolderColumnWriter(CancellationToken cancellationToken, Tuple<FolderColumn, ColumnBuilder>[] columns)
        {
            CancellationToken = cancellationToken;
            FolderColumns = columns;
        }

        public override Unit Invoke(DirectoryInfo folder)
        {
            // Checked once per subfolder before any cell is added, so a cancelled evaluation stops
            // between rows rather than partway through one.
            CancellationToken.ThrowIfCancellationRequested();

            // The array is tested on every call and before any cell is added, so a null array
            // fails on the first subfolder and leaves no partial row.
            if (FolderColumns == null)
            {
                throw new ArgumentNullException("columns");
            }

            // Columns are filled in array order, one cell each, so the cells at a shared index
            // across the builders describe the same subfolder.
            foreach (var t in FolderColumns)
            {
                FolderColumn columnType = t.Item1;
                ColumnBuilder collector = t.Item2;
                Cell propertyValue;
                switch (columnType)
                {
                    case FolderColumn.FolderNameWithPath:
                        propertyValue = Cell.NewText(folder.FullName);
                        break;
                    case FolderColumn.FolderName:
                        propertyValue = Cell.NewText(folder.Name);
                        break;
                    case FolderColumn.DateCreated:
                        // Times are local and are stored as OLE Automation dates, which are a
                        // whole-day count from that format's epoch plus the fraction of the day;
                        // for example, 6 a.m. adds 0.25.
                        propertyValue = Cell.NewNumber(Convert.ToDecimal(folder.CreationTime.ToOADate()));
                        break;
                    case FolderColumn.DateModified:
                        propertyValue = Cell.NewNumber(Convert.ToDecimal(folder.LastWriteTime.ToOADate()));
                        break;
                    case FolderColumn.ReadOnly:
                        // True whenever the ReadOnly bit is set, whatever other attribute bits are
                        // also present.
                        propertyValue = Cell.NewBoolean(folder.Attributes.HasFlag(FileAttributes.ReadOnly));
                        break;
                    default:
                        propertyValue = Helper.systemfail<Cell>("Ought to conform to the received list and IO command earlier for greater speed");
                        break;
                }

                collector.Add(propertyValue);
            }

            return null;
        }
    }

    internal sealed class SubfolderVisitor : FSharpFunc<DirectoryInfo, Unit>
    {
        public FSharpFunc<DirectoryInfo, Unit> DirectoryAction;

        internal SubfolderVisitor(FSharpFunc<DirectoryInfo, Unit> directoryAction)
        {
            DirectoryAction = directoryAction;
        }

        public override Unit Invoke(DirectoryInfo pwd)
        {
            // EnumerateDirectories is lazy and goes one level deep. Each child gets
            // DirectoryAction in enumeration order, and the folder passed in gets no row of its
            // own.
            SeqModule.Iterate(DirectoryAction, pwd.EnumerateDirectories());
            return null;
        }
    }

    /// <summary>
    /// The run of the folder list action, as FileList.Evaluate runs the file list: the walk reaches
    /// the folder (and, when scanning, its subfolders down to the scan depth), each folder reached
    /// adds a row per direct subfolder, and each column is named from the column's description.
    /// </summary>
    internal static Field[] Run(Morph.Engine.EvaluationContext context, FolderListAction action)
    {
        string folderPath = action.FolderPath.GetPathValue(action.Module.Parameters, action.FirstInput);
        string directory = Morph.CSContracts.Util.ContractsUtil.GetFullPath(folderPath, context.Model.Project.FilePath);
        // ScanDepth is read only when scanning is on, and the depth is 0 otherwise. Value unwraps
        // the parameter result, so a missing value raises an exception instead of falling back to
        // a default.
        int scanDepth = action.ScanSubfolders ? action.ScanDepth.GetIntValue(action.Module.Parameters, action.FirstInput).Value : 0;
        var columns = new List<Tuple<FolderColumn, ColumnBuilder>>();
        foreach (FolderColumn column in action.Columns)
        {
            // Each builder is named from the column's enum description. The list keeps the
            // action's column order, which also becomes the order of the returned fields.
            columns.Add(Tuple.Create(column, new ColumnBuilder(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(column))));
        }
        // The writer receives the evaluation's cancellation token so that a long walk can be
        // stopped. IgnoreScanErrors is handed to the walk unchanged.
        DirectoryTraversal.WalkDirectoryPath(directory, scanDepth, action.IgnoreScanErrors, new SubfolderVisitor(new FolderColumnWriter(context.CancellationToken, columns.ToArray())));
        // Each builder's field is rebuilt through action.NewField with the same name and column.
        return columns.ConvertAll(c => { Field field = c.Item2.ToField(); return action.NewField(field.Name, field.Column); }).ToArray();
    }
}

internal static partial class ToDoActions
{
    internal static Task<Morph.Engine.Types.ActionResult> RunToDoAction(Morph.Engine.EvaluationContext subject, ToDoAction schedule)
    {
        return Ply.TplPrimitives.runAsTask<Morph.Engine.Types.ActionResult>(new ToDoActionExecution(schedule));
    }

    internal sealed class ToDoActionExecution : FSharpFunc<Unit, Ply.Ply<Morph.Engine.Types.ActionResult>>
    {
        public ToDoAction Action;

        internal ToDoActionExecution(ToDoAction action)
        {
            Action = action;
        }

        /// <summary>
        /// Builds an F# format from the string and the values already captured, with TTuple as the
        /// tuple of argument types, and renders it to a string. In the format, %s takes a string
        /// and %A prints any value in F# structured form.
        /// </summary>
        private static string Formatted<TTuple>(string format, params object[] values)
        {
            return PrintfModule.PrintFormatToStringThen<string>(
                new PrintfFormat<string, Unit, string, string, TTuple>(format, values, null));
        }

        public override Ply.Ply<Morph.Engine.Types.ActionResult> Invoke(Unit unit)
        {
            var trailing = new List<string>();
            Tuple<Dataset, Field[], int> schedulePropeties = Action.Properties;
            Field[] properties = schedulePropeties.Item2;
            int dummyWidth = schedulePropeties.Item3;

            DateTime today = DateTime.Today;
            // Compare is positive only when today is strictly after the due date, so the due day
            // itself produces no message. Because Today is local midnight, a due date with a later
            // time on the current day is not yet past.
            if (Action.UseDueDate && Action.DueDate.HasValue && DateTime.Compare(today, Action.DueDate.Value) > 0)
            {
                // With an assignee, the message quotes the AssignTo text before the date; without
                // one, it mentions only the date.
                if (Action.UseAssignTo)
                {
                    trailing.Add(Formatted<Tuple<string, DateTime>>(
                        "\"%s\" may have been unassigned before %A.",
                        Action.AssignTo,
                        Action.DueDate.Value));
                }
                else
                {
                    trailing.Add(Formatted<DateTime>(
                        "The future date %A may have been skipped without a message.",
                        Action.DueDate.Value));
                }
            }

            // The empty-text check is independent of the due-date check, so both messages can
            // appear, with the due-date message first.
            if (Action.Text.Length == 0)
            {
                trailing.Add("Don't transport an empty notification over Exchange.");
            }

            string[] messages = trailing.ToArray();

            int width = Action.Columns.Count;

            // Only a non-null, empty properties array counts as having no properties. A null array
            // goes on to the width checks.
            bool noProperties = properties != null && properties.Length == 0;

            Field[] outputColumns;
            if (noProperties)
            {
                // GenerateDummies gets 1 when dummy values are enabled and 0 otherwise.
                if (Action.DummyValuesEnabled)
                {
                    outputColumns = GenerateDummies(Action, 1);
                }
                else
                {
                    outputColumns = GenerateDummies(Action, 0);
                }
            }
            else if (width == 0)
            {
                // When the action has no columns, the properties are returned unchanged.
                outputColumns = properties;
            }
            else
            {
                // Otherwise, dummies sized by the third item of the properties tuple are generated
                // and passed to AppendFields ahead of the properties.
                outputColumns = DatasetModule.AppendFields(GenerateDummies(Action, dummyWidth), properties);
            }

            // The result carries the chosen fields and the messages with an empty warnings array,
            // and the Ply is built directly from that finished value.
            return new Ply.Ply<Morph.Engine.Types.ActionResult>(
                new Morph.Engine.Types.ActionResult(
                    outputColumns,
                    messages,
                    Array.Empty<Morph.CSContracts.Errors.Warning>(),
                    null));
        }
    }
}
