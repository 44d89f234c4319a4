/*
 * Runs one spreadsheet command named by an action against a file whose path is resolved from the
 * action's file-name value, and wraps the outcome as an ActionResult. It dispatches on the runtime
 * type of action.Command. Listing sheets and ranges returns the command's metadata fields, and
 * running a VBA macro may return a dataset and text warnings. Rename, delete, recalculate, resave
 * and save-as-PDF act on the file and pass the first input's fields through unchanged. Text
 * arguments are evaluated against the module parameters and the first input. When the resulting
 * fields differ from the action's input fields, they are mapped through action.NewFields.
 */
using System.Linq;
using System.Threading;

using Microsoft.FSharp.Core;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataDrivers.Excel.Command;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
    internal static class ExcelCommand
    {
        internal static ActionResult queryActionExcelCommand(EvaluationContext ctx, ExcelCommandAction action)
        {
            Field[] inputFields = action.Properties.Item2;
            MetaDataset firstInput = action.FirstInput;
            ParameterCollection parameters = action.Module.Parameters;
            CancellationToken cancellationToken = ctx.CancellationToken;

            string filename = MorphUtil.GetTypifiedPathValue(action.FileName, ctx.ds.dsProvider, ctx.ds.dsInterpreter, true, firstInput);

            ExcelCommandBase command = action.Command;
            ActionResult result;

            if (command is ExcelCommandListSheetsRanges listCommand)
            {
                MetadataCommand cmd = new MetadataCommand(filename, listCommand.Mode, listCommand.AddColumnWithSheetPosition);
                // The listing output replaces the input fields, with no warnings.
                result = new ActionResult(cmd.Run(cancellationToken), new string[0], new Warning[0], null);
            }
            else if (command is ExcelCommandRunVbaMacro macroCommand)
            {
                // Each macro argument is evaluated to text and boxed as an object for the macro
                // call.
                object[] macroArguments = macroCommand.MacroArguments
                    .Select(carg => (object)carg.GetTextValue(parameters, firstInput))
                    .ToArray();
                RunVbaMacroCommand cmd = new RunVbaMacroCommand(
                    filename,
                    macroCommand.MacroName.GetTextValue(parameters, firstInput),
                    macroCommand.CaptureReturnValue,
                    macroCommand.MacroFailureOption == ExcelCommandMacroFailureOption.Warn,
                    macroArguments);
                // The failure flag passed above is true only for the Warn option.
                ImportResult res = cmd.Run(cancellationToken);
                string[] returnWarnings = res.WarningsArray;
                // Uses the macro's returned dataset when there is one; otherwise the first input's
                // fields pass through.
                Field[] returnFields = res.HasFields
                    ? res.SingleDataset()
                    : firstInput.Dataset.Fields;
                // The macro's text warnings fill the string-array slot; the Warning array stays
                // empty.
                result = new ActionResult(returnFields, returnWarnings, new Warning[0], null);
            }
            else if (command is ExcelCommandRenameSheet renameCommand)
            {
                RenameSheetCommand cmd = new RenameSheetCommand(filename, renameCommand.CurrentName.GetTextValue(parameters, firstInput), renameCommand.NewName.GetTextValue(parameters, firstInput));
                cmd.Run(cancellationToken);
                result = new ActionResult(firstInput.Dataset.Fields, new string[0], new Warning[0], null);
            }
            else if (command is ExcelCommandDeleteSheet deleteCommand)
            {
                DeleteSheetCommand cmd = new DeleteSheetCommand(filename, deleteCommand.SheetName.GetTextValue(parameters, firstInput));
                cmd.Run(cancellationToken);
                result = new ActionResult(firstInput.Dataset.Fields, new string[0], new Warning[0], null);
            }
            else if (command is ExcelCommandRecalculateWorkbook recalculateCommand)
            {
                RecalculateWorkbookCommand cmd = new RecalculateWorkbookCommand(filename, recalculateCommand.RebuildingAllRelationships);
                cmd.Run(cancellationToken);
                result = new ActionResult(firstInput.Dataset.Fields, new string[0], new Warning[0], null);
            }
            else if (command is ExcelCommandReSave)
            {
                ResaveWorkbookCommand cmd = new ResaveWorkbookCommand(filename);
                cmd.Run(cancellationToken);
                result = new ActionResult(firstInput.Dataset.Fields, new string[0], new Warning[0], null);
            }
            else if (command is ExcelCommandSavePdf pdfCommand)
            {
                SaveAsPdfCommandOptions opts = new SaveAsPdfCommandOptions(filename, pdfCommand, ctx.ds.dsProvider, ctx.ds.dsInterpreter, firstInput);
                SaveAsPdfCommand cmd = new SaveAsPdfCommand(opts);
                cmd.Run(cancellationToken);
                result = new ActionResult(firstInput.Dataset.Fields, new string[0], new Warning[0], null);
            }
            else
            {
                // Any other command subtype goes to Helper.systemfail, with its type name in the
                // message.
                result = Helper.systemfail<ActionResult>("Unexpected command type " + command.GetType());
            }

            // Compares with F# structural equality. Matching fields are returned as they are;
            // otherwise MapFields rewrites the result's fields through action.NewFields.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(result.fields, inputFields))
            {
                return result;
            }
            return ActionResults.MapFields(FSharpFunc<Field[], Field[]>.FromConverter(f => action.NewFields(f)), result);
        }
    }
}
