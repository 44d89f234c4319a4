/*
 * Runs an exclusive-access action that claims a named lock for a run and records what becomes of
 * that lock. The run session config's OldLockedResource is the shared slot. EvaluateContext fills
 * it when it is empty and reports the existing lock when it is not, and releaseLock clears it only
 * for a matching resource name. exclusiveAccessCSharpTask runs the action function through Ply and
 * returns a Task. The action's result carries an ActionDisposal whose callback later runs the
 * disposal function against the run session state. An already-held lock, an abandoned lock or a
 * release during abnormal termination is reported as a warning, not an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.DataDrivers;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.File.DataReaders;
using Morph.DataServices;
using Morph.Engine.RunSession;
using Morph.Engine.Services;
using Morph.Engine.Types;
using Morph.FSContracts;
using Morph.FSContracts.Utils;
using MetaDataset = Morph.CSContracts.MetaDataset;

namespace Morph.Engine
{
    internal static class ExclusiveAccess
    {
        /// <summary>
        /// Throws a plain Exception if the name contains the reserved separator or is longer than
        /// 215 characters, so a 215-character name passes and a 216-character one fails; a null
        /// name fails at Contains with a NullReferenceException.
        /// </summary>
        internal static void validateFileSystemLockResourceString(string resource)
        {
            // The separator is checked first, so an over-long name that also contains the
            // separator gets the separator message.
            if (resource.Contains(MkResourceNameForFileObject.ResourceNameSeparator))
                throw new Exception("Invalid resource string. Mutex file system resources should not contain the character which is reserved as a delimiter.");
            else if (resource.Length > 215)
                throw new Exception(
                    "Invalid resource string. Mutex file system resource should be 215 characters or less in string length.");
        }

        /// <summary>
        /// Returns Some of the lock already recorded for this run, or records a new LockedResource
        /// and returns null, which is F# None, so callers tell "already held" from "newly claimed"
        /// by the option alone.
        /// </summary>
        internal static Microsoft.FSharp.Core.FSharpOption<LockedResource> EvaluateContext(EvaluationContext context, string resource, string correlationId, Unit U)
        {
            Microsoft.FSharp.Core.FSharpOption<LockedResource> resOption = context.RunSessionConfig.OldLockedResource;
            if (resOption != null)
            {
                // The stored lock is returned as it is and the resource and correlationId
                // arguments are ignored. If the run holds "A" and this is called with "B", the
                // result is Some(A) and the config is left unchanged.
                return Microsoft.FSharp.Core.FSharpOption<LockedResource>.Some(resOption.Value);
            }
            else
            {
                var runSessionConfig = context.RunSessionConfig;
                LockedResource res = new LockedResource(resource, correlationId);
                // The new lock is stored before returning, so a second call in the same run takes
                // the Some branch.
                runSessionConfig.OldLockedResource = Microsoft.FSharp.Core.FSharpOption<LockedResource>.Some(res);
                return null;
            }
        }

        /// <summary>
        /// Turns an acquire result into warning text. Tag 1 means the mutex was already locked and
        /// tag 2 means it was abandoned; any other tag adds nothing. A completed unit Ply is always
        /// returned, so neither case stops the run.
        /// </summary>
        internal static Ply.Ply<Unit> getResultAlreadyLockedTask(List<string> warnings, AcquireExclusiveAccessResult acquireExclusiveAccess)
        {
            switch (acquireExclusiveAccess.Tag) {
                case 1:
                    warnings.Add("Exclusive Access Mutex was already locked. Lock will not be released.");
                    break;
                case 2:
                    warnings.Add("Exclusive Access Mutex was abandoned by previous owner. This previous mutex lock will not be fully released.");
                    break;
            }
            return Ply.TplPrimitives.zero;
        }

        /// <summary>
        /// Adds a run-log warning naming the resource only when the given state is an abnormal
        /// termination. The flag is read from the state argument, but the warning is written to
        /// context.RunSessionState. Both branches return a completed unit Ply.
        /// </summary>
        internal static Ply.Ply<Unit> EvaluateRelease(EvaluationContext context, Morph.Engine.RunSession.RunSessionState state, LockedResource res, ReleaseExclusiveAccessResult releaseExclusiveAccess)
        {
            if (state.IsAbnormalTerminationState)
            {
                string missingMutexLogLabel = string.Format("Mutex was not found when releasing exclusive access: [{0}]", res.Resource);
                var matchingWarn = new Warning(missingMutexLogLabel, Location.Of("Evaluating context"));
                // F# arrays have a fixed length, so Append builds a new array that replaces
                // RunWarnings instead of growing it.
                context.RunSessionState.RunLog.RunWarnings = Microsoft.FSharp.Collections.ArrayModule.Append(context.RunSessionState.RunLog.RunWarnings, new[] { matchingWarn });
                return Ply.TplPrimitives.zero;
            }
            else
                return Ply.TplPrimitives.zero;
        }

        /// <summary>
        /// Clears the run's lock slot only when the stored name equals the given one under ordinal,
        /// case-sensitive comparison. A slot holding "Orders" is not cleared by "orders", and an
        /// empty slot makes this a no-op.
        /// </summary>
        internal static void releaseLock(EvaluationContext context, string resource, Unit U)
        {
            Microsoft.FSharp.Core.FSharpOption<LockedResource> resOption = context.RunSessionConfig.OldLockedResource;
            if (resOption != null)
            {
                var res = resOption;
                var lockedResource = res.Value;
                if (string.Equals(lockedResource.Resource, resource))
                {
                    // Resetting to None lets the next EvaluateContext call record a fresh lock
                    // instead of returning this one.
                    context.RunSessionConfig.OldLockedResource = Microsoft.FSharp.Core.FSharpOption<LockedResource>.None;
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Runs the action function to a ValueTask and converts it to a Task.
        /// </summary>
        internal static Task<ActionResult> exclusiveAccessCSharpTask(EvaluationContext context, ExclusiveAccessAction action)
        {
            FSharpFunc<Unit, Ply.Ply<ActionResult>> plyFSharpFunc = new runExclusiveAccessAction(context, action);
            ValueTask<ActionResult> valueTask = Ply.TplPrimitives.run(plyFSharpFunc);
            // A synchronously finished result is wrapped with Task.FromResult. A faulted or
            // cancelled ValueTask is not IsCompletedSuccessfully, so it goes through AsTask and
            // its exception reaches the caller's await.
            if (valueTask.IsCompletedSuccessfully) {
                Task<ActionResult> completedTask = Task.FromResult(valueTask.Result);
                return completedTask; 
            }
            else {
                return valueTask.AsTask();
            }
        }

        /// <summary>
        /// Function object holding the context and action that exclusiveAccessCSharpTask hands to
        /// the Ply runner.
        /// </summary>
        [Serializable]
        internal sealed class runExclusiveAccessAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public EvaluationContext context;
            public ExclusiveAccessAction action;

            [DebuggerNonUserCode()]
            internal runExclusiveAccessAction(EvaluationContext context, ExclusiveAccessAction action)
            {
                this.context = context;
                this.action = action;
            }
        }

        /// <summary>
        /// Wraps a two-argument curried string function. Applying the first string calls the
        /// wrapped function at once and returns a partialStringAction for the second string.
        /// </summary>
        [Serializable]
        internal sealed class curriedStringAction :
            FSharpFunc<string, FSharpFunc<string, Unit>>
        {
            public FSharpFunc<string, FSharpFunc<string, Unit>> func;

            [DebuggerNonUserCode()]
            internal curriedStringAction(FSharpFunc<string, FSharpFunc<string, Unit>> func)
            {
                this.func = func;
            }

            public override FSharpFunc<string, Unit> Invoke(string first)
            {
                // Any work the wrapped function does on its first argument happens here, before
                // the second string is supplied.
                FSharpFunc<string, Unit> applied = func.Invoke(first);
                return new partialStringAction(applied);
            }
        }

        /// <summary>
        /// Forwards the second string to the partly applied function and returns its Unit result.
        /// </summary>
        [Serializable]
        internal sealed class partialStringAction :
            FSharpFunc<string, Unit>
        {
            public FSharpFunc<string, Unit> func;

            [DebuggerNonUserCode()]
            internal partialStringAction(FSharpFunc<string, Unit> func)
            {
                this.func = func;
            }

            public override Unit Invoke(string second)
            {
                return func.Invoke(second);
            }
        }

        /// <summary>
        /// Error handler with no state, which is why a single shared Instance is enough.
        /// </summary>
        [Serializable]
        internal sealed class onMutexFileSystemError :
            FSharpFunc<Exception, Ply.Ply<Unit>>
        {
            internal static readonly onMutexFileSystemError Instance = new onMutexFileSystemError();

            [DebuggerNonUserCode()]
            internal onMutexFileSystemError()
            {
            }

            public override Ply.Ply<Unit> Invoke(Exception exception)
            {
                // Argument, path-too-long and I/O failures are replaced by one generic Exception,
                // so callers see a single message and the original exception's type and message
                // are not kept.
                if (exception is ArgumentException || exception is PathTooLongException || exception is IOException)
                    throw new Exception("Failed to access the mutex file system resource.");
                // Any other exception is rethrown with its original stack trace kept by
                // ExceptionDispatchInfo.
                ExceptionDispatchInfo.Capture(exception).Throw();
                // Throw never returns; this line only satisfies the return type.
                return default(Ply.Ply<Unit>);
            }
        }

        /// <summary>
        /// Holds the run context, the mutex name and the warning list used while acquiring the
        /// lock.
        /// </summary>
        [Serializable]
        internal sealed class acquireExclusiveAccessLock :
            FSharpFunc<Unit, Ply.Ply<Unit>>
        {
            public EvaluationContext context;
            public string mutexName;
            public List<string> warnings;

            [DebuggerNonUserCode()]
            internal acquireExclusiveAccessLock(EvaluationContext context, string mutexName, List<string> warnings)
            {
                this.context = context;
                this.mutexName = mutexName;
                this.warnings = warnings;
            }
        }

        /// <summary>
        /// Holds the same two inputs that getResultAlreadyLockedTask takes: the warning list and an
        /// awaiter for the acquire result.
        /// </summary>
        [Serializable]
        internal sealed class acquireMutexLockPly :
            FSharpFunc<Unit, Ply.Ply<Unit>>
        {
            public System.Collections.Generic.List<string> warnings;
            public System.Runtime.CompilerServices.TaskAwaiter<AcquireExclusiveAccessResult> awt;

            [DebuggerNonUserCode()]
            internal acquireMutexLockPly(System.Collections.Generic.List<string> warnings, System.Runtime.CompilerServices.TaskAwaiter<AcquireExclusiveAccessResult> awt)
            {
                this.warnings = warnings;
                this.awt = awt;
            }
        }

        /// <summary>
        /// Holds what unlocking needs: the context, the resource name, the warning list and an
        /// awaiter for the release result.
        /// </summary>
        [Serializable]
        internal sealed class onUnlockMutex :
            FSharpFunc<Unit, Ply.Ply<Unit>>
        {
            public EvaluationContext context;
            public string resource;
            public List<string> warnings;
            public System.Runtime.CompilerServices.TaskAwaiter<ReleaseExclusiveAccessResult> awt;

            [DebuggerNonUserCode()]
            internal onUnlockMutex(EvaluationContext context, string resource, List<string> warnings, System.Runtime.CompilerServices.TaskAwaiter<ReleaseExclusiveAccessResult> awt)
            {
                this.context = context;
                this.resource = resource;
                this.warnings = warnings;
                this.awt = awt;
            }
        
        }

        /// <summary>
        /// Holds the context, the action and the warning list used to build the action's result.
        /// </summary>
        [Serializable]
        internal sealed class onExclusiveAccessAction :
            FSharpFunc<Unit, Ply.Ply<ActionResult>>
        {
            public EvaluationContext context;
            public ExclusiveAccessAction action;
            public List<string> warnings;

            [DebuggerNonUserCode()]
            internal onExclusiveAccessAction(EvaluationContext context, ExclusiveAccessAction action, List<string> warnings)
            {
                this.context = context;
                this.action = action;
                this.warnings = warnings;
            }

            public override Ply.Ply<ActionResult> Invoke(Unit unit)
            {
                FSharpFunc<RunSessionState, Task> onDisposal = new disposeAction(context);
                // ToArray takes a snapshot, so warnings added to the list later do not change this
                // result's messages.
                string[] warningMessages = warnings.ToArray();
                // The first input's fields pass through unchanged. FirstInput must be a
                // MetaDataset or this cast throws InvalidCastException.
                ActionResult result = new ActionResult(((MetaDataset)((ActionBase)action).FirstInput).Dataset.Fields, warningMessages, new Warning[0], null);
                // The disposal is tagged with the ExclusiveAccessAction type and runs
                // disposeAction against the run state.
                ActionDisposal disposal = new ActionDisposal(onDisposal, action, FSharpOption<object>.Some((object)typeof(ExclusiveAccessAction)));
                // The first ActionResult exists only to be copied. This one has the same fields,
                // messages and warnings, plus the disposal.
                return new Ply.Ply<ActionResult>(new ActionResult(result.Fields, result.Messages, result.Warnings, FSharpOption<ActionDisposal>.Some(disposal)));
            }
        }

        [Serializable]
        internal sealed class disposeAction :
            FSharpFunc<RunSessionState, Task>
        {
            public EvaluationContext context;

            [DebuggerNonUserCode()]
            internal disposeAction(EvaluationContext context)
            {
                this.context = context;
            }

            /// <summary>
            /// Runs onExclusiveAccessDisposal for the given run state. A synchronous success
            /// returns Task.CompletedTask; otherwise AsTask carries any pending work or fault.
            /// </summary>
            public override Task Invoke(RunSessionState state)
            {
                FSharpFunc<Unit, Ply.Ply<Unit>> f = new onExclusiveAccessDisposal(context, state);

                ValueTask<Unit> vt = Ply.TplPrimitives.run<Unit>(f);
            
                if (vt.IsCompletedSuccessfully)
                    return Task.CompletedTask;
                else
                    return vt.AsTask();
            }
        }

        /// <summary>
        /// Holds the context and run state that disposal works on.
        /// </summary>
        [Serializable]
        internal sealed class onExclusiveAccessDisposal :
            FSharpFunc<Unit, Ply.Ply<Unit>>
        {
            public EvaluationContext context;
            public RunSessionState state;

            [DebuggerNonUserCode()]
            internal onExclusiveAccessDisposal(EvaluationContext context, RunSessionState state)
            {
                this.context = context;
                this.state = state;
            }
        }

        /// <summary>
        /// Holds the context, the state, the lock and an awaiter for the release result, which are
        /// the same things EvaluateRelease takes.
        /// </summary>
        [Serializable]
        internal sealed class onExclusiveAccessReleaseLock :
            FSharpFunc<Unit, Ply.Ply<Unit>>
        {
            public EvaluationContext context;
            public RunSessionState state;
            public LockedResource res;
            public System.Runtime.CompilerServices.TaskAwaiter<ReleaseExclusiveAccessResult> awt;

            [DebuggerNonUserCode()]
            internal onExclusiveAccessReleaseLock(EvaluationContext context, RunSessionState state, LockedResource res, System.Runtime.CompilerServices.TaskAwaiter<ReleaseExclusiveAccessResult> awt)
            {
                this.context = context;
                this.state = state;
                this.res = res;
                this.awt = awt;
            }
        }


    }
}
