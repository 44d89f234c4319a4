/*
 * Carries an exclusive-access action through the Ply task pipeline, with closure objects holding
 * the evaluation context, action, message list and awaiters between asynchronous steps.
 * RunExclusiveAccess starts a runner closure as a Task. Acquire outcomes become text messages in a
 * shared list, which the invoker copies into the action result. That result also carries a
 * disposal that, given a run-session state, runs a step bound to that state. For one session state
 * a release adds a warning naming the mutex to the module's run warnings, and IO-related failures
 * are mapped to a single error.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Ply;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.Engine;
using Morph.Engine.RunSession;
using Morph.Engine.Types;

static partial class ExclusiveAccessActions
{
    /// <summary>
    /// Inclusive upper bound for ValidateText: a 215-character name passes and a 216-character name
    /// fails.
    /// </summary>
    private const int mutexNameLengthLimit = 215;

    /// <summary>
    /// The colon check runs before the length check, so a 300-character name containing ':' reports
    /// the colon message.
    /// </summary>
    internal static void ValidateText(string v)
    {
        if (v.Contains(":"))
            throw new Exception("Mutex names may not contain the ':' character");

        if (v.Length > mutexNameLengthLimit)
            throw new Exception(String.Format("The maximum length of a resource mutex name is {0}.", mutexNameLengthLimit));
    }

    /// <summary>
    /// Adds at most one message per call, chosen by the result's case tag, and tags other than 1
    /// and 2 add nothing. It always returns the already-completed unit Ply, so awaiting it never
    /// suspends.
    /// </summary>
    internal static Ply<Unit> ReportAcquireResult(List<string> sb, AcquireExclusiveAccessResult ad)
    {
        switch (ad.Tag)
        {
            case 1:
                sb.Add(StringLookup.LookupString(-1667700007));
                break;
            case 2:
                sb.Add(StringLookup.LookupString(-1667700137));
                break;
        }
        return TplPrimitives.zero;
    }

    internal static Ply<Unit> AddReleaseWarning(EvaluationContext v, RunSessionState ad, LockedResource @as, ReleaseExclusiveAccessResult by)
    {
        // Only session state case 6 produces a warning, and any other state returns without
        // touching RunWarnings.
        if (ad.Tag == 6)
        {
            // The looked-up text is a printf format with one string argument, which the released
            // resource's mutex id fills.
            var format = new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(StringLookup.LookupString(-1667699888));
            string cm = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(format).Invoke(@as.MutexId);
            var @do = new Warning(cm, Morph.CSContracts.Locations.Location.Of(StringLookup.LookupString(-1667701742)));

            // Concat builds a new array holding the old warnings plus this one, and the module's property
            // is reassigned to it. A reference taken earlier to RunWarnings keeps the old
            // contents.
            v.Model.Module.RunWarnings = ArrayModule.Concat<Warning>(new Warning[][] { v.Model.Module.RunWarnings, new Warning[] { @do } });
        }

        return TplPrimitives.zero;
    }

    internal static Task<ActionResult> RunExclusiveAccess(EvaluationContext v, ExclusiveAccessAction ad)
    {
        return TplPrimitives.runAsTask<ActionResult>(new ExclusiveAccessActionRunner(v, ad));
    }

    internal sealed partial class KeyedMessageClosure : FSharpFunc<Unit, Ply<Unit>>
    {
        public EvaluationContext Context;
        public string Key;
        public List<string> Messages;

        internal KeyedMessageClosure(EvaluationContext context, string key, List<string> messages)
        {
            Context = context;
            Key = key;
            Messages = messages;
        }
    }

    internal sealed class CurriedKeyAdapter : FSharpFunc<string, FSharpFunc<string, Unit>>
    {
        public FSharpFunc<string, FSharpFunc<string, Unit>> Callback;

        internal CurriedKeyAdapter(FSharpFunc<string, FSharpFunc<string, Unit>> callback)
        {
            Callback = callback;
        }

        /// <summary>
        /// Calls the callback with the key and wraps the returned one-argument function in
        /// StringActionAdapter, which forwards each call unchanged.
        /// </summary>
        public override FSharpFunc<string, Unit> Invoke(string key)
        {
            FSharpFunc<string, Unit> inner = Callback.Invoke(key);
            return new StringActionAdapter(inner);
        }
    }

    internal sealed class RunSessionHandler : FSharpFunc<RunSessionState, Task>
    {
        public EvaluationContext Context;

        internal RunSessionHandler(EvaluationContext context)
        {
            Context = context;
        }

        /// <summary>
        /// If the step finished synchronously and successfully, the cached completed Task is
        /// returned and no new one is allocated. Otherwise the ValueTask is converted so pending
        /// work and faults reach the caller.
        /// </summary>
        public override Task Invoke(RunSessionState state)
        {
            FSharpFunc<Unit, Ply<Unit>> step = new RunSessionStep(Context, state);
            ValueTask<Unit> run = TplPrimitives.run<Unit>(step);
            if (run.IsCompletedSuccessfully)
            {
                return Task.CompletedTask;
            }
            return run.AsTask();
        }
    }

    internal sealed partial class ExclusiveAccessActionRunner : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public ExclusiveAccessAction Action;

        internal ExclusiveAccessActionRunner(EvaluationContext context, ExclusiveAccessAction action)
        {
            Context = context;
            Action = action;
        }
    }

    internal sealed class ExclusiveAccessActionInvoker : FSharpFunc<Unit, Ply<ActionResult>>
    {
        public EvaluationContext Context;
        public ExclusiveAccessAction Action;
        public List<string> Messages;

        internal ExclusiveAccessActionInvoker(EvaluationContext context, ExclusiveAccessAction action, List<string> messages)
        {
            Context = context;
            Action = action;
            Messages = messages;
        }

        /// <summary>
        /// Messages is copied to an array at this point, so lines added to the list later are not
        /// in the result. The first ActionResult only supplies fields and messages. The second
        /// repeats them and adds a disposal wrapping RunSessionHandler, so releasing the action
        /// later runs a session step with the context captured here.
        /// </summary>
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            FSharpFunc<RunSessionState, Task> ab = new RunSessionHandler(Context);
            string[] sb = Messages.ToArray();
            var result = new ActionResult(
                ((Action).FirstInput).Dataset.Fields,
                sb,
                Array.Empty<Warning>(),
                null);
            var disposal = new ActionDisposal(ab, Action, FSharpOption<object>.Some(typeof(ExclusiveAccessAction)));
            return new Ply<ActionResult>(
                new ActionResult(result.fields, result.warnings, result.nestedWarnings, FSharpOption<ActionDisposal>.Some(disposal)));
        }
    }

    internal sealed class StringActionAdapter : FSharpFunc<string, Unit>
    {
        public FSharpFunc<string, Unit> Inner;

        internal StringActionAdapter(FSharpFunc<string, Unit> inner)
        {
            Inner = inner;
        }

        public override Unit Invoke(string value)
        {
            return Inner.Invoke(value);
        }
    }

    internal sealed partial class RunSessionStep : FSharpFunc<Unit, Ply<Unit>>
    {
        public EvaluationContext Context;
        public RunSessionState State;

        internal RunSessionStep(EvaluationContext context, RunSessionState state)
        {
            Context = context;
            State = state;
        }
    }

    internal sealed class IoExceptionMapper : FSharpFunc<Exception, Ply<Unit>>
    {
        internal static readonly IoExceptionMapper Instance = new IoExceptionMapper();

        internal IoExceptionMapper()
        {
        }

        /// <summary>
        /// Argument, path-too-long and IO exceptions become one generic Exception with a looked-up
        /// message and no inner exception. Anything else is rethrown with its original stack trace
        /// kept by ExceptionDispatchInfo.
        /// </summary>
        public override Ply<Unit> Invoke(Exception ex)
        {
            if (ex is ArgumentException || ex is System.IO.PathTooLongException || ex is System.IO.IOException)
            {
                throw new Exception(StringLookup.LookupString(-1667700437));
            }
            ExceptionDispatchInfo.Capture(ex).Throw();
            // Never reached, because Throw always throws; it only satisfies the return type.
            return default(Ply<Unit>);
        }
    }

    internal sealed partial class ReleaseAccessContinuation : FSharpFunc<Unit, Ply<Unit>>
    {
        public EvaluationContext Context;
        public RunSessionState State;
        public LockedResource Resource;
        public TaskAwaiter<ReleaseExclusiveAccessResult> Awaiter;

        internal ReleaseAccessContinuation(EvaluationContext context, RunSessionState state, LockedResource resource, TaskAwaiter<ReleaseExclusiveAccessResult> awaiter)
        {
            Context = context;
            State = state;
            Resource = resource;
            Awaiter = awaiter;
        }
    }

    internal sealed partial class AcquireAccessContinuation : FSharpFunc<Unit, Ply<Unit>>
    {
        public List<string> Messages;
        public TaskAwaiter<AcquireExclusiveAccessResult> Awaiter;

        internal AcquireAccessContinuation(List<string> messages, TaskAwaiter<AcquireExclusiveAccessResult> awaiter)
        {
            Messages = messages;
            Awaiter = awaiter;
        }
    }

    internal sealed partial class ReleaseAccessWarningContinuation : FSharpFunc<Unit, Ply<Unit>>
    {
        public EvaluationContext Context;
        public string Key;
        public List<string> Messages;
        public TaskAwaiter<ReleaseExclusiveAccessResult> Awaiter;

        internal ReleaseAccessWarningContinuation(EvaluationContext context, string key, List<string> messages, TaskAwaiter<ReleaseExclusiveAccessResult> awaiter)
        {
            Context = context;
            Key = key;
            Messages = messages;
            Awaiter = awaiter;
        }
    }
}
