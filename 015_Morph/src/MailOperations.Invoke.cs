// The Invoke bodies of the Exchange folder and message steps declared in MailOperations.cs, and the
// EWS trace listener ExchangeFolderSource.ConfigureTracing sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Ply;

#nullable disable

internal static partial class MailOperations
{
    /// <summary>
    /// Writes the EWS requests and responses to the trace output, under the trace type EWS names.
    /// </summary>
    internal sealed class EwsTraceListener : ITraceListener
    {
        public void Trace(string traceType, string traceMessage)
        {
            System.Diagnostics.Trace.WriteLine(traceMessage, traceType);
        }
    }

    internal sealed partial class FolderNamesLoader
    {
        public override Ply<IList<string>> Invoke(Unit unit)
        {
            return new Ply<IList<string>>(new List<string>(Session.FolderCache.Value.Keys));
        }
    }

    internal sealed partial class FolderListLoader
    {
        public override Ply<IList<Folder>> Invoke(Unit unit)
        {
            return new Ply<IList<Folder>>(new List<Folder>(Session.FolderCache.Value.Values));
        }
    }

    /// <summary>
    /// Sets the read state of one message to MarkAsRead (MessageStoreAdapter.SetReadStateAsync, MarkAsReadAsync
    /// with true, MarkAsUnreadAsync with false).
    /// </summary>
    internal sealed partial class MarkReadStep
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpResult<Unit, Exception>> awaiter = Context.ProjectMessageAsync(new EmailSetReadAction(MarkAsRead), PropertySet.IdOnly, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<Unit, Exception>>.Await<TaskAwaiter<FSharpResult<Unit, Exception>>, FSharpResult<Unit, Exception>>(ref awaiter, new ItemMarkReadAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemMarkReadAwaiter
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Marks the message read (the read state set to true).
    /// </summary>
    internal sealed partial class ItemReadStateStep
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpResult<Unit, Exception>> awaiter = Context.SetReadStateAsync(true, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<Unit, Exception>>.Await<TaskAwaiter<FSharpResult<Unit, Exception>>, FSharpResult<Unit, Exception>>(ref awaiter, new ItemReadStateAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemReadStateAwaiter
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Deletes the message (EmailDeleteAction, the one delete the message steps have).
    /// </summary>
    internal sealed partial class ItemDeleteStep
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpResult<Unit, Exception>> awaiter = Context.ProjectMessageAsync(EmailDeleteAction.Instance, PropertySet.IdOnly, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<Unit, Exception>>.Await<TaskAwaiter<FSharpResult<Unit, Exception>>, FSharpResult<Unit, Exception>>(ref awaiter, new ItemDeleteAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemDeleteAwaiter
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Deletes the message permanently (EmailDeleteAction).
    /// </summary>
    internal sealed partial class ItemHardDeleteStep
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpResult<Unit, Exception>> awaiter = Context.ProjectMessageAsync(EmailDeleteAction.Instance, PropertySet.IdOnly, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<Unit, Exception>>.Await<TaskAwaiter<FSharpResult<Unit, Exception>>, FSharpResult<Unit, Exception>>(ref awaiter, new ItemHardDeleteAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemHardDeleteAwaiter
    {
        public override Ply<FSharpResult<Unit, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Moves the message to the target folder; the result is its id there.
    /// </summary>
    internal sealed partial class ItemMoveToFolderStep
    {
        public override Ply<FSharpResult<ItemId, Exception>> Invoke(Unit unit)
        {
            PropertySet properties = PropertySet.IdOnly;
            TaskAwaiter<FSharpResult<ItemId, Exception>> awaiter = Context.ProjectMessageAsync(new EmailMoveToFolderAction(Context, TargetFolder, properties), properties, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<ItemId, Exception>>.Await<TaskAwaiter<FSharpResult<ItemId, Exception>>, FSharpResult<ItemId, Exception>>(ref awaiter, new ItemMoveAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemMoveAwaiter
    {
        public override Ply<FSharpResult<ItemId, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }

    /// <summary>
    /// Moves the message to Deleted Items; the result is its id there.
    /// </summary>
    internal sealed partial class ItemBindByIdStep
    {
        public override Ply<FSharpResult<ItemId, Exception>> Invoke(Unit unit)
        {
            TaskAwaiter<FSharpResult<ItemId, Exception>> awaiter = Context.ProjectMessageAsync(new EmailMoveToWellKnownFolderAction(Context), PropertySet.IdOnly, MessageId).GetAwaiter();
            return TplPrimitives.Binder<FSharpResult<ItemId, Exception>>.Await<TaskAwaiter<FSharpResult<ItemId, Exception>>, FSharpResult<ItemId, Exception>>(ref awaiter, new ItemIdResultAwaiter(awaiter));
        }
    }

    internal sealed partial class ItemIdResultAwaiter
    {
        public override Ply<FSharpResult<ItemId, Exception>> Invoke(Unit unit)
        {
            return TplPrimitives.ret(Awaiter.GetResult());
        }
    }
}
