// The Invoke bodies of the SharePoint list export and command closures (SharePointActions.cs), which stood
// nowhere: on a driver built on the action's connector (disposed after), the export adds the input's rows to the
// list (SharePointListDriver.InsertItemsAsync), the command updates the rows of the id column, deletes them, or
// empties the list; the command result gives the fields and warnings (CommandResultToPly, CommandResultToPlyAlt).
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Exceptions;
using Morph.DataDrivers.Integrators;
using Morph.DataDrivers.SharePoint;
using Morph.Engine;
using Morph.Engine.Types;
using Ply;

internal static partial class SharePointActions
{
    private static async Task<CommandResult> OnDriverAsync(EvaluationContext ctx, IActionWithDataConnector<Morph.CSContracts.DataConnectors.SharePointDataConnector> action, Func<SharePointListDriver, Task<CommandResult>> run)
    {
        using var driver = new SharePointListDriver(ctx.RequireConnector<Morph.CSContracts.DataConnectors.SharePointDataConnector>(action));
        return await run(driver);
    }

    internal sealed partial class ExportSharePointListThunk
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            var action = this.Action;
            string listTitle = action.ListTitle.GetTextValue(action.Module.Parameters, action.FirstInput);
            TaskAwaiter<CommandResult> awaiter = OnDriverAsync(this.Context, action, driver => driver.InsertItemsAsync(listTitle, action.FirstInput.Dataset, action.ColumnMappingMode, action.ColumnMappings, action.LookupResolutionMode, this.Context.CancellationToken)).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<CommandResult>, CommandResult>(ref awaiter, new SharePointCommandAwaiterHolder(awaiter));
        }
    }

    internal sealed partial class SharePointListCommandThunk
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            var action = this.Action;
            var token = this.Context.CancellationToken;
            string listTitle = action.ListTitle.GetTextValue(action.Module.Parameters, action.FirstInput);
            var input = action.FirstInput.Dataset;
            Func<SharePointListDriver, Task<CommandResult>> run;
            switch (action.CommandType)
            {
                case SharePointListCommandType.UpdateRows:
                    var update = action.CommandUpdateRows;
                    run = driver => driver.UpdateItemsAsync(listTitle, input, update.RowIdsColumnName, update.ColumnMappingMode, update.ColumnMappings, update.LookupResolutionMode, token);
                    break;
                case SharePointListCommandType.DeleteRows:
                    var delete = action.CommandDeleteRows;
                    run = delete.DeleteMode == SharePointListDeleteMode.AllRows
                        ? driver => driver.TruncateList(listTitle, input, token)
                        : driver => driver.DeleteItemsAsync(listTitle, input, delete.RowIdsColumnName, token);
                    break;
                default:
                    throw new UnsupportedEnumValueException(action.CommandType);
            }
            TaskAwaiter<CommandResult> awaiter = OnDriverAsync(this.Context, action, run).GetAwaiter();
            return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<CommandResult>, CommandResult>(ref awaiter, new SharePointCommandAwaiter(awaiter));
        }
    }

    internal sealed partial class SharePointCommandAwaiter
    {
        public override Ply<ActionResult> Invoke(Unit unit) => CommandResultToPly(this.Awaiter.GetResult());
    }

    internal sealed partial class SharePointCommandAwaiterHolder
    {
        public override Ply<ActionResult> Invoke(Unit unit) => CommandResultToPlyAlt(this.Awaiter.GetResult());
    }
}
