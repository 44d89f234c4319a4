/*
 * Runs, cancels, fails and memory-polices a set of run sessions, and defines the two mode unions
 * used to configure them. RunAsync starts a session's listed run as a long-running task on the
 * manager's scheduler. It unwraps the inner task so the caller awaits the session's final
 * RunSessionState, and it warns through the optional warning sink when a
 * SmartThreadPoolTaskScheduler already has queued work. CancelAll and FailAll act on a snapshot of
 * the active sessions, while TrimWhenOverLimit polls the process working set once a second and
 * cancels everything plus forces a compacting collection when a byte limit is passed.
 * RunSessionManagerMode and RunSessionMode are F# unions that compare by case tag and, for the
 * action cases, by their ActionBase.
 */
namespace Morph.Engine.RunSession {
    using Microsoft.FSharp.Core;
    using Morph.CSContracts;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Locations;
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Runtime;
    using System.Threading;
    using System.Threading.Tasks;
     
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class RunSessionManager : global::System.IDisposable {
        /// <summary>
        /// Optional warning sink; in F# an option's None is represented as null, so the op_Equality
        /// null checks below test for None and then silently drop the warning.
        /// </summary>
        internal FSharpOption<IProgress<WarningOccuredEventArgs>> warningProgress;
        /// <summary>
        /// Optional sink for session count changes, held as an F# option in the same way as
        /// warningProgress.
        /// </summary>
        internal FSharpOption<IProgress<SessionCountChangedEventArgs>> countProgress;
        internal Object syncRoot;
        /// <summary>
        /// Process whose working set TrimWhenOverLimit samples; Process caches its counters, so
        /// Refresh must be called before each read of WorkingSet64.
        /// </summary>
        internal Process process;
        /// <summary>
        /// Scheduler every session is started on; when it is a SmartThreadPoolTaskScheduler it also
        /// feeds the queued-work warning in RunAsync and is disposed by ReleaseResources(true).
        /// </summary>
        internal TaskScheduler taskScheduler;
        internal Collection<RunSession> sessions;
        /// <summary>
        /// Cancelled and then disposed by ReleaseResources.
        /// </summary>
        internal CancellationTokenSource cancellationSource;
        /// <summary>
        /// Polled at the top of each TrimWhenOverLimit iteration as that loop's only exit
        /// condition.
        /// </summary>
        internal CancellationToken cancellationToken;
        /// <summary>
        /// Returns whatever array GetActiveSessions builds; CancelSessions and FailSessions iterate
        /// the same kind of snapshot, so sessions added afterwards are not in it.
        /// </summary>
        public RunSession[] ActiveSessions {
            get {
                RunSessionManager @this = this;
                return @this.GetActiveSessions();
            }
        }
        /// <summary>
        /// StartNew wraps RunListedAsync, which itself yields a Task&lt;RunSessionState&gt;, so the
        /// result is a task of a task and Unwrap flattens it. LongRunning hints that the scheduler
        /// should give the run its own thread. HideScheduler makes code inside the run see
        /// TaskScheduler.Default as current, so tasks it starts do not land on this.taskScheduler.
        /// If runSession.Token is already cancelled before the task starts, the returned task ends
        /// cancelled without running.
        /// </summary>
        public Task<RunSessionState> RunAsync(RunSession runSession) {
            SmartThreadPoolTaskScheduler v;
            FSharpOption<IProgress<WarningOccuredEventArgs>> ad;
            global::System.Threading.Tasks.Task<RunSessionState> @as = global::System.Threading.Tasks.TaskExtensions.Unwrap(global::System.Threading.Tasks.Task.Factory.StartNew((new global::RunnerHost.SessionRunner(this, runSession).RunListedAsync), runSession.Token, global::System.Threading.Tasks.TaskCreationOptions.LongRunning | global::System.Threading.Tasks.TaskCreationOptions.HideScheduler, this.taskScheduler));
            TaskScheduler by = taskScheduler;
            v = (by as SmartThreadPoolTaskScheduler);
            // Only a SmartThreadPoolTaskScheduler exposes QueuedCount, so the warning check is
            // skipped for any other scheduler.
            if ((!Operators.op_Equality(v, null))) {
                SmartThreadPoolTaskScheduler cm = v;
                ad = warningProgress;
                if ((!Operators.op_Equality(ad, null))) {
                    FSharpOption<IProgress<WarningOccuredEventArgs>> @do = ad;
                    global::System.IProgress<WarningOccuredEventArgs> em = @do.Value;
                    // Checked right after queueing this session: a count of 0 means nothing is
                    // waiting and no warning is sent, while 1 or more reports one warning per
                    // RunAsync call that sees a backlog.
                    if ((cm.QueuedCount() > 0)) {
                        Warning id = new global::Morph.CSContracts.Errors.Warning("the number of thread pool threads should be set a high number, because very large flow transformations can be processed which often stall threads in IO operations", Location.Of("RunSessionManager.cs"));
                        em.Report(new WarningOccuredEventArgs(id));
                    }
                }
            }
            // The unwrapped task completes with the session's RunSessionState, not merely when the
            // outer StartNew task has returned its inner task.
            return @as;
        }
        /// <summary>
        /// Public entry point that just forwards to CancelSessions.
        /// </summary>
        public void CancelAll() {
            RunSessionManager @this = this;
            @this.CancelSessions();
        }
        /// <summary>
        /// Public entry point that just forwards to FailSessions.
        /// </summary>
        public void FailAll() {
            RunSessionManager @this = this;
            @this.FailSessions();
        }
        /// <summary>
        /// Explicit interface implementation, so callers must dispose through IDisposable; it
        /// passes true so the scheduler is disposed as well as the cancellation source.
        /// </summary>
        void global::System.IDisposable.Dispose() {
            ReleaseResources(true);
        }
        /// <summary>
        /// Calls Cancel on every session in one snapshot; an empty snapshot does nothing, and a
        /// null one throws ArgumentNullException before any session is touched.
        /// </summary>
        internal void CancelSessions() {
            RunSessionManager @this = this;
            RunSession[] v = @this.GetActiveSessions();
            if ((v == null))
                throw new global::System.ArgumentNullException("arr");
            int ad = 0;
            for (; (ad < v.Length); ad = (ad + 1))
                v[ad].Cancel();
        }
        /// <summary>
        /// Same snapshot walk as CancelSessions but calls Fail on each session; a null snapshot
        /// throws ArgumentNullException.
        /// </summary>
        internal void FailSessions() {
            RunSessionManager @this = this;
            RunSession[] v = @this.GetActiveSessions();
            if ((v == null))
                throw new global::System.ArgumentNullException("arr");
            int ad = 0;
            for (; (ad < v.Length); ad = (ad + 1))
                v[ad].Fail();
        }
        /// <summary>
        /// Blocking monitor loop whose argument is a working-set limit in bytes; it sleeps between
        /// samples, so it needs a thread of its own and only returns once cancellationToken is
        /// signalled. Because the token is checked only at the loop top, stopping can lag by up to
        /// one sleep. For example, with v = 2147483648 (2 GiB), a working set of 2.5 GiB cancels
        /// all active sessions, triggers a full compacting collection and reports the limit as 2048
        /// MB. It repeats every second while usage stays above the limit.
        /// </summary>
        internal void TrimWhenOverLimit(long v) {
            RunSessionManager by = this;
            for (; (!cancellationToken.IsCancellationRequested); ) {
                process.Refresh();
                // Strictly greater: a working set exactly equal to the limit does not trigger
                // trimming.
                if ((process.WorkingSet64 > v)) {
                    by.CancelSessions();
                    // CompactOnce only applies to the next blocking full collection and then
                    // resets to Default, so it must be set immediately before the Collect call
                    // below.
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    // Forced, blocking collection of every generation; together with the setting
                    // above this also compacts the large object heap once.
                    global::System.GC.Collect(global::System.GC.MaxGeneration, GCCollectionMode.Forced, true);
                    FSharpOption<IProgress<WarningOccuredEventArgs>> ad = warningProgress;
                    if ((!Operators.op_Equality(ad, null))) {
                        FSharpOption<IProgress<WarningOccuredEventArgs>> @as = ad;
                        // v >> 20 converts the byte limit to whole mebibytes for the %d
                        // placeholder, truncating any remainder, so 1610612736 bytes is reported
                        // as 1536MB.
                        @as.Value.Report(new WarningOccuredEventArgs(new Warning(PrintfModule.PrintFormatToStringThen<FSharpFunc<long, string> >(new PrintfFormat<FSharpFunc<long, string> , Unit, string, string, long>("Adhoc memory garbage collection occurred, because used more than %dMB. Optimize the large transformation rules that are cached in the thread pool.")).Invoke(v >> 20), Location.Of("RunSessionManager.cs"))));
                    }
                }
                // Sampling interval of one second between working-set checks.
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// v = true also disposes a SmartThreadPoolTaskScheduler, while false only cancels and
        /// disposes the cancellation source. A second call reaches Cancel on an already disposed
        /// CancellationTokenSource, which throws ObjectDisposedException.
        /// </summary>
        internal void ReleaseResources(bool v) {
            // Cancellation is signalled before disposal so that token observers still see the
            // cancelled state; cancelling after Dispose would throw.
            cancellationSource.Cancel();
            cancellationSource.Dispose();
            if (v) {
                TaskScheduler ad = taskScheduler;
                SmartThreadPoolTaskScheduler @as = (ad as SmartThreadPoolTaskScheduler);
                if ((!Operators.op_Equality(@as, null))) {
                    SmartThreadPoolTaskScheduler by = @as;
                    ((global::System.IDisposable)(by)).Dispose();
                }
            }
        }
    }
    
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet= global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public sealed class RunSessionManagerMode : global::System.IEquatable<RunSessionManagerMode>, global::System.Collections.IStructuralEquatable, global::System.IComparable<RunSessionManagerMode>, global::System.IComparable, global::System.Collections.IStructuralComparable {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal readonly int tag;
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RunSessionManagerMode standardThreadPool = new RunSessionManagerMode(0);
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RunSessionManagerMode separateThreadPool = new RunSessionManagerMode(1);
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionManagerMode(int v) {
            tag = v;
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RunSessionManagerMode StandardThreadPool {
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return standardThreadPool; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsStandardThreadPool {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return Tag == 0; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RunSessionManagerMode SeparateThreadPool {
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return separateThreadPool; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsSeparateThreadPool {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return Tag == 1; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return tag; }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal object __DebugDisplay() {
            // Debugger text formatted with F#'s structured %A printer.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionManagerMode, string> >(new PrintfFormat<FSharpFunc<RunSessionManagerMode, string> , Unit, string, string, string>("%+0.8A")).Invoke(this);
        }
        
        public override string ToString() {
            // Formats with F#'s %+A structured printer, yielding the case name.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionManagerMode, string> >(new PrintfFormat<FSharpFunc<RunSessionManagerMode, string> , Unit, string, string, RunSessionManagerMode>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Orders by tag difference, so StandardThreadPool compared with SeparateThreadPool gives 0
        /// - 1 = -1 and the reverse gives 1; a null argument sorts below any instance and returns
        /// 1.
        /// </summary>
        public int CompareTo(RunSessionManagerMode obj) {
            if ((this == null))
                return ((obj == null) ? 0 : (-1));
            else if ((obj == null))
                return 1;
            else {
                int v = this.tag;
                int ad = obj.tag;
                return ((v == ad) ? 0 : (v - ad));
            }
        }
        public int CompareTo(object obj) {
            // A hard cast, so a non-null argument of another type throws InvalidCastException
            // here, whereas Equals(object) catches it and returns false.
            return CompareTo(((RunSessionManagerMode)(obj)));
        }
        
        /// <summary>
        /// The comparer is not consulted because the cases carry no fields; the result is the same
        /// tag difference as CompareTo(RunSessionManagerMode).
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp) {
            RunSessionManagerMode v = (RunSessionManagerMode)(obj);
            if ((this == null))
                return (((RunSessionManagerMode)(obj) == null) ? 0 : (-1));
            else if (((RunSessionManagerMode)(obj) == null))
                return 1;
            else {
                int ad = this.tag;
                int @as = v.tag;
                return ((ad == @as) ? 0 : (ad - @as));
            }
        }
        /// <summary>
        /// Hash is the tag itself, 0 or 1, and ignores the comparer, which keeps it consistent with
        /// tag-only equality.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
            return ((this == null) ? 0 : this.tag);
        }
        public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Two instances are equal exactly when their tags match, regardless of reference identity.
        /// </summary>
        public bool Equals(RunSessionManagerMode obj, global::System.Collections.IEqualityComparer comp) {
            return ((this == null) ? (obj == null) : ((obj != null) && (this.tag == obj.tag)));
        }
        /// <summary>
        /// A null obj casts successfully and then compares unequal; an object of another type is
        /// caught as InvalidCastException and also yields false.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
            try {
                RunSessionManagerMode ad = this;
                RunSessionManagerMode v = (RunSessionManagerMode)(obj);
                return ad.Equals(v, comp);
            }
            catch (global::System.InvalidCastException) {
                return false;
            }
        }
        public bool Equals(RunSessionManagerMode obj) {
            return ((this == null) ? (obj == null) : ((obj != null) && (this.tag == obj.tag)));
        }
        
        /// <summary>
        /// Same cast-and-catch pattern as the comparer overload, delegating to tag equality.
        /// </summary>
        public sealed override bool Equals(object obj) {
            try {
                return Equals(((RunSessionManagerMode)(obj)));
            }
            catch (global::System.InvalidCastException) {
                return false;
            }
        }
    }
    
    [global::System.Serializable]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet= global::System.Runtime.InteropServices.CharSet.Auto)]
    [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class RunSessionMode : global::System.IEquatable<RunSessionMode>, global::System.Collections.IStructuralEquatable {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static readonly RunSessionMode fullInstance = new RunSessionMode.FullMode();
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal RunSessionMode() {
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public static RunSessionMode Full {
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return fullInstance; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsFull {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this is global::Morph.Engine.RunSession.RunSessionMode.FullMode; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        public static RunSessionMode NewUpToAction(global::Morph.CSContracts.Actions.ActionBase item) {
            return new RunSessionMode.UpToAction(item);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsUpToAction {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this is global::Morph.Engine.RunSession.RunSessionMode.UpToAction; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        public static RunSessionMode NewOnlyAction(global::Morph.CSContracts.Actions.ActionBase item) {
            return new RunSessionMode.OnlyAction(item);
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsOnlyAction {
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return this is global::Morph.Engine.RunSession.RunSessionMode.OnlyAction; }
        }
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag {
            // Tag is derived from the runtime type: OnlyAction 2, UpToAction 1, anything else
            // (FullMode) 0. Equals and GetHashCode repeat this same mapping.
            [global::System.Diagnostics.DebuggerNonUserCode]
            get { return ((this is RunSessionMode.OnlyAction) ? 2 : (this is RunSessionMode.UpToAction) ? 1 : 0); }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionMode, string> >(new PrintfFormat<FSharpFunc<RunSessionMode, string> , Unit, string, string, string>("%+0.8A")).Invoke(this);
        }
        
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RunSessionMode, string> >(new PrintfFormat<FSharpFunc<RunSessionMode, string> , Unit, string, string, RunSessionMode>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Combines a fixed seed, the action's hash under comp and a term derived from the tag.
        /// With tag 1, (1 &lt;&lt; 6) + (1 &gt;&gt; 2) = 64, and with tag 2 it is 128, so the same
        /// action wrapped as UpToAction or as OnlyAction hashes differently. Full returns its tag,
        /// 0.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
            if ((this == null))
                return 0;
            else {
                if ((this is RunSessionMode.UpToAction)) {
                    RunSessionMode.UpToAction ad = ((RunSessionMode.UpToAction)(this));
                    int @as = 1;
                    int by = -1640531527 +
                             global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ad.action) +
                             ((@as << 6) + (@as >> 2));
                    return by;
                }
                else if ((this is RunSessionMode.OnlyAction)) {
                    RunSessionMode.OnlyAction cm = ((RunSessionMode.OnlyAction)(this));
                    int @do = 2;
                    int em = -1640531527 + global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, cm.action) + ((@do << 6) + (@do >> 2));
                    return em;
                }
                else {
                    global::Morph.Engine.RunSession.RunSessionMode id = this;
                    int @if = ((id is RunSessionMode.OnlyAction) ? 2 : (id is RunSessionMode.UpToAction) ? 1 : 0);
                    return @if;
                }
            }
        }
        public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// First compares tags via type tests, so different cases are unequal. Within the same case
        /// the actions are compared with the supplied comparer, and two FullMode values are equal.
        /// A null obj gives false.
        /// </summary>
        public bool Equals(RunSessionMode obj, global::System.Collections.IEqualityComparer comp) {
            if ((this == null))
                return (obj == null);
            else if ((!(obj == null))) {
                int @is;
                if ((this is RunSessionMode.OnlyAction))
                    @is = 2;
                else if ((this is RunSessionMode.UpToAction))
                    @is = 1;
                else
                    @is = 0;
                int cm;
                if ((obj is RunSessionMode.OnlyAction))
                    cm = 2;
                else if ((obj is RunSessionMode.UpToAction))
                    cm = 1;
                else
                    cm = 0;
                if ((@is == cm)) {
                    if ((this is RunSessionMode.UpToAction)) {
                        RunSessionMode.UpToAction @do = ((RunSessionMode.UpToAction)(this));
                        RunSessionMode.UpToAction em = ((RunSessionMode.UpToAction)(obj));
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @do.action, em.action);
                    }
                    else if ((this is RunSessionMode.OnlyAction)) {
                        RunSessionMode.OnlyAction id = ((RunSessionMode.OnlyAction)(this));
                        RunSessionMode.OnlyAction @if = ((RunSessionMode.OnlyAction)(obj));
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, id.action, @if.action);
                    }
                    // Reached only when both sides are the payload-free Full case.
                    return true;
                }
                return false;
            }
            return false;
        }
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
            try {
                return Equals(((RunSessionMode)(obj)), comp);
            }
            catch (global::System.InvalidCastException) {
                return false;
            }
        }
        /// <summary>
        /// Same case-then-payload logic as the comparer overload, but the actions are compared with
        /// F#'s ER generic equality instead of a caller-supplied comparer.
        /// </summary>
        public bool Equals(RunSessionMode obj) {
            if ((this == null))
                return (obj == null);
            else if ((!(obj == null))) {
                int @in;
                if ((this is RunSessionMode.OnlyAction))
                    @in = 2;
                else if ((this is RunSessionMode.UpToAction))
                    @in = 1;
                else
                    @in = 0;
                int en;
                if ((obj is RunSessionMode.OnlyAction))
                    en = 2;
                else if ((obj is RunSessionMode.UpToAction))
                    en = 1;
                else
                    en = 0;
                if ((@in == en)) {
                    if ((this is RunSessionMode.UpToAction)) {
                        RunSessionMode.UpToAction @do = ((RunSessionMode.UpToAction)(this));
                        RunSessionMode.UpToAction em = ((RunSessionMode.UpToAction)(obj));
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(@do.action, em.action);
                    }
                    else if ((this is RunSessionMode.OnlyAction)) {
                        RunSessionMode.OnlyAction id = ((RunSessionMode.OnlyAction)(this));
                        RunSessionMode.OnlyAction @if = ((RunSessionMode.OnlyAction)(obj));
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(id.action, @if.action);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Mismatched types are caught as InvalidCastException and reported as unequal, and null
        /// casts through to the false branch.
        /// </summary>
        public sealed override bool Equals(object obj) {
            try {
                return Equals(((RunSessionMode)(obj)));
            }
            catch (global::System.InvalidCastException) {
                return false;
            }
        }
        
        [global::System.Serializable]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.RunSession.RunSessionMode.FullDebugView))]
        internal sealed class FullMode : global::Morph.Engine.RunSession.RunSessionMode {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal FullMode() {
            }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class FullDebugView {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionMode.FullMode full;
            
            [global::System.Diagnostics.DebuggerNonUserCode]
            public FullDebugView(RunSessionMode.FullMode v) {
                this.full = v;
            }
        }
        [global::System.Serializable]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.RunSession.RunSessionMode.UpToActionDebugView))]
        public class UpToAction : global::Morph.Engine.RunSession.RunSessionMode {
            /// <summary>
            /// Holds one ActionBase fixed at construction; Item exposes it, and equality and
            /// hashing read it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.CSContracts.Actions.ActionBase action;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal UpToAction(global::Morph.CSContracts.Actions.ActionBase v) {
                action = v;
            }
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            public global::Morph.CSContracts.Actions.ActionBase Item {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return action; }
            }
        }
        [global::System.Serializable]
        [global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::System.Diagnostics.DebuggerTypeProxy(typeof(global::Morph.Engine.RunSession.RunSessionMode.OnlyActionDebugView))]
        public class OnlyAction : global::Morph.Engine.RunSession.RunSessionMode {
            /// <summary>
            /// Same shape as UpToAction, but its tag is 2, so it never equals an UpToAction
            /// wrapping the same action.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly global::Morph.CSContracts.Actions.ActionBase action;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal OnlyAction(global::Morph.CSContracts.Actions.ActionBase v) {
                action = v;
            }
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
            public global::Morph.CSContracts.Actions.ActionBase Item {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get { return action; }
            }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class UpToActionDebugView {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionMode.UpToAction upToAction;
            
            [global::System.Diagnostics.DebuggerNonUserCode]
            public UpToActionDebugView(RunSessionMode.UpToAction v) {
                this.upToAction = v;
            }
        }
        [global::System.Runtime.CompilerServices.SpecialName]
        internal sealed class OnlyActionDebugView {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal RunSessionMode.OnlyAction onlyAction;
            
            [global::System.Diagnostics.DebuggerNonUserCode]
            public OnlyActionDebugView(RunSessionMode.OnlyAction v) {
                this.onlyAction = v;
            }
        }
    }
}
