// The steps of the exclusive-access runner (ExclusiveAccessActions.cs), declared there with no body anywhere: written
// from their names and fields, the action's settings (a start or finish mode, a resource name) and the 011 lock
// manager (SynchronizedResourceManager). Start takes the named resource for the run, waiting while another run or
// program holds it (until the run is cancelled), and remembers it on the run's config; finish gives it back. A
// resource still held when the run ends is given back by the step's disposal, with a run warning when the run
// succeeded without finishing it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.Types;

static partial class ExclusiveAccessActions
{
    internal sealed partial class ExclusiveAccessActionRunner
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            string name = Action.ResourceName.GetTextValue(Context.Model.Parameters, Action.FirstInput);
            ValidateText(name);
            var messages = new List<string>();
            Ply<Unit> step;
            if (Action.Mode == ExclusiveAccessMode.Start)
            {
                step = TplPrimitives.tryWith(new KeyedMessageClosure(Context, name, messages), IoExceptionMapper.Instance);
            }
            else
            {
                TaskAwaiter<ReleaseExclusiveAccessResult> awaiter = SynchronizedResourceManager.Instance.ReleaseExclusiveAccess(name, Context.RunSessionConfig).GetAwaiter();
                step = TplPrimitives.Binder<Unit>.Await<TaskAwaiter<ReleaseExclusiveAccessResult>, ReleaseExclusiveAccessResult>(ref awaiter, new ReleaseAccessWarningContinuation(Context, name, messages, awaiter));
            }
            return TplPrimitives.combine(step, new ExclusiveAccessActionInvoker(Context, Action, messages));
        }
    }

    // Start: the run (its config) takes the resource.
    internal sealed partial class KeyedMessageClosure
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter<AcquireExclusiveAccessResult> awaiter = SynchronizedResourceManager.Instance.AcquireExclusiveAccess(Key, Context.RunSessionConfig, Context.CancellationToken).GetAwaiter();
            Context.RunSessionConfig.OldLockedResource = FSharpOption<LockedResource>.Some(new LockedResource(Key, Context.ContextName));
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<AcquireExclusiveAccessResult>, AcquireExclusiveAccessResult>(ref awaiter, new AcquireAccessContinuation(Messages, awaiter));
        }
    }

    internal sealed partial class AcquireAccessContinuation
    {
        public override Ply<Unit> Invoke(Unit unit) => ReportAcquireResult(Messages, Awaiter.GetResult());
    }

    // Finish: the resource is given back and forgotten; a resource the run did not hold is said in the step's messages.
    internal sealed partial class ReleaseAccessWarningContinuation
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            ReleaseExclusiveAccessResult result = Awaiter.GetResult();
            FSharpOption<LockedResource> held = Context.RunSessionConfig.OldLockedResource;
            if (held != null && string.Equals(held.Value.Resource, Key))
            {
                Context.RunSessionConfig.OldLockedResource = FSharpOption<LockedResource>.None;
            }
            if (!result.IsReleased)
            {
                Messages.Add(result.IsWasNotAcquired
                    ? "The resource " + Key + " was not held, so there was nothing to release."
                    : "The resource " + Key + " is held by another run and was not released.");
            }
            return TplPrimitives.zero;
        }
    }

    // The disposal at the end of the run: a resource still held is given back.
    internal sealed partial class RunSessionStep
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            FSharpOption<LockedResource> held = Context.RunSessionConfig.OldLockedResource;
            if (held == null)
            {
                return TplPrimitives.zero;
            }
            Context.RunSessionConfig.OldLockedResource = FSharpOption<LockedResource>.None;
            TaskAwaiter<ReleaseExclusiveAccessResult> awaiter = SynchronizedResourceManager.Instance.ReleaseExclusiveAccess(held.Value.Resource, Context.RunSessionConfig).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<ReleaseExclusiveAccessResult>, ReleaseExclusiveAccessResult>(ref awaiter, new ReleaseAccessContinuation(Context, State, held.Value, awaiter));
        }
    }

    internal sealed partial class ReleaseAccessContinuation
    {
        public override Ply<Unit> Invoke(Unit unit) => AddReleaseWarning(Context, State, Resource, Awaiter.GetResult());
    }
}
